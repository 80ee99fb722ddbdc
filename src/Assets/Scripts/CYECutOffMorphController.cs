using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Every half combat tick it finds each player's tiles with no 8-neighbour chain to a building or
/// breaker. Each of those gets the adjacent enemy as MorphingPlayerByCutOff.
/// </summary>
public class CYECutOffMorphController : MonoBehaviour {
	float TimeSinceLastUpdate;

	public float CutOffMorphingSpeed=0.1f;

	public bool BlockingCutOffBySquads=true;

	public bool MorphSpeedByDistanceToMyBuilding;



	static CYECutOffMorphController m_Instance = null;


	// static function that returns the single static instance
	public static CYECutOffMorphController Get() {
		if(m_Instance != null) {
			return m_Instance;
		} 
		else {
			// Search existing instance
			m_Instance = (CYECutOffMorphController)FindObjectOfType(typeof(CYECutOffMorphController));

			// else finding of creating new one
			if(m_Instance == null) {
				GameObject containerObject=null;

				if(CYEWorldController.Get()&&CYEWorldController.Get().TilesContainerObject) {
					containerObject=CYEWorldController.Get().TilesContainerObject;
				}
				else {
					containerObject=GameObject.Find("Tiles");
				}
				// should be founded possible in the tiles container
				if(containerObject){
					CYECutOffMorphController[] morphController=containerObject.GetComponents<CYECutOffMorphController>();

					if(morphController.Length>0) {
						m_Instance=morphController[0];
					}

					// if not, we should create this
					if(m_Instance == null) {
						m_Instance=containerObject.AddComponent<CYECutOffMorphController>();
						m_Instance.enabled=false;
					}
				}
				    
			}
			
			return m_Instance;
		}
	}

	// Use this for initialization
	void Start () {
		
	}

	/// <summary>
	/// Connected tiles sort before unconnected ones. Both objects need a CYETileController, or the
	/// field access throws.
	/// </summary>
	static int CompareTilesByHasConnection(GameObject x, GameObject y) {
		CYETileController x_tileController=x.GetComponent<CYETileController>();
		CYETileController y_tileController=y.GetComponent<CYETileController>();

		// x has connection and y doesn't have this
		if(x_tileController.hasConnectionWithBuilding&&!y_tileController.hasConnectionWithBuilding) {
			return -1;
		}

		// y has connection and x doesn't have this
		if(y_tileController.hasConnectionWithBuilding&&!x_tileController.hasConnectionWithBuilding) {
			return 1;
		}

		// equals
		return 0;
	}



	/// <summary>
	/// Descending order: the farthest tile from its closest building comes first.
	/// </summary>
	public class CompareTilesByDistanceToClosestBuilding: IComparer<CYETileController> {

		public int Compare(CYETileController x, CYETileController y) { 
			if (x.DistanceToMyClosestBuilding > y.DistanceToMyClosestBuilding) 
				return -1; 
			if (x.DistanceToMyClosestBuilding < y.DistanceToMyClosestBuilding) 
				return 1; 
			else 
				return 0; 

		}
	}

	void Update () {
		TimeSinceLastUpdate+=Time.deltaTime;

		// if sufficient time have been passed
		if(TimeSinceLastUpdate>=CYEMainConfig.Get().CombatSettings.CombatTickInterval*0.5f) {
			// Subtracting keeps the remainder. Example: with a 1 s tick, 0.6 s accumulated runs
			// once and keeps 0.1.
			TimeSinceLastUpdate-=CYEMainConfig.Get().CombatSettings.CombatTickInterval*0.5f;
		}
		else {
			return;
		}


		CYEWorldController worldController=CYEWorldController.Get();

		List<CYETileController> allBuildingTiles=null;

		bool allBuildingTilesAreFilled=false;

		// 99999 means no building distance yet. allBuildingTiles stays null when no tile has a
		// building.
		if(MorphSpeedByDistanceToMyBuilding) {
			for(int tileIndex=0,tilesLength=worldController.AllTiles.Length;tileIndex<tilesLength;++tileIndex) {
				CYETileController iteratingTileController=worldController.AllTiles[tileIndex];

				if(iteratingTileController) {
					iteratingTileController.DistanceToMyClosestBuilding=99999;

					if(iteratingTileController.BuildingOnTile) {
						if(!allBuildingTilesAreFilled) {
							allBuildingTiles=new List<CYETileController>();
							allBuildingTilesAreFilled=true;
						}

						allBuildingTiles.Add(iteratingTileController);
					}
				}
			}
		}


		// for each player we should check connection to building and if it's not connected, then calculate the morphing
		for(int playerNum=0;playerNum<2;++playerNum) {
			// Only the values 0 and 1 are processed.
			CYE_PLAYER playerType=(CYE_PLAYER)playerNum;

			// all tiles that have running connection to any building should use this
			Queue connectionQueue=new Queue();

			{
				// open/storage all data need to spread on morph
				int allTilesLength=worldController.AllTiles.Length;
				for(int tileIndex=0;tileIndex<allTilesLength;++tileIndex) {
					CYETileController tileController=worldController.AllTiles[tileIndex];

					if(!tileController) {
						continue;
					}

					List<CYESquadController> squadList=tileController.SquadsList;

					// if this player's squad is on it
					bool squadOnIt=false;

					foreach(CYESquadController squad in squadList) {
						if(squad.Player==playerType) {
							squadOnIt=true;
							break;
						}
					}

					// or this player's item is on it
					if(squadOnIt==false) {
						List<CYEItem> itemList=worldController.GetItemsAt(tileController.transform.position);

						if(itemList!=null&&itemList.Count>0) {
							foreach(CYEItem item in itemList) {
								if(item) {
									CYEDummyItemController helperItem=item.GetComponent<CYEDummyItemController>();

									if(helperItem&&helperItem.HelperItem.OwnerPlayer==playerType) {
										squadOnIt=true;
										break;
									}
								}
							}
						}
					}

					// A player's squad or helper item on a tile breaks the cut-off only while
					// BlockingCutOffBySquads is set.
					bool isBreaker=BlockingCutOffBySquads&&squadOnIt;

					bool isBreakerItem=false;

					// Only the first helper item on the tile is checked, against the tile's owner
					// rather than playerType.
					List<CYEItem> itemListOnTile=worldController.GetItemsAt(tileController.transform.position);
					if(itemListOnTile!=null&&itemListOnTile.Count>0) {
						foreach(CYEItem item in itemListOnTile) {
							CYEDummyItemController helperItem = item.GetComponent<CYEDummyItemController>();

							if(helperItem) {
								if(helperItem.HelperItem.OwnerPlayer==tileController.Player) {
									isBreakerItem=true;
								}

								break;
							}
						}
					}

					// if building is this tile then this tile is "Has connection"
					// also suquads by has connection to another "Running" tiles
					if(isBreaker||isBreakerItem||tileController.Player==playerType) {
						tileController.wasCheckedConnection=false;
						tileController.hasConnectionWithBuilding=false;

						if(tileController.BuildingOnTile||isBreaker||isBreakerItem) {
							tileController.hasConnectionWithBuilding=true;
							connectionQueue.Enqueue(tileController);
						}
					}
				}
			}

			// try to check each tile contained by the queue
			// and spread the connection to its neighbours
			while(connectionQueue.Count>0) {
				CYETileController oddTile=connectionQueue.Dequeue() as CYETileController;

				for(int deltaX=-1;deltaX<=1;++deltaX) {
					for(int deltaY=-1;deltaY<=1;++deltaY) {
						if(deltaX==0&&deltaY==0) {
							continue;
						}

						Vector3 connectionPos=oddTile.transform.position+new Vector3(deltaX,deltaY,0);

						// if at same position is foundation of the stored player, then add this as a connection
						CYETileController connectionTile=worldController.GetTileAt(connectionPos);
						if(connectionTile&&connectionTile.Player==playerType&&!connectionTile.wasCheckedConnection) {
							connectionTile.hasConnectionWithBuilding=true;
							connectionQueue.Enqueue(connectionTile);
						}
					}
				}

				// Tiles are marked checked only when dequeued, so one can be queued twice.
				// Reprocessing enqueues only unchecked tiles, so the loop still ends.
				oddTile.wasCheckedConnection=true;
			}

			// calculate the cutOffs

			List<CYETileController> cutOffArray=new List<CYETileController>();

			{
				// check all foundations if it should morph by cut off
				int allTilesLength=worldController.AllTiles.Length;
				for(int tileIndex=0;tileIndex<allTilesLength;++tileIndex) {

					
					CYETileController tileController=worldController.AllTiles[tileIndex];

					if(tileController&&!tileController.hasConnectionWithBuilding&&tileController.Player==playerType) {
						// the tiles without "Has connection" should be morphed
						tileController.MorphingPlayerByCutOff=CYE_PLAYER.NONE;

						// PLAYER1 maps to PLAYER2; every other owner maps to PLAYER1.
						CYE_PLAYER neigbourPlayer=CYE_PLAYER.PLAYER1;
						if(tileController.Player==CYE_PLAYER.PLAYER1) {
							neigbourPlayer=CYE_PLAYER.PLAYER2;
						}

						{	// for each tile in 8-side-area
							for(int deltaX=-1;deltaX<=1;++deltaX) {
								for(int deltaY=-1;deltaY<=1;++deltaY) {
									if(deltaX==0&&deltaY==0) {
										continue;
									}

									Vector3 connectionPos=tileController.transform.position+new Vector3(deltaX,deltaY,0);


									// and if it's enemy for this then this tile shoud morh
									CYETileController enemyTile=worldController.GetTileControllerAt(connectionPos);

									if(enemyTile) {

										if(enemyTile.Player==neigbourPlayer||enemyTile.MorphingPlayerByCutOff==neigbourPlayer) {
											tileController.MorphingPlayerByCutOff=neigbourPlayer;
											// deltaX=2 plus the break ends both loops.
											deltaX=2;
											break;
										}
									}
								}
							}
						}

						cutOffArray.Add(tileController);

						// Squared distance to this player's nearest building, kept only for
						// cut-off tiles without a building. Example: a building 3 and 4 units away
						// on the axes gives 25. It stays 99999 if none exists.
						if(MorphSpeedByDistanceToMyBuilding) {
							CYEBuildingController buildingTile=tileController.BuildingOnTile;

							if(!buildingTile) {
								Vector2 tilePosition=new Vector2(tileController.transform.position.x,tileController.transform.position.y);

								if(allBuildingTiles!=null) {

									foreach(CYETileController iteratingTileController in allBuildingTiles) {

										if(iteratingTileController.Player==playerType) {


											Vector2 distanceToBuildingVector=new Vector2(iteratingTileController.transform.position.x,iteratingTileController.transform.position.y);
											float newDistance=(distanceToBuildingVector-tilePosition).SqrMagnitude();

											if(newDistance<tileController.DistanceToMyClosestBuilding) {
												tileController.DistanceToMyClosestBuilding=newDistance;
											}
										}
										
									}
								}
							}
						}
					}
				}
			}
		}

	}
}
