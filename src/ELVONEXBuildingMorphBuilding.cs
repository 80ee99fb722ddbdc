/*
 * Turns a construction site into a finished building once a squad standing on its tile pays the
 * cost over time. Each Update first checks whether work may go on this frame: no enemy, no
 * blocking, no distant attack, and optionally a full resource set held for a waiting time. It then
 * advances BuildingTimer once per frame and, each time an interval elapses, takes up to one unit
 * of every unpaid resource from the squad's people or the player's stored resources. When all
 * remaining costs reach zero, FinishBuilding replaces this object with DestBuildingPrefab.
 * LateUpdate fades the looping build sound once BuildingTimer stops changing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class CYEBuildingMorphBuilding : CYEStaticObjectController {

	public GameObject DestBuildingPrefab;
	public CYEResourcesInfoData[] ResourcesCost;
	/// <summary>
	/// Per-type cost still unpaid, counted down by Update; the site finishes once every entry is at
	/// or below zero.
	/// </summary>
	private CYEResourcesInfoData[] RemainingResourcesCost;
	/// <summary>
	/// Seconds gathered toward the next payment step; when it reaches
	/// BuildingSinglePersonCostTimeInterval a step is paid and one interval is subtracted, so
	/// leftover time carries over.
	/// </summary>
	private float BuildingTimer = 0f;
	/// <summary>
	/// Last frame's BuildingTimer, which LateUpdate compares against to tell whether building
	/// advanced.
	/// </summary>
	private float PrevBuildingTimer = 0f;
	[HideInInspector]
	public bool WasSomeBuilding = false;

	/// <summary>
	/// Seconds the required resource set has been held without interruption; it is reset whenever a
	/// stored amount falls short of ResourcesCost.
	/// </summary>
	private float WaitingCounterToStartBuilding = 0f;

	private TextMesh[] TextElements;

	private GameObject BuildPostObject = null;

	private GameObject BuildingSound = null;

	private bool JustBegan = true;

    private void Awake() {
    }

    private void Start() {
		base.Start();
		// Fills the remaining-cost array entry by entry from ResourcesCost; UpdateTextElements and
		// Update index into it, so this has to run before either of them.
		RemainingResourcesCost = new CYEResourcesInfoData[ResourcesCost.Length];
		for(int i=0; i<ResourcesCost.Length; i++){
			RemainingResourcesCost[i] = ResourcesCost[i];
		}
		TextElements = gameObject.GetComponentsInChildren<TextMesh>();
		UpdateTextElements();
		gameObject.transform.position = MyTile.transform.position;

		// GetComponentsInChildren includes this object itself; the first transform whose name
		// contains "BuildPost" is taken, and it is hidden when no enabled resources controller
		// exists.
		Transform[] AllTransforms = transform.GetComponentsInChildren<Transform>();
		foreach(Transform NextTransform in AllTransforms){
			if(NextTransform.name.Contains("BuildPost")){
				BuildPostObject = NextTransform.gameObject;
				break;
			}
		}

		if(BuildPostObject){
			if(!CYEMainResourcesController.Get() || !CYEMainResourcesController.Get().enabled){
				BuildPostObject.SetActive(false);
			}
		}
    }

	/// <summary>
	/// Every child TextMesh shows the positive remaining quantities separated by spaces, e.g.
	/// People 3, Wood 0, Stone 2 gives "3 2 ".
	/// </summary>
	private void UpdateTextElements(){
		foreach(TextMesh NextElement in TextElements){
			NextElement.text = string.Empty;
			for(int i=0; i<RemainingResourcesCost.Length; i++){
				if(RemainingResourcesCost[i].Quantity>0){
					NextElement.text += RemainingResourcesCost[i].Quantity.ToString()+(" ");
				}
			}
		}
	}

    private void Update() {
		// When a network army controller exists and plays this tile's owner, the site still runs
		// its timer and text but pays nothing, starts no combat and never finishes.
		bool ForceEnding = false;
		if(CYENetArmyController.Get() && CYENetArmyController.Get().Player==MyTile.Player){
			ForceEnding = true;
			if(BuildPostObject){
				BuildPostObject.SetActive(false);
			}
		}
		WasSomeBuilding = false;

		bool WasSomeEnemySquad = false; 
		// A squad with CYESquadDragonBoss that is met before any enemy ends the frame at once and
		// resets nothing; the first other-player squad that is not CanMeleeWithHis counts as an
		// enemy.
		for(int i=0; i<MyTile.SquadsList.Count; i++){
			CYESquadController NextSquad = MyTile.SquadsList[i];
			if(NextSquad.GetComponent<CYESquadDragonBoss>()){
				return;
			}
			if(NextSquad.Player != MyTile.Player
				&& !NextSquad.CanMeleeWithHis){
				WasSomeEnemySquad = true;
				break;
			}

		}
		// With an enemy present, an empty tile, or the first squad blocked or under distant
		// attack, all progress toward the next step and the waiting time is lost.
		if(WasSomeEnemySquad || MyTile.SquadsList.Count==0 || MyTile.SquadsList[0].IsUnderBlocking()
			|| MyTile.SquadsList[0].IsUnderActiveDistantAttack()){
			BuildingTimer = 0f;
			WaitingCounterToStartBuilding = 0f;
			JustBegan = true;
			return;
		}

		CYESquadController ActiveSquad = null;
		// The builder is the first squad on the tile that is not CanMeleeWithHis; if it is itself
		// firing a distant attack, progress resets as above.
		foreach(CYESquadController NextSquad in MyTile.SquadsList){
			if(NextSquad && !NextSquad.CanMeleeWithHis){
				ActiveSquad = NextSquad;
				break;
			}
		}
		if(ActiveSquad){
			CYESquadDistantAttacks ActiveDA = ActiveSquad.GetActiveDistantAttacks ();
			if(ActiveDA && ActiveDA.IsDuringDistantAttack()){
				BuildingTimer = 0f;
				WaitingCounterToStartBuilding = 0f;
				JustBegan = true;
				return;
			}
		}

		bool HasMainResourcesController = CYEMainResourcesController.Get() && CYEMainResourcesController.Get().isActiveAndEnabled;
		bool BuildTimerAdded = false;

		// Only a builder on a neutral tile or on one its own player owns can build.
		if(ActiveSquad && (MyTile.Player == CYE_PLAYER.NEUTRAL || MyTile.Player == ActiveSquad.Player)){

			// PLAYER1 draws on ResourcesQuantityForPlayer1 and every other player on the Player2
			// list; the list is null without a resources controller.
			List<CYEResourcesInfoData> ResourcesList = (ActiveSquad.Player==CYE_PLAYER.PLAYER1 ? 
				(CYEMainResourcesController.Get() ? CYEMainResourcesController.Get().ResourcesQuantityForPlayer1 : null) : (CYEMainResourcesController.Get() ? CYEMainResourcesController.Get().ResourcesQuantityForPlayer2 : null));

			bool WasSomeResourcesChange = false;
			if(JustBegan){
				JustBegan = false;
			}

			if(ActiveSquad.PeopleHPSumValue>0){

				bool FinishingBuilding = false;
				int CompletedCounter = 0;
				bool CanBuild = true;

				//Are there any other limitation, to begin building ?
				if(CYEMainResourcesController.Get() && CYEMainResourcesController.Get().BuildingOnlyIfHasASetOfResources){
					if(ForceEnding){
						CanBuild = false;
					}else{
						// Only resource types present in the scene are checked, against the full
						// ResourcesCost rather than what remains; the first shortfall resets the
						// waiting counter and ends the loop.
						for(int i=0; i<RemainingResourcesCost.Length; i++){
							//Do we have these resource in the main resourc controller ?
							bool HasThisResource = CYEMainResourcesController.Get().IsResourceInScene(ResourcesCost[i].Type);

							if(HasThisResource && HasMainResourcesController){
								bool HasNotEnoughResource = false;
								foreach(CYEResourcesInfoData NextStored in ResourcesList){
									if(NextStored.Type.Equals(ResourcesCost[i].Type)){
										if(NextStored.Quantity<ResourcesCost[i].Quantity){
											//Not have set of resources, second chance to reset waiting counter
											HasNotEnoughResource = true;

										}
										break;
									}
								}
								if(HasNotEnoughResource){
									WaitingCounterToStartBuilding = 0f;
									i = RemainingResourcesCost.Length;
								}
							}
						}

						// The check happens before the increment, so with
						// WaitingTimeToStartBuilding 2 building starts on the first frame after 2
						// seconds of holding the set.
						if(WaitingCounterToStartBuilding<CYEMainResourcesController.Get().WaitingTimeToStartBuilding){
							CanBuild = false;
						}
						WaitingCounterToStartBuilding += Time.deltaTime;

					}


				}

				bool ThisReasource = false;
				if(CanBuild){
					//Main building loop
					for(int i=0; i<RemainingResourcesCost.Length; i++){
						// Worked example with interval 0.5, People 3 and Wood 2 in stock: at 0.5 s
						// they become People 2 and Wood 1, at 1.0 s People 1 and Wood 0, at 1.5 s
						// People 0, and the frame after that counts all entries as complete.
						if(RemainingResourcesCost[i].Quantity>0){
							//Not complete this resource yet
							float SingleStepResourceDecrP1P2 = 0f;
							if(RemainingResourcesCost[i].Type=="People"){
								ThisReasource  = true;
								// However many resources are paid, BuildingTimer gains deltaTime
								// at most once per frame.
								if(!BuildTimerAdded){
									BuildingTimer += Time.deltaTime;
									BuildTimerAdded = true;
								}


								// The step is the smallest of the remaining cost, the squad's HP
								// sum and 1, so a remaining 0.4 costs 0.4 HP of people.
								if(BuildingTimer>= CYEMainConfig.Get().GameplaySettings.BuildingSinglePersonCostTimeInterval){
									SingleStepResourceDecrP1P2 = Mathf.Min(RemainingResourcesCost[i].Quantity, 
										ActiveSquad.PeopleHPSumValue);
									SingleStepResourceDecrP1P2 = Mathf.Min(SingleStepResourceDecrP1P2, 1f);
									if(!ForceEnding){
										//Do building using people
										ActiveSquad.KillPeople(SingleStepResourceDecrP1P2, SingleStepResourceDecrP1P2, false, false, -666f, -666f, true, false);

									}
									WasSomeBuilding = true;
								}

							}else{
								//Use resources
								bool HasThisResource = CYEMainResourcesController.Get() && CYEMainResourcesController.Get().IsResourceInScene(ResourcesCost[i].Type);

								// The first stored entry of this type that holds more than zero
								// pays; an entry at zero sets nothing here, so that resource
								// stalls.
								if(HasThisResource && HasMainResourcesController){
									foreach(CYEResourcesInfoData NextStored in ResourcesList){
										if(NextStored.Type.Equals(ResourcesCost[i].Type)
											&& NextStored.Quantity>0){
											ThisReasource = true;
											if(!BuildTimerAdded){
												BuildingTimer += Time.deltaTime;
												BuildTimerAdded = true;
											}

											if(BuildingTimer>= CYEMainConfig.Get().GameplaySettings.BuildingSinglePersonCostTimeInterval){
												SingleStepResourceDecrP1P2 = Mathf.Min(RemainingResourcesCost[i].Quantity, NextStored.Quantity);
												SingleStepResourceDecrP1P2 = Mathf.Min(SingleStepResourceDecrP1P2, 1f);
												if(!ForceEnding){
													//do building using resource
													NextStored.Quantity -= SingleStepResourceDecrP1P2;
												}

												WasSomeResourcesChange = true;
												WasSomeBuilding = true;
											}
											break;
										}
									}
								}else{
									//Build with people even if lack of resources

									ThisReasource = true;
									// A cost type absent from the scene, or any type without an
									// active controller, still advances by up to one unit per step
									// and charges nothing.
									if(!BuildTimerAdded){
										BuildingTimer += Time.deltaTime;
										BuildTimerAdded = true;
									}

									if(BuildingTimer>= CYEMainConfig.Get().GameplaySettings.BuildingSinglePersonCostTimeInterval){
										SingleStepResourceDecrP1P2 = Mathf.Min(RemainingResourcesCost[i].Quantity, 1f);
										WasSomeBuilding = true;
										//x1 nomatter of time delta building gets, do reduce resources by 1
									}

								}
							}
							//---
							if(SingleStepResourceDecrP1P2>0){
								RemainingResourcesCost[i].Quantity -= SingleStepResourceDecrP1P2;
							}

						}else{
							CompletedCounter += 1;
						}				
					}

					// Combat state is switched on only when the last person in the squad is not
					// already in combat, so this fires once per building spell.
					if(BuildTimerAdded && ActiveSquad.People.Count>0 
						&& !ActiveSquad.People.Last.Value.InCombat){

						//Start combat on people
						if(!ForceEnding){
							ActiveSquad.SetCombatForAllPeople(true);
							if(CYENetArmyController.Get()){
								CYENetArmyController.Get().StartBuilding(ActiveSquad);
							}
						}
					}
				}


				if(WasSomeBuilding){
					// Only one interval is subtracted even when several resources were paid in the
					// same step.
					BuildingTimer -= CYEMainConfig.Get().GameplaySettings.BuildingSinglePersonCostTimeInterval;
				}



				//---

				if(CompletedCounter>=RemainingResourcesCost.Length){
					// CompletedCounter counts only entries already at zero when the loop began, so
					// finishing happens one frame after the last payment; an empty cost array, or
					// one with every entry already at zero, finishes on the first eligible frame
					// even when CanBuild is false.
					FinishingBuilding = true;
				}


				if(WasSomeBuilding || FinishingBuilding){

					if(JustBegan){
						JustBegan = false;
					}


					// The looping build sound is spawned only once and kept; LateUpdate and
					// OnDestroy handle its fading.
					if(!BuildingSound){
						BuildingSound = CYESoundManager.Get().SpawnSound(CYEMainConfig.Get().AudioSettings.BuildingSound, 
							gameObject.transform.position, 1f, true, false, 0f, 0f, string.Empty, true, false);
						if(BuildingSound){
							BuildingSound.GetComponent<CYESoundObject>().FadeOutSpeed = 5f;
						}
					}

					//Update text elements
					UpdateTextElements();

					//Should finish building ?
					if(FinishingBuilding){
						// The network controller is told about the finish before FinishBuilding
						// destroys this object.
						if(!ForceEnding){
							if(CYENetArmyController.Get()){
								CYENetArmyController.Get().FinishBuilding(MyTile.BuildingOnTile, ActiveSquad);
							}
							FinishBuilding(ActiveSquad);
						}
					}

				}else if(!ThisReasource && !BuildTimerAdded && !ForceEnding){

					// Nothing advanced the timer this frame, for example when every stored
					// resource is empty, so the squad leaves combat state and the network
					// controller hears that building stopped.
					ActiveSquad.SetCombatForAllPeople(false);
					if(CYENetArmyController.Get()){
						CYENetArmyController.Get().StopBuilding(ActiveSquad);
					}

					//Stop combat on people
				}



			}else{
				// A squad with no HP left cannot build and loses any waiting time it had gathered.
				WaitingCounterToStartBuilding = 0f;
			}

			// Both players' resource slots are refreshed because the UI does not know which list
			// changed.
			if(WasSomeResourcesChange){
				if(CYEIngameUI.Get()){
					CYEIngameUI.Get().UpdateResourcesSlots(CYE_PLAYER.PLAYER1);
					CYEIngameUI.Get().UpdateResourcesSlots(CYE_PLAYER.PLAYER2);
				}
			}

		}else{
			// A squad on a tile owned by another player, or no usable squad, resets the step timer
			// and the waiting counter.
			BuildingTimer = 0f;
			WaitingCounterToStartBuilding = 0f;
		}


    }

	/// <summary>
	/// Spawns the destination prefab with this object's position, rotation and parent, hands it the
	/// builder's squad type, starts it by force, registers it with its tile, then plays the finish
	/// effect and a random finish sound.
	/// </summary>
	public void FinishBuilding(CYESquadController squad){
		GameObject NewScriptsContainer = Instantiate(DestBuildingPrefab, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
		NewScriptsContainer.transform.parent = gameObject.transform.parent;

		// Unity defers Destroy to the end of the frame, so the rest of this method still reads
		// this transform.
		Destroy(gameObject);


        CYEBuildingController NewBuilding = NewScriptsContainer.GetComponent<CYEBuildingController>();

		//select helper controller and force start
		if(NewBuilding){
			NewBuilding.OwnedBySquadType = squad.SquadType;
			NewBuilding.ForceStart();
			NewBuilding.Tile.OnBuildingEnter(NewBuilding);

			//Init other children components

			CYEStaticObjectController[] OtherVisions = NewScriptsContainer.GetComponents<CYEStaticObjectController>();
			// Every CYEStaticObjectController on the new root object is force-started as well, not
			// just the building controller.
			foreach(CYEStaticObjectController NextChild in OtherVisions){
				NextChild.ForceStart();

			}



		}


		if(CYEMainConfig.Get().GraphicsSettings.BuildingFinishEffectPrefab != null){
			GameObject EffectGameObject = (GameObject)Instantiate(CYEMainConfig.Get().GraphicsSettings.BuildingFinishEffectPrefab, transform.position, transform.rotation);
		}

		CYESoundManager.Get().SpawnRandomSound(CYEMainConfig.Get().AudioSettings.BuildingFinishedSounds, 
			transform.position, 1f, true, false, 0f, 0f, string.Empty, true, false);

	}


	private void LateUpdate(){
		if(BuildingSound && CYEWorldController.Get()){
			CYESoundObject SoundObject = BuildingSound.GetComponent<CYESoundObject>();
			if(SoundObject){

				// An unchanged BuildingTimer means no progress this frame, so the sound is muted
				// and marked to fade.
				SoundObject.doFadeOut =  (PrevBuildingTimer == BuildingTimer);

				if(SoundObject.doFadeOut){
					SoundObject.SetVolume(0f);
				}

			}
		}


		PrevBuildingTimer = BuildingTimer;
	}


	/// <summary>
	/// A sound still playing when the site is destroyed, for example on finishing, fades out at a
	/// faster speed than while building.
	/// </summary>
	private void OnDestroy(){
		if(BuildingSound && CYEWorldController.Get()){
			CYESoundObject SoundObject = BuildingSound.GetComponent<CYESoundObject>();
			if(SoundObject){

				SoundObject.doFadeOut =  true;
				SoundObject.FadeOutSpeed = 20f;
			}
		}
	}

	/// <summary>
	/// Returns the first matching entry's remaining quantity, or 0 when this site has no cost of
	/// that type.
	/// </summary>
	public float GetRemainingResourceCost(string resName){
		for(int i=0; i<RemainingResourcesCost.Length; i++){
			if(RemainingResourcesCost[i].Type==resName){
				return RemainingResourcesCost[i].Quantity;
			}
		}
		return 0f;
	}
}
