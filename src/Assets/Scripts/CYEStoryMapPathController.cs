/*
 * Shows battle data for a story map path node. UpdateTexts collects the TextMeshes named
 * "BattleName" and "Respect" under BattleDataObject. When IsBattle is set and BattleID is
 * non-negative, Update finds the child of StoryBattlesContainer at that index. It writes "(id)
 * name" and the larger respect requirement into those meshes and tints the sprite by which side
 * set that requirement; otherwise it hides the data and resets the tint to white.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class CYEStoryMapPathController : MonoBehaviour {
	public GameObject PreviousPath;
	public GameObject NextPath;
	
	CYETileController MyTile;
	
	[HideInInspector]
	public int BattleID = -1;

	public bool IsBattle;

	public int RequairedRespectPoints;

	public GameObject BattleDataObject;

	List<TextMesh> BattleNameTextMeshes = new List<TextMesh>();
	List<TextMesh> RespectTextMeshes = new List<TextMesh>();

	public SpriteRenderer MySpriteRenderer;

	void Awake()
	{
		UpdateTexts();

		// -1 keeps the battle branch in Update off until BattleID is given a non-negative value.
		BattleID=-1;

		Object.Destroy(BattleDataObject);
	}

	void Start() {
	}

	void LateUpdate() {

	}

	public void Update() {
		if(BattleDataObject) {
			if(IsBattle&&BattleID>=0&&BattleDataObject) {

				// Setting the battle name
				string newBattleName="("+BattleID+")";

				int battleRespectPoints=RequairedRespectPoints;

				// Turning BattleData on
				BattleDataObject.SetActive(true);

				// finding the story map controller...
				CYEStoryMapController storyMapController = null;
				if(CYEWorldController.IsStoryMap&&CYEWorldController.Get()&&CYEWorldController.Get().StoryMapController) {
					storyMapController=CYEWorldController.Get().StoryMapController;
				}

				// if not found, seeking
				if(!storyMapController) {
					storyMapController=FindObjectOfType<CYEStoryMapController>();
				}

				// if something has found
				if(storyMapController) {

					// Remove returns true while an entry comparing equal to null remains, so this
					// loop strips every such entry.
					while(RespectTextMeshes.Remove(null)) {}

					CYEStoryMapBattleController battle = null;

					// finding my battle's data 
					Transform battlesContainerTransform=storyMapController.StoryBattlesContainer.transform;

					Transform myBattleTransform=null;
					// An ID beyond the last child leaves battle null, which turns the sprite red.
					if(BattleID<battlesContainerTransform.childCount) {
						myBattleTransform=battlesContainerTransform.GetChild(BattleID);
					}
					if(myBattleTransform) {
						battle=myBattleTransform.GetComponent<CYEStoryMapBattleController>();
					}

					// if did find, then generating new messages 
					if(battle) {
						newBattleName+=" "+battle.name;

						// The larger requirement is shown in either case: own 5 against battle 3
						// shows 5 in orange, and own 3 against battle 5 shows 5 in green. Equal
						// values take the battle's value and show green.
						if(RequairedRespectPoints>battle.RequairedRespectPoints) {
							battleRespectPoints=RequairedRespectPoints;
							if(MySpriteRenderer) {
								MySpriteRenderer.color=new Color(1,0.5f,0,1);
							}
						} else {
							battleRespectPoints=battle.RequairedRespectPoints;
							if(MySpriteRenderer) {
								MySpriteRenderer.color=Color.green;
							}
						}
					} else if(MySpriteRenderer) {
						MySpriteRenderer.color=Color.red;
					}
				}
				
				// rewrite text of the respect-text-mesh
				foreach(TextMesh respectTextMesh in RespectTextMeshes) {
					respectTextMesh.text=""+battleRespectPoints;
				}

				// rewrite text of the battle-name-text-mesh
				foreach(TextMesh battleNameTextMesh in BattleNameTextMeshes) {
					battleNameTextMesh.text=""+newBattleName;
				}

			}
			else {
				BattleDataObject.SetActive(false);
				if(MySpriteRenderer) {
					MySpriteRenderer.color=Color.white;
				}
			}
		}
	}

	public void UpdateTexts() {
		BattleNameTextMeshes.Clear();
		RespectTextMeshes.Clear();

		if(BattleDataObject) {
			TextMesh[] allTextMesher=BattleDataObject.GetComponentsInChildren<TextMesh>();

			if(allTextMesher.Length>0) {
				foreach(TextMesh textMesh in allTextMesher) {
					// Matching is by exact GameObject name; text meshes with any other name are
					// ignored.
					if(textMesh.name=="BattleName") {
						BattleNameTextMeshes.Add(textMesh);
					}
					else if(textMesh.name=="Respect") {
						RespectTextMeshes.Add(textMesh);
					}
				}
			}
		}
	}
}
