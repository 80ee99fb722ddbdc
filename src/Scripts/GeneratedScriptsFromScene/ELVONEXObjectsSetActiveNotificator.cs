/*
 * Keeps a list of objects active only while NotifyDoActivate keeps being called. Ini pairs each
 * listed object with its CYEActivationAnimation and drops empty entries. A notify turns them on,
 * through the animation when there is one, and resets a frame counter. Update advances the
 * counter, and once it reaches two it switches every object off again each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEObjectsSetActiveNotificator : MonoBehaviour {
	
	/// <summary>
	/// Updates since the last notify that reset it. Starting at zero, objects go off on the second
	/// Update unless notified.
	/// </summary>
	int DoAciveTicks;
	
	public List<GameObject> ObjectsToActivationControll = new List<GameObject>();
	
	public bool DoActive;
	
	bool WasIni;
	
	private class ObjectToActivateSet{
		public GameObject _GameObject;
		public CYEActivationAnimation _ActivationAnimation;
	}
	
	List<ObjectToActivateSet> ObjectToActivateSetList = new List<ObjectToActivateSet>();
	
	void Start () {
		Ini();
	}
	
	void Ini(){
		// Start and NotifyDoActivate can both call this, but the cache is built only once. Objects
		// added to the list later are not picked up.
		if(WasIni)return;
		ObjectToActivateSetList.Clear();
		// Walks backwards so RemoveAt doesn't skip the next entry; the cache ends up in reverse
		// list order.
		for(int C = ObjectsToActivationControll.Count-1;C >= 0;C--){
			GameObject SetObjectsToActivationControll = ObjectsToActivationControll[C];
			
			if(!SetObjectsToActivationControll){
				ObjectsToActivationControll.RemoveAt(C);
			}else{
				
				ObjectToActivateSet NewObjectToActivateSet = new ObjectToActivateSet();
				NewObjectToActivateSet._GameObject = SetObjectsToActivationControll;
				NewObjectToActivateSet._ActivationAnimation = SetObjectsToActivationControll.GetComponent<CYEActivationAnimation>();
				ObjectToActivateSetList.Add(NewObjectToActivateSet);
			}
			
		}
		WasIni = true;
	}
	
	void Update () {
		DoAciveTicks++;
		if(DoAciveTicks >= 2){
			DoActive = false;
			for(int C = ObjectToActivateSetList.Count-1;C >= 0;C--){
				ObjectToActivateSet SetObjectToActivateSet = ObjectToActivateSetList[C];
				if(SetObjectToActivateSet == null || !SetObjectToActivateSet._GameObject){
					ObjectToActivateSetList.RemoveAt(C);
				}else{
					
					if(SetObjectToActivateSet._ActivationAnimation){
						SetObjectToActivateSet._ActivationAnimation.SetNewActivationState(false);
					}else{
						SetObjectToActivateSet._GameObject.SetActive(false);
					}
				}
			}
		}
	}
	
	public bool NotifyDoActivate () {
		
		if(!WasIni)Ini();
		
		bool SetDoActive = false;

		for(int C = ObjectToActivateSetList.Count-1;C >= 0;C--){
			ObjectToActivateSet SetObjectToActivateSet = ObjectToActivateSetList[C];
			if(SetObjectToActivateSet == null || !SetObjectToActivateSet._GameObject){
				ObjectToActivateSetList.RemoveAt(C);
			}else{
				
				if(SetObjectToActivateSet._ActivationAnimation){
					SetObjectToActivateSet._ActivationAnimation.SetNewActivationState(true);
				}else{
					if(!SetObjectToActivateSet._GameObject.GetActive())SetObjectToActivateSet._GameObject.SetActive(true);
				}
				
				// An object counts only if it is a root or its parent is active in the hierarchy.
				// If every object sits under an inactive parent, the notify returns false and the
				// counter keeps running.
				if(!SetObjectToActivateSet._GameObject.transform.parent || SetObjectToActivateSet._GameObject.transform.parent.gameObject.activeInHierarchy){
					SetDoActive = true;
				}
			}
		}
		
		if(SetDoActive){
			DoAciveTicks = 0;
			DoActive = true;
		}
		
		return SetDoActive;
	}
}
