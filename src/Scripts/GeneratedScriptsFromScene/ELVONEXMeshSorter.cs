/*
 * Sets a MeshRenderer's sorting order from world y, so lower objects draw in front, with x as a
 * tie-break. Awake sets a first order. Start looks for an ancestor whose name contains "Visual"
 * and for the tile under the object. Update recomputes only when x, y or AddZToSorting change.
 */
using UnityEngine;
					
public class CYEMeshSorter : MonoBehaviour {	
	
	Vector3 CurrentPosition;
	
	/// <summary>
	/// Off-scene value, so the first Update nearly always recomputes.
	/// </summary>
	Vector3 PreviousPosition = new Vector3(-666f, -666f, -666f);

	CYETileController MyTileUnder;
	GameObject VisualParentObject;
	
	MeshRenderer Rend;
	
	public float AddZToSorting;
	
	float PrevAddZToSorting;
	
	public void RefreshForEditor(){
		Awake();
		Start();
		Update();
	}
	
	void Awake () {
		Rend = gameObject.GetComponent<MeshRenderer>();
		// y is scaled by 1000 to keep three decimals. For example, y 2 and x 3 give -1002000 then
		// -1002003.
		Rend.sortingOrder = -(int)((transform.position.y+AddZToSorting)*1000) - 1000000;		
		Rend.sortingOrder += (-(int)(transform.position.x));
	}
	
	void Start () {
		
		var startPos = transform.position;
			
		var searchT = transform.parent;
		// Each ancestor passed without a "Visual" name triggers a tile lookup at the object's own
		// position. A match breaks out before any lookup.
		while (searchT) {
			if (searchT.name.Contains("Visual")) {
				VisualParentObject = searchT.gameObject;
				startPos = searchT.parent.transform.position;
				break;
			}
			searchT = searchT.parent;
			
			CYETileController ThisTileController = null;
			if(CYEWorldController.Get())ThisTileController = CYEWorldController.Get().GetTileControllerAt(startPos);
				
			if(ThisTileController){
				MyTileUnder = ThisTileController;
			}
		}
	}
	void Update () {
		
		CurrentPosition = transform.position;
		
		if(PreviousPosition.x != CurrentPosition.x || PreviousPosition.y != CurrentPosition.y || PrevAddZToSorting != AddZToSorting){
			
			if(VisualParentObject && CYEWorldController.Get() ){
				//only after something change, refresh MyTileUnder:
				
				CYETileController NewTileController = CYEWorldController.Get().GetTileControllerAt(VisualParentObject.transform.parent.transform.position);
				
				if(NewTileController){
					MyTileUnder = NewTileController;
				}
			}
			
			float ResTileSort = 0;
			if(MyTileUnder && MyTileUnder.TileSpriteRender){
				// The negated local y of the tile sprite and of the Visual ancestor shift the sort
				// height.
				ResTileSort = -MyTileUnder.TileSpriteRender.transform.localPosition.y;
			}
			
			float ResVisualSort = 0;
			if(VisualParentObject){
				ResVisualSort = -VisualParentObject.transform.localPosition.y;
			}
			
			Rend.sortingOrder = -(int)((transform.position.y + ResTileSort + AddZToSorting + ResVisualSort)*1000) - 1000000;
			Rend.sortingOrder += (-(int)(transform.position.x));
			
			PreviousPosition = CurrentPosition;
			PrevAddZToSorting = AddZToSorting;
		}
	}
	
	void OnDrawGizmos () {
	}
}
