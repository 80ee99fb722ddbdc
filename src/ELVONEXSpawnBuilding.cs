/*
 * Recruits people into the squad standing on the tile that holds this spawn building. Each frame
 * Update checks the tile: exactly one squad, no enemy item, no distant attack, the tile owner's
 * squad, and enough food when food exists in the scene. It then grows SpawnTimer at a rate that
 * rises with the squad's HP, tent and upgrade multipliers. Whole SpawnPeriods are turned into new
 * people up to the per-squad cap and paid for in food. AddPeople splits the amount into person
 * objects, adds them to the squad and marks no-recruiting mission goals as failed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CYESpawnBuilding : CYEStaticObjectController{

	/// <summary>
	/// The squad that was spawning last frame; when a different squad stands here, the timer starts
	/// again from zero.
	/// </summary>
	private GameObject LastSquad;
	[HideInInspector]
	public float SpawnTimer = 0;
	public float SpawnPeriod = 1f;
	/// <summary>
	/// Extra timer rate per HP point of the squad, scaled by SpawnMultByTentItem and the squad's
	/// upgrade SpawningSpeedMultiplier.
	/// </summary>
	public float SpawnTimerAddMultPerPerson = 0.001f;

	[HideInInspector]
	public bool HaveFood = true;

	[HideInInspector]
	public float SpawnMultByTentItem = 1f;


	void Start() {
		base.Start();
		gameObject.transform.position = MyTile.transform.position;
	}


	void Update() {


		bool ForceSpawnFull = false;
		if(CYENetArmyController.Get() && CYENetArmyController.Get().Player==MyTile.Player){
			ForceSpawnFull = true;
		}



		List<CYEItem> Items = CYEWorldController.Get().GetItemsAt(gameObject.transform.position);

		bool WasSomeEnemyItem = false;
		if(Items!=null && Items.Count>0){
			foreach(CYEItem NextItem in Items){
				CYEDummyItemController NextDItem = NextItem.GetComponent<CYEDummyItemController>();
				if(NextDItem && NextDItem.HelperItem.OwnerPlayer != MyTile.Player){
					WasSomeEnemyItem = true;
					break;
				}
			}
		}

		// deltaTime is removed first, so when spawning is off the timer runs down to zero; when it
		// is on, the deltaTime added back cancels this out.
		SpawnTimer-=Time.deltaTime;
		if(!WasSomeEnemyItem && MyTile.SquadsList.Count==1
			&& !MyTile.SquadsList[0].IsUnderActiveDistantAttack()){

			//Process spawning...

			CYESquadController CurSquad = MyTile.SquadsList[0];
			HaveFood = true;

			int FoodResourceInSceneIndex = -1;
			float SpawnCost = CurSquad.RequiredFoodToSpawn;
			bool HasMainResourcesController = CYEMainResourcesController.Get() && CYEMainResourcesController.Get().isActiveAndEnabled;
			List<CYEResourcesInfoData> ResourcesList = null;

			// With Food in the scene, the owner's Food entry must hold at least
			// RequiredFoodToSpawn; when the list has no Food entry, the index stays -1 and
			// spawning is free.
			bool IsFoodResource = HasMainResourcesController && CYEMainResourcesController.Get().IsResourceInScene("Food");
			if(IsFoodResource){
				//Is here the food ?
				if(HasMainResourcesController){
					ResourcesList = (CurSquad.Player==CYE_PLAYER.PLAYER1 ? CYEMainResourcesController.Get().ResourcesQuantityForPlayer1 : 
						CYEMainResourcesController.Get().ResourcesQuantityForPlayer2);
					int index = 0;
					foreach(CYEResourcesInfoData NextStored in ResourcesList){
						if(NextStored.Type=="Food"){
							//Here we are
							FoodResourceInSceneIndex = index;
							if(NextStored.Quantity<=0 || NextStored.Quantity<SpawnCost){
								HaveFood = false;
							}
							break;
						}
						index += 1;
					}

				}
			}else{
				//Even if there is no food, we keep HaveFood = true
				HaveFood = true;

			}


			if(MyTile.Player==CurSquad.Player 
				&& HaveFood && CurSquad.CanBeReqruited){
				SpawnTimer += Time.deltaTime;
				if(CurSquad.gameObject != LastSquad){
					SpawnTimer = 0f;
				}
				// Net growth rate is 1 + mult·HP·tent·upgrade per second, e.g. 0.001 × 100 HP with
				// multipliers of 1 gives 1.1, so with SpawnPeriod 1 about one person every 0.91 s.
				SpawnTimer += Time.deltaTime * (1f+SpawnTimerAddMultPerPerson*CurSquad.PeopleHPSumValue
					*SpawnMultByTentItem * CurSquad.GetUpgradeData().SpawningSpeedMultiplier);

				float newPeople = 0;
				// Free room under PeopleCapPerSquad with the current HP rounded up, e.g. cap 50
				// and 47.3 active plus 0 inactive HP gives 50 − 48 = 2.
				float maxLimit = (int)(CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad - Mathf.Ceil(CurSquad.PeopleHPSumValue + CurSquad.InactivePeopleHPSumValue));


				// In this mode the timer is only held at SpawnPeriod and nobody is spawned here.
				if(ForceSpawnFull){
					if(SpawnTimer>SpawnPeriod){

						SpawnTimer = SpawnPeriod;
					}
				}else{
					// The periods are taken off the timer before the cap clamp, so any beyond
					// maxLimit are lost.
					while(SpawnTimer>=SpawnPeriod){
						newPeople++;
						SpawnTimer-=SpawnPeriod;
					}
					newPeople = Mathf.Min(newPeople, maxLimit);

					if(newPeople>0){
						// Food is charged one SpawnCost per spawning frame, however many people
						// that frame adds.
						if(FoodResourceInSceneIndex >= 0){
							ResourcesList[FoodResourceInSceneIndex].Quantity -= SpawnCost;
							if(CYEIngameUI.Get()){
								CYEIngameUI.Get().UpdateResourcesSlots(CYE_PLAYER.PLAYER1);
								CYEIngameUI.Get().UpdateResourcesSlots(CYE_PLAYER.PLAYER2);
							}
						}
						AddPeople(newPeople, CurSquad, false);

						if(CYENetArmyController.Get()){
							CYENetArmyController.Get().SpawnPeople(MyTile.BuildingOnTile, CurSquad, newPeople);
						}

					}else if(maxLimit<=0 && CurSquad.People.Count>0){

						// While the squad is at or over the cap, the red oversize effect and the
						// flag blink run on every frame that adds nobody.
						CurSquad.SpawnOverSizeEffect(Color.red, true);
						CurSquad.SquadFlag.NotifyDoBlinking(); 
					}
				}

				LastSquad = CurSquad.gameObject;

			}else{
				LastSquad = null;
			}
		}else{
			LastSquad = null;
		}

		// Keeps the decay from taking the timer below zero.
		if(SpawnTimer<0){
			SpawnTimer = 0;
		}

	}

	/// <summary>
	/// Turns a fractional people amount into person objects and adds them to the squad, then runs
	/// the squad's after-spawn hook; callers may reset the spawn timer when anyone is added.
	/// </summary>
	public void AddPeople(float newPeople, CYESquadController sController, bool resetSpawnTimer = false){
		if(resetSpawnTimer && newPeople>0){
			SpawnTimer = 0;
		}

		List<CYESquadPersonController> Soldiers = new List<CYESquadPersonController>();
		float leftNewPeople = newPeople;
		// Each person receives at most DefaultHPFracture HP, e.g. 1.2 with a fracture of 0.5 gives
		// persons of 0.5, 0.5 and 0.2.
		for(int i=0; leftNewPeople>0; i++){
			GameObject NewPersonGameObj = sController.InstantiateNewPerson();
			CYESquadPersonController NewPerson = NewPersonGameObj.GetComponent<CYESquadPersonController>();
			float HPFracture = Mathf.Min(leftNewPeople, CYEMainConfig.Get().GameplaySettings.DefaultHPFracture);
			NewPerson.HPFracture = HPFracture;
			NewPerson.BornTime = 0f;
			leftNewPeople -= HPFracture;
			Soldiers.Add(NewPerson);
		}

		if(Soldiers.Count > 0){
			sController.PlayRecruitmentVO();
			if(sController.SquadFlag && sController.SquadFlag){
				sController.SquadFlag.DoTextScaleAnim();
			}

		}


		sController.AddPeople(Soldiers, null, true);
		sController.RunAfterSpawnOrTypeChange(Soldiers, false);

		// On every call for a PLAYER1 squad, each open WithoutRecruiting goal becomes permanently
		// unachievable.
		if(sController.Player == CYE_PLAYER.PLAYER1 && CYEMissionController.Get()){
			
			foreach(CYEMissionGoal NextGoal in CYEMissionController.Get().Goals){
				if(NextGoal.WithoutRecruiting && !NextGoal.IsCompleted){
					NextGoal.CanBeAchieved = false;
					NextGoal.SetPermanentlyCantBeAchieved();
				}
			}
		}
	}
}
