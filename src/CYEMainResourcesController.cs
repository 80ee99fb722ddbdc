/*
 * Keeps a resource stock table for each player and the list of resource objects in the scene, and
 * exposes one shared instance through Get. Start gathers every CYEResourceController in the scene.
 * When AllResourcesList is set, it reorders them to follow that list's type order. It then gives
 * both player tables a zero entry for each type found. GetResourceQuantity reads those tables, and
 * OnGUI draws them as a right-aligned debug overlay.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CYEResourcesInfoData {
	public string Type;
	public float Quantity = 0;

	[HideInInspector]
	public float TotalExtractedQuantity = 0;
}

public class CYEMainResourcesController : MonoBehaviour
{
	public bool ExtractingOnlyByPerson = false;

	public float MaxResourcesQuantityPerTile = 100f;
	public float MaxResourcesQuantityPerPlayer = 999f;

	public float ExtractingCostTimeInterval = 1f;
	public float ExtractingSinglePersonCostTimeInterval = 60f;

	public bool BuildingOnlyIfHasASetOfResources = true;
	public float WaitingTimeToStartBuilding = 1.5f;

	public List<CYEResourcesInfoData> ResourcesQuantityForPlayer1 = new List<CYEResourcesInfoData>();

	public List<CYEResourcesInfoData> ResourcesQuantityForPlayer2 = new List<CYEResourcesInfoData>();

	public List<CYEResourceController> AllResourcesList = new List<CYEResourceController>();

	public List<CYEResourceController> AllResourcesInScene = new List<CYEResourceController>();

	private static CYEMainResourcesController m_Instance = null;
	/// <summary>
	/// Reuses the cached instance, else any instance in the scene, else attaches a new one to an
	/// object named "Resources" and creates that object if needed. A new component is added
	/// disabled, so Unity runs neither its Start nor its OnGUI until it is enabled, and its tables
	/// start empty.
	/// </summary>
	public static CYEMainResourcesController Get()
	{
		if (m_Instance == null) {
			m_Instance = (CYEMainResourcesController) Object.FindObjectOfType (typeof(CYEMainResourcesController));
		}

		if (m_Instance == null)			
		{
			GameObject tmpGO = GameObject.Find ("Resources");
			if (!tmpGO) {
				tmpGO = new GameObject ("Resources");
			}

			if (tmpGO) {
				m_Instance = tmpGO.AddComponent<CYEMainResourcesController> ();
				m_Instance.enabled = false;
			}
		}			

		return m_Instance;
	}

	void Awake()
	{

	}

	public float GetResourceQuantity(CYE_PLAYER player, string resName) {
		// PLAYER1 reads the first table and any other player value reads the second. The first
		// entry with a matching Type wins, and an unknown type yields 0.
		var resourceQuantity = (player == CYE_PLAYER.PLAYER1 ? ResourcesQuantityForPlayer1 : ResourcesQuantityForPlayer2);
		foreach (var curResInfo in resourceQuantity) {
			if (curResInfo.Type == resName) {
				return curResInfo.Quantity;
			}
		}

		return 0;
	}

	void Start() {
		var tmp_AllResourcesInScene = GameObject.FindObjectsOfType<CYEResourceController> ();
		this.AllResourcesInScene.Clear ();
		foreach (var curResource in tmp_AllResourcesInScene) {
			this.AllResourcesInScene.Add (curResource);
		}

		#region check 

		#region from CYEResourceTypeData
		// Scene resources are regrouped in AllResourcesList order. Each match is removed from the
		// working list as it is taken, so a type listed twice cannot add a resource twice. Null
		// entries and resources of unlisted types are dropped, and the error then reports the
		// changed count.
		if (AllResourcesList.Count > 0) {
			List<CYEResourceController> newAllResourcesInScene = new List<CYEResourceController> ();

			int prevAllResourcesInSceneCount = AllResourcesInScene.Count;

			foreach (var cur_res_type in this.AllResourcesList) {
				for (int i = 0; i < AllResourcesInScene.Count; i++) {
					var cur_e_resource = AllResourcesInScene [i];
					if (cur_e_resource) {
						if(cur_e_resource.Type == cur_res_type.Type){
							newAllResourcesInScene.Add (cur_e_resource);
							AllResourcesInScene.RemoveAt (i);
							i--;
						}
					}
				}
			}

			AllResourcesInScene.Clear ();

			AllResourcesInScene.AddRange (newAllResourcesInScene);

			int newAllResourcesInSceneCount = AllResourcesInScene.Count;
			if (newAllResourcesInSceneCount != prevAllResourcesInSceneCount) {
				Debug.LogError ("newAllResourcesInSceneCount = " + newAllResourcesInSceneCount + " || prevAllResourcesInSceneCount = " + prevAllResourcesInSceneCount);
			}
		}
		#endregion from CYEResourceTypeData
		#endregion check

		foreach (var curRes in this.AllResourcesInScene) {
			if (curRes) {
				// Runs once per player table. An existing entry keeps its quantity. The added
				// entry is found on later lookups, so several resources of one type yield a single
				// entry.
				for (int i = 0; i < 2; i++) {
					var bFind = false;
					var resourceQuantityList = (i == 0 ? ResourcesQuantityForPlayer1 : ResourcesQuantityForPlayer2);
					foreach (var curResQuant in resourceQuantityList) {
						if (curResQuant.Type.Equals (curRes.Type)) {
							bFind = true;
							break;
						}
					}

					if (!bFind) {
						var oneNewRes = new CYEResourcesInfoData ();
						oneNewRes.Quantity = 0;
						oneNewRes.TotalExtractedQuantity = 0;
						oneNewRes.Type = curRes.Type;
						resourceQuantityList.Add (oneNewRes);
					}
				}
			}
		}
	}

	public bool IsResourceInScene(string resource_name) {
		// Reads the list of the instance returned by Get rather than this component's own list.
		foreach (var cur_res_c in Get().AllResourcesInScene) {
			if (cur_res_c.Type.Equals(resource_name)) {
				return true;
			}
		}
		return false;
	}

	void OnGUI() {
		if (CYEMainConfig.Get().DebugSettings.ShowResourcesDebug) {
			int retry = 0;

			var bFirstIn = true;

			for (int i = 0; i < 2; i++) {
				var resourceQuantityList = (i == 0 ? ResourcesQuantityForPlayer1 : ResourcesQuantityForPlayer2);

				bFirstIn = true;
				foreach (var curQuant in resourceQuantityList) {
					// Entries with an empty type are skipped, so a player with no named entries
					// gets no header.
					if (curQuant.Type.Length <= 0)
						continue;

						
					int edge_offset = 25;
					// retry counts the rows drawn so far, and i adds one spacer row before player
					// two. Example: player one has two types, so its header is at 50 and its rows
					// at 70 and 90. retry is then 3, so player two's header is at 50 + (3 + 1) *
					// 20 = 130.
					int row_offset = 50 + (retry + i) * 20;
					var ResourcesDebugLabelStyle = new GUIStyle (GUI.skin.label);
					var GUIStyleScaleValue_UIWidth = 1f;

					ResourcesDebugLabelStyle.fontSize = (int)(22f * GUIStyleScaleValue_UIWidth);
					ResourcesDebugLabelStyle.wordWrap = true;
					ResourcesDebugLabelStyle.alignment = TextAnchor.UpperRight;

					if (bFirstIn) {
						GUI.Label (new Rect (0, row_offset, Screen.width - edge_offset * 2, Screen.height), "Player" + (i + 1), ResourcesDebugLabelStyle);
						retry += 1;
						row_offset += 20;
						bFirstIn = false;
					}


					GUI.Label (new Rect (0, row_offset, Screen.width - edge_offset * 2, Screen.height), curQuant.Type + ": " + Mathf.CeilToInt(curQuant.Quantity), ResourcesDebugLabelStyle);
					retry += 1;
				}
			}
					
		}
	}
}
