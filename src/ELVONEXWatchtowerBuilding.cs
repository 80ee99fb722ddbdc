/*
 * Lends a watchtower's ranged attack to the owning squad on its tile and points the ballista
 * sprite at that squad's target. CheckSquadOnTile drops the current squad once it leaves the tile,
 * then adopts the first owned non-dragon squad. It copies this object's distant-attack component
 * onto that squad and makes the copy the squad's active helper. Update runs the check each frame
 * and builds a sprite name from fire state and target direction to choose the ballista frame.
 */
using UnityEngine;
public class CYEWatchtowerBuilding : CYEStaticObjectController {

	private CYESquadController CurrentSquad = null;

	public SpriteRenderer MyBallistaSpriteRenderer;

	private Sprite DefaultBallistaSprite = null;
	public Sprite[] BallistaSprites;


    private void Awake() {
		if(MyBallistaSpriteRenderer){
			DefaultBallistaSprite = MyBallistaSpriteRenderer.sprite;
		}
	}


	void Start() {
		// A watchtower nested under another building controller disables itself, though the rest
		// of Start still runs.
		if(transform.parent && transform.parent.GetComponent<CYEBuildingController>()){
			//Disable this script because this is just another level of this building
			enabled = false;
		}
		base.Start();
		gameObject.transform.position = MyTile.transform.position;
		// This object's own distant-attack component only serves as the template to copy, so it is
		// kept disabled.
		GetComponent<CYESquadDistantAttacks>().enabled = false;
	}


	/// <summary>
	/// Returns true only on the call that adopts a new squad; a squad that is kept, or no squad at
	/// all, returns false.
	/// </summary>
	public bool CheckSquadOnTile(){
		bool WasSomeSquad = false;
		if(MyTile){
			if(CurrentSquad!=null && CurrentSquad.SquadTile != MyTile){
				CurrentSquad = null;
			}

			if(CurrentSquad==null){
				foreach(CYESquadController NextSquad in MyTile.SquadsList){
					if(NextSquad && NextSquad.Player==MyTile.Player && !NextSquad.ThisIsDragon){
						//Here is populated squad

						CurrentSquad = NextSquad;

						CYESquadDistantAttacks PrevDAScript = NextSquad.HelperDistantAttacks;

						// The copy is given Awake, Start and EnterTile by hand; the squad's
						// previous helper is disabled and replaced by the copy.
						CYESquadDistantAttacks NewDAScript = CYECloneComponent.CopyComponent(GetComponent<CYESquadDistantAttacks>(),
							CurrentSquad.gameObject) as CYESquadDistantAttacks;
						if(NewDAScript){
							NewDAScript.Awake();
							NewDAScript.Start();

							NewDAScript.EnterTile(MyTile);


							NextSquad.WatchTowerDistantAttacks = NewDAScript;

							if(PrevDAScript){
								PrevDAScript.enabled = false;
							}

							NextSquad.HelperDistantAttacks = NewDAScript;
						}


						WasSomeSquad = true;
						break;

					}

				}

			}

		}
		return WasSomeSquad;
	}


	private void Update () {
		CheckSquadOnTile();

		if(MyTile && MyBallistaSpriteRenderer){

			if(CurrentSquad && CurrentSquad.HelperDistantAttacks && CurrentSquad.People.Count > 0){
				//Retarget ballista
				string NewSpriteName = "Ballista_";

				if(CurrentSquad){
					CYESquadDistantAttacks NewDAScript = CurrentSquad.GetActiveDistantAttacks();
					if(NewDAScript && NewDAScript.WasSomeBulletFireNow){
						NewSpriteName += "shoot_";
					}
				}


				// Direction letters need an offset over 0.5, e.g. dx 1 and dy −0.2 gives
				// "Ballista_R", or "Ballista_shoot_R" in a firing frame; with no target the name
				// ends in "TR".
				if(CurrentSquad.HelperDistantAttacks.CurrentTargetSquad){
					float dx = CurrentSquad.HelperDistantAttacks.CurrentTargetSquad.AvargePeoplePosition.x - MyTile.transform.position.x;
					float dy = CurrentSquad.HelperDistantAttacks.CurrentTargetSquad.AvargePeoplePosition.y - MyTile.transform.position.y;

					if(dy>0.5f){
						NewSpriteName += "T";
					}else if(dy<-0.5f){
						NewSpriteName += "B";
					}

					if(dx>0.5f){
						NewSpriteName += "R";
					}else if(dx<-0.5f){
						NewSpriteName += "L";
					}
				}else{
					NewSpriteName += "TR";
				}

				// When no sprite has that exact name, the current sprite stays.
				for(int i=0; i<BallistaSprites.Length; i++){
					if(BallistaSprites[i] && BallistaSprites[i].name==NewSpriteName){
						MyBallistaSpriteRenderer.sprite = BallistaSprites[i];
						break;
					}
				}




			}else{

				// With no squad, no helper or no people, the ballista returns to its sprite from
				// Awake.
				MyBallistaSpriteRenderer.sprite = DefaultBallistaSprite;
			}








		}

	}


	public CYESquadController GetCurrentSquad(){
		return CurrentSquad;
	}



}
