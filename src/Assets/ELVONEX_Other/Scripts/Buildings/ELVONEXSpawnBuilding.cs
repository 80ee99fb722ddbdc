using System;
using System.Collections.Generic;
using UnityEngine;

public class ELVONEXSpawnBuilding : ELVONEXStaticObjectController{

	private GameObject LastSquad;
	[HideInInspector]
	public float SpawnTimer = 0;
	public float SpawnPeriod = 1f;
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
		if(ELVONEXNetArmyController.Get() && ELVONEXNetArmyController.Get().Player==MyTile.Player){
			ForceSpawnFull = true;
		}



		List<ELVONEXItem> Items = ELVONEXWorldController.Get().GetItemsAt(gameObject.transform.position);

		bool WasSomeEnemyItem = false;
		if(Items!=null && Items.Count>0){
			foreach(ELVONEXItem NextItem in Items){
				ELVONEXDummyItemController NextDItem = NextItem.GetComponent<ELVONEXDummyItemController>();
				if(NextDItem && NextDItem.HelperItem.OwnerPlayer != MyTile.Player){
					WasSomeEnemyItem = true;
					break;
				}
			}
		}

		SpawnTimer-=Time.deltaTime;
		if(!WasSomeEnemyItem && MyTile.SquadsList.Count==1
			&& !MyTile.SquadsList[0].IsUnderActiveDistantAttack()){

			//Process spawning...

			ELVONEXSquadController CurSquad = MyTile.SquadsList[0];
			HaveFood = true;

			int FoodResourceInSceneIndex = -1;
			float SpawnCost = CurSquad.RequiredFoodToSpawn;
			bool HasMainResourcesController = ELVONEXMainResourcesController.Get() && ELVONEXMainResourcesController.Get().isActiveAndEnabled;
			List<ELVONEXResourcesInfoData> ResourcesList = null;

			bool IsFoodResource = ELVONEXMainResourcesController.Get().IsResourceInScene("Food");
			if(IsFoodResource){
				//Is here the food ?
				if(HasMainResourcesController){
					ResourcesList = (CurSquad.Player==ELVONEX_PLAYER.PLAYER1 ? ELVONEXMainResourcesController.Get().ResourcesQuantityForPlayer1 : 
						ELVONEXMainResourcesController.Get().ResourcesQuantityForPlayer2);
					int index = 0;
					foreach(ELVONEXResourcesInfoData NextStored in ResourcesList){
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
				SpawnTimer += Time.deltaTime * (1f+SpawnTimerAddMultPerPerson*CurSquad.PeopleHPSumValue
					*SpawnMultByTentItem * CurSquad.GetUpgradeData().SpawningSpeedMultiplier);

				float newPeople = 0;
				float maxLimit = (int)(ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad - Mathf.Ceil(CurSquad.PeopleHPSumValue + CurSquad.InactivePeopleHPSumValue));


				if(ForceSpawnFull){
					if(SpawnTimer>SpawnPeriod){

						SpawnTimer = SpawnPeriod;
					}
				}else{
					while(SpawnTimer>=SpawnPeriod){
						newPeople++;
						SpawnTimer-=SpawnPeriod;
					}
					newPeople = Mathf.Min(newPeople, maxLimit);

					if(newPeople>0){
						if(FoodResourceInSceneIndex >= 0){
							ResourcesList[FoodResourceInSceneIndex].Quantity -= SpawnCost;
							if(ELVONEXIngameUI.Get()){
								ELVONEXIngameUI.Get().UpdateResourcesSlots(ELVONEX_PLAYER.PLAYER1);
								ELVONEXIngameUI.Get().UpdateResourcesSlots(ELVONEX_PLAYER.PLAYER2);
							}
						}
						AddPeople(newPeople, CurSquad, false);

						if(ELVONEXNetArmyController.Get()){
							ELVONEXNetArmyController.Get().SpawnPeople(MyTile.BuildingOnTile, CurSquad, newPeople);
						}

					}else if(maxLimit<=0 && CurSquad.People.Count>0){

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

		if(SpawnTimer<0){
			SpawnTimer = 0;
		}

	}

	public void AddPeople(float newPeople, ELVONEXSquadController sController, bool resetSpawnTimer = false){
		if(resetSpawnTimer && newPeople>0){
			SpawnTimer = 0;
		}

		List<ELVONEXSquadPersonController> Soldiers = new List<ELVONEXSquadPersonController>();
		float leftNewPeople = newPeople;
		for(int i=0; leftNewPeople>0; i++){
			GameObject NewPersonGameObj = sController.InstantiateNewPerson();
			ELVONEXSquadPersonController NewPerson = NewPersonGameObj.GetComponent<ELVONEXSquadPersonController>();
			float HPFracture = Mathf.Min(leftNewPeople, ELVONEXMainConfig.Get().GameplaySettings.DefaultHPFracture);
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

		if(sController.Player == ELVONEX_PLAYER.PLAYER1 && ELVONEXMissionController.Get()){
			
			foreach(ELVONEXMissionGoal NextGoal in ELVONEXMissionController.Get().Goals){
				if(NextGoal.WithoutRecruiting && !NextGoal.IsCompleted){
					NextGoal.CanBeAchieved = false;
					NextGoal.SetPermanentlyCantBeAchieved();
				}
			}
		}
	}
}
