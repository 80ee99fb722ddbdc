/*
 * Converts squads standing on this building's tile into DestSquadPrefab's squad type. Each frame
 * Update clears the tile's record of the last morph and skips everything while an enemy squad is
 * on the tile or the network controller plays this tile's owner. Otherwise, each owned, retypable,
 * stationary, non-empty squad of another type is sent to MorphSquad. MorphSquad moves all its
 * people into an existing squad of the target type on the tile, or into a newly built one. It then
 * repoints player drag selection and direct control to the result, records it on the tile, and
 * destroys the old squad.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CYESquadMorphBuilding : CYEStaticObjectController {

	public GameObject DestSquadPrefab;
	public string DestSquadType;

	public CYESquadController DestSquadController;
	public CYEAISquadHelper DestSquadControllerAIHelper;

    /// <summary>
    /// Reads the target type and AI helper from the prefab's squad controller; Update compares
    /// squads against DestSquadType.
    /// </summary>
    private void Awake() {
		DestSquadController = DestSquadPrefab.GetComponent<CYESquadController>();
		DestSquadType = DestSquadController.SquadType;
		DestSquadControllerAIHelper = DestSquadController.GetComponent<CYEAISquadHelper>();


	}


	void Start() {
		base.Start();
		gameObject.transform.position = MyTile.transform.position;
	}

	// Update is called once per frame
	void Update() {
		// LastMorphedToAnotherSquad holds a result only until this component's next Update clears
		// it.
		MyTile.LastMorphedToAnotherSquad = null;
		bool WasSomeEnemy = false;
		for(int i=0; i<MyTile.SquadsList.Count; i++){
			CYESquadController NextSquad = MyTile.SquadsList[i];
			if(NextSquad.Player!=MyTile.Player){
				WasSomeEnemy = true;
				break;
			}
		}

		if(CYENetArmyController.Get() && CYENetArmyController.Get().Player==MyTile.Player){
			return;
		}

		if(!WasSomeEnemy){
			for(int i=0; i<MyTile.SquadsList.Count; i++){
				CYESquadController NextSquad = MyTile.SquadsList[i];
				// A squad with a movement path left or with no people is not converted; neither is
				// one already of the target type.
				if(NextSquad.CanBeRetyped && NextSquad.Player==MyTile.Player && NextSquad.MovementPath.Count <= 0
					&& NextSquad.People.Count>0 && NextSquad.SquadType != DestSquadType){
					//Find another squad to morph into dest type

					if(CYENetArmyController.Get()){
						CYENetArmyController.Get().MorphSquad(MyTile.BuildingOnTile, NextSquad);
					}
					MorphSquad(NextSquad);



				}

			}
		}
    }


	/// <summary>
	/// Merges squadToMorph into the first owned squad of DestSquadType on the tile, or creates one
	/// from DestSquadPrefab, then destroys squadToMorph.
	/// </summary>
	public void MorphSquad(CYESquadController squadToMorph){
					
		CYESquadController DestSquad = null;
		for(int i=0; i<MyTile.SquadsList.Count; i++){
			CYESquadController NextSquad = MyTile.SquadsList[i];
			if(NextSquad.Player==MyTile.Player && NextSquad.SquadType == DestSquadType){
				DestSquad = NextSquad;
				break;
			}
		}
		List<CYESquadPersonController> addedPeople = new List<CYESquadPersonController>();

		// The HP sums are refreshed first because the people count to transfer comes from
		// PeopleHPSumValue plus InactivePeopleHPSumValue.
		squadToMorph.UpdateHPSum ();

		// A new squad receives the owner, no movement order, the transferred people, the old
		// squad's NetID and its current AI task when an AI helper exists; InitSquad is delivered
		// by SendMessage.
		if(DestSquad==null){
			GameObject NewScriptsContainer = Instantiate(DestSquadPrefab, MyTile.transform.position, gameObject.transform.rotation) as GameObject;

			DestSquad = NewScriptsContainer.GetComponent<CYESquadController>();

			CYESquadController.SquadInitData NewInitData = new CYESquadController.SquadInitData();
			NewInitData.Player = MyTile.Player;
			NewInitData.ShouldGo = false;
			NewInitData.PeopleCount = squadToMorph.PeopleHPSumValue + squadToMorph.InactivePeopleHPSumValue;

			NewInitData.FromSquad = squadToMorph;

			NewInitData.People = squadToMorph.TransferPeople(NewInitData.PeopleCount, false);
		
			if(squadToMorph.AIHelper){
				NewInitData.SquadTask = squadToMorph.AIHelper.CurrentTask;
			}


			NewScriptsContainer.SendMessage("InitSquad", NewInitData);

			//select helper controller and send netID
			DestSquad.NetID = squadToMorph.NetID;

			addedPeople.AddRange(DestSquad.People);
			addedPeople.AddRange(DestSquad.InactivePeople);
		}else if(DestSquad){
			addedPeople = squadToMorph.TransferPeople(squadToMorph.PeopleHPSumValue + squadToMorph.InactivePeopleHPSumValue, false);
			DestSquad.AddPeople(addedPeople, squadToMorph, false);
		}



		//Update selection on player if do control this morphed squad
		if(DestSquad){
			// For each enabled human controller of the same player in GAME mode, the first drag
			// entry holding the old squad is switched to the result, and the search stops after
			// one change.
			CYEHumanArmyController[] NewAllArmyControllers = CYEWorldController.Get().GetComponents<CYEHumanArmyController>();
			foreach(CYEHumanArmyController NextArmyController in NewAllArmyControllers){
				if(NextArmyController.enabled && NextArmyController.InputController.OwningPlayer == squadToMorph.Player
					&& NextArmyController.InputController.GetCurrentMode() == CYEINPUTMODE.GAME){



					CYEInputModeGame OldInputMode = (CYEInputModeGame)NextArmyController.InputController.GetInputMode(NextArmyController.InputController.GetCurrentMode());
					if(OldInputMode != null){

						bool Changed = false;
						for(int i=0; i<OldInputMode.GetDragEntriesCount(); i++){
							CYEInputModeGame.DragEntry NextDrag = OldInputMode.GetDragEntry(i);
							if(NextDrag != null && NextDrag.DraggedSquad==squadToMorph){
								OldInputMode.GetDragEntry(i).SetNewSquad(DestSquad);
								Changed = true;
								break;
							}
						}
						if(Changed){
							break;
						}

					}
				}
			}
		}




		//make poping effects
		if(DestSquad && addedPeople.Count>0){
			foreach(CYESquadPersonController NextNewPerson in addedPeople){
				// People still being born jump to 75% of MaxBornTime, e.g. 0.75 for a MaxBornTime
				// of 1, so the pop effect plays in shortened form.
				if(NextNewPerson && NextNewPerson.BornTime < NextNewPerson.MaxBornTime){
					NextNewPerson.BornTime = NextNewPerson.MaxBornTime * 0.75f;
				}
			}

			DestSquad.RunAfterSpawnOrTypeChange(addedPeople, true);


		}


		//Check if moving controller squad does not exists
		if(DestSquad && squadToMorph && squadToMorph.IsDuringControll && squadToMorph.CurrentInput!=null){
			squadToMorph.CurrentInput.SwitchToSquad(squadToMorph, DestSquad);
		}



		// The old type is stored on the result so readers of the tile can tell what it was morphed
		// from.
		MyTile.LastMorphedToAnotherSquad = DestSquad;
		MyTile.LastMorphedToAnotherSquad.PreviousSquadType = squadToMorph.SquadType;


		Destroy(squadToMorph.gameObject);

	}
}
