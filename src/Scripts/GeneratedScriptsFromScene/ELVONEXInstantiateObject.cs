/*
 * Spawns a copy of ObjectPrefab on chosen events: Awake, OnEnable, OnDisable, or repeatedly at
 * random intervals in Update. Every trigger goes through DoInstantiate. DoInstantiate works out a
 * world position, parents the copy, copies this object's sibling index when they share a parent,
 * scales it, and passes AddZToSorting into the copy's CYESpriteSorter. With no repeating trigger
 * set, one call removes this component, or its GameObject when asked and childless.
 */
using UnityEngine;

public class CYEInstantiateObject : MonoBehaviour{
	
	bool wasDestroy;
	
	bool DoDestroySpriteAndSorter;
	
	GameObject PrevObjectPrefab;
	
	//call to create new object, can call about any event:
	public GameObject ObjectPrefab;
	
	public bool ThisObjectIsDefaultParent = true;
	
	//where to set new object:
	public GameObject NewParent;
	
	//remove sprite renderer and sorter from this object after instantiating:
	public bool UpdateSpriteAndSorter;
	
	//can call about any event:
	public bool AlwaysOnEnable, AlwaysOnDisable;
	public float AlwaysAfterMinRangeTime, AlwaysAfterMaxRangeTime;
	/// <summary>
	/// Seconds left until the next timed spawn; a positive value also keeps Awake from spawning.
	/// </summary>
	float TimeSinceLastRange;
	public bool AvoidFirstOnEnable;
	public bool AvoidOnAwake;
	
	bool WasUpdateSpriteAndSorter;
	
	public bool AutoUpdateName;
	
	public bool TryDestroyThisGameObject;
	
	public bool AddMyLocalPosition;
	
	public float AddZToSorting;
	
	//position of new object
	public Vector3 LocalPosition = Vector3.zero;
	
	public bool DoRandomLocalPosition;
	
	public Rect RandomLocalPosition;
	
	//rotation of new object
	public Vector3 LocalRotation = Vector3.zero;
	
	//scale of new object
	public Vector3 LocalScale = Vector3.one;
	
	bool WasAwake;
	bool WasFirstOnEnable;
	bool WasFirstUpdate;
	
	bool WasFirstOnValidate;
		
	void Awake(){
		// Negative times clamp to zero, and a max of zero turns the timed trigger off.
		AlwaysAfterMinRangeTime = Mathf.Max(AlwaysAfterMinRangeTime, 0);
		AlwaysAfterMaxRangeTime = Mathf.Max(AlwaysAfterMaxRangeTime, 0);
		
		// First delay lies between 0 and max minus min, later ones between min and max. For
		// example, min 2 and max 5 give 0 to 3 seconds first, then 2 to 5.
		if(TimeSinceLastRange <= 0 && AlwaysAfterMaxRangeTime > 0){
			TimeSinceLastRange = Random.Range(0, AlwaysAfterMaxRangeTime-AlwaysAfterMinRangeTime);
		}
		
		if(!AlwaysOnEnable && TimeSinceLastRange <= 0 && !AvoidOnAwake)DoInstantiate();
		WasAwake = true;
	}
	
	void OnEnable(){
		
		if(TimeSinceLastRange <= 0 && AlwaysAfterMaxRangeTime > 0){
			TimeSinceLastRange = Random.Range(0, AlwaysAfterMaxRangeTime-AlwaysAfterMinRangeTime);
		}
		
		if(AlwaysOnEnable){
			// AvoidFirstOnEnable skips only the enable that follows Awake; later re-enables still
			// spawn.
			if(WasFirstOnEnable || !AvoidFirstOnEnable)DoInstantiate();
		}
		WasFirstOnEnable = true;
	}
	
	void OnDestroy(){
		// With the prefab cleared and the flag set, every later DoInstantiate call returns at
		// once, including the disable that follows quitting.
		ObjectPrefab = null;
		wasDestroy = true;
	}
	
	void OnApplicationQuit(){
		OnDestroy();
	}
	
	void OnDisable(){		
		if(!CYEWorldController.Get() || wasDestroy)return;
		if(AlwaysOnDisable)DoInstantiate();
	}
	
	void Update(){
		// The timer only starts counting on the second Update after Awake and the first OnEnable.
		if(WasAwake && WasFirstOnEnable && WasFirstUpdate){
			
			if(AlwaysAfterMaxRangeTime > 0){
				TimeSinceLastRange -= Time.deltaTime;
				
				if(TimeSinceLastRange <= 0){
					TimeSinceLastRange = Random.Range(AlwaysAfterMinRangeTime, AlwaysAfterMaxRangeTime);
					DoInstantiate();
				}
			}
			
		}
		WasFirstUpdate = true;
	}
	
	void DoInstantiate(){
		if(!CYEWorldController.Get() || wasDestroy || (Application.isLoadingLevel && CYEWorldController.Get().WasStart))return;
		if(enabled && ObjectPrefab){
			
			if(ThisObjectIsDefaultParent && !NewParent)NewParent = gameObject;
			
			Vector3 SetPosition = Vector3.zero;
			bool AddTimerPosition = false;
			
			Vector3 ThisRandomLocalPosition = LocalPosition;
			if(DoRandomLocalPosition){
				// The rect is shifted by half its size, so xMin 0 and width 4 give -2 to 2;
				// LocalPosition's z is kept.
				ThisRandomLocalPosition.x = Random.Range(RandomLocalPosition.xMin, RandomLocalPosition.xMax) - RandomLocalPosition.width*0.5f;
				ThisRandomLocalPosition.y = Random.Range(RandomLocalPosition.yMin, RandomLocalPosition.yMax) - RandomLocalPosition.height*0.5f;
			}
			
			if(UpdateSpriteAndSorter && NewParent != gameObject){	
				AddTimerPosition = true;
				SetPosition = ThisRandomLocalPosition + transform.localPosition;
			}
				
			// Without a parent the offset is added to this object's world position. With one, it
			// is added to the parent's world position, for example parent (10,0,0) plus offset
			// (1,2,0) gives (11,2,0).
			if(!NewParent){
				
				AddTimerPosition = false;
				SetPosition = ThisRandomLocalPosition + transform.position;
			}else{
				
				AddTimerPosition = true;
				
				SetPosition = ThisRandomLocalPosition;
				
				if(AddMyLocalPosition){
					SetPosition = ThisRandomLocalPosition + transform.localPosition;
				}
			}
			
			//set local scale to 1 when this object is the parent:
			if(NewParent == gameObject && UpdateSpriteAndSorter)transform.localScale = Vector3.one;
			
			if(NewParent && AddTimerPosition)SetPosition += NewParent.transform.position;			
				
			GameObject NewObject = Instantiate(ObjectPrefab, SetPosition, Quaternion.Euler(LocalRotation)) as GameObject;
			
			// The copy is already at the computed world position, and setting parent keeps it
			// there.
			if(NewParent)NewObject.transform.parent = NewParent.transform;
			
			if(NewParent && NewParent.transform == gameObject.transform.parent){
				NewObject.transform.SetSiblingIndex(gameObject.transform.GetSiblingIndex());
			}
			
			// Scales multiply per axis, so prefab (2,2,1) times LocalScale (0.5,1,1) gives
			// (1,2,1).
			NewObject.transform.localScale = new Vector3(ObjectPrefab.transform.localScale.x*LocalScale.x, ObjectPrefab.transform.localScale.y*LocalScale.y, ObjectPrefab.transform.localScale.z*LocalScale.z);
			
			
			CYESpriteSorter NewObjectCYESpriteSorter = NewObject.GetComponent<CYESpriteSorter>();
			
			if(NewObjectCYESpriteSorter){
				NewObjectCYESpriteSorter.AddZToSorting += AddZToSorting;
				
				// The flag is raised only for this one UpdateSorter call and lowered straight
				// after.
				NewObjectCYESpriteSorter.ForceUpdateForInvisible = true;
				NewObjectCYESpriteSorter.UpdateSorter();
				NewObjectCYESpriteSorter.ForceUpdateForInvisible = false;
			}
			
		}

		// This runs even when nothing was spawned because the component was disabled or had no
		// prefab.
		if(UpdateSpriteAndSorter){
			SpriteRenderer SpriteRender = GetComponent<SpriteRenderer>();
			if(SpriteRender)Destroy(SpriteRender);
			
			CYESpriteSorter SetCYESpriteSorter = GetComponent<CYESpriteSorter>();
			if(SetCYESpriteSorter)Destroy(SetCYESpriteSorter);
		}
		
		// One-shot setups clean up here, so a second trigger can't spawn again.
		if(!AlwaysOnEnable && !AlwaysOnDisable && AlwaysAfterMaxRangeTime <= 0 && !DoDestroySpriteAndSorter){
			if(TryDestroyThisGameObject && gameObject.transform.childCount <= 0){
				Destroy(gameObject);
			}else{
				Destroy(this);
			}
		}
	}
}
