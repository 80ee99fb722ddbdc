// What each battle is: its description (CYEBattleDescription: name, text, squad types) with its mission goals, built the
// same for the battle's scene and for the story map's battle (the map names the goals its battle has). "crush" is every
// battle's main goal; besides it:
//   Battle_AI_1      gather 5 food; take the archery range (1,0)
//   Battle_Bonus_1   hold out 30 s; keep the hut (0,1) from the enemy for 60 s
//   Battle_Dragon_1  stand on every building while the enemy still stands (squatter); let the enemies crush you
// The goals' buildings are objects of the scene: the battle scene passes its hut (0,1) and range (1,0), the map none.
using UnityEngine;

namespace Host
{
	public static class BattleDescriptions
	{
		public static GameObject Build(string battle, CYEBuildingController hut, CYEBuildingController range)
		{
			GameObject go = new GameObject(battle);
			CYEBattleDescription description = go.AddComponent<CYEBattleDescription>();
			description.BattleName = battle;
			description.AvailableSquadTypesInBattle.Add("Peasant");
			description.AvailableOnFreeAccountStatus = true;
			string crush = battle == StoryMapPrefabs.BonusBattleName ? "Win the brawl" : "Crush your enemies";
			Goal<CYECrushYourEnemiesGoal>(go, "crush", crush, "Destroy every enemy squad", 0).IsMainGoal = true;
			switch (battle)
			{
				case BattleScenes.AIBattle:
					description.Description = "Crush the chieftain of the river";
					CYEGatherResourceGoal gather = Goal<CYEGatherResourceGoal>(go, "gather_food", "Gather food", "Gather [RequiredTotalExtractedQuantity] [ResourceType]", 1);
					gather.ResourceType = "Food";
					gather.RequiredTotalExtractedQuantity = 5f;
					CYECaptureBuildingGoal capture = Goal<CYECaptureBuildingGoal>(go, "take_range", "Take the archery range", "Take the archery range next to your land", 2);
					if (range)
					{
						capture.BuildingObjects.Add(range);
					}
					break;
				case StoryMapPrefabs.BonusBattleName:
					description.Description = "A bonus brawl by the swamp";
					Goal<CYETimeSurvivalGoal>(go, "survive", "Hold out", "Hold out for [InTime] seconds", 1).InTime = 30f;
					CYEProtectTheBuildingGoal protect = Goal<CYEProtectTheBuildingGoal>(go, "keep_hut", "Keep your hut", "Keep your hut from the enemy for [InTime] seconds", 2);
					protect.InTime = 60f;
					protect.BuildingObject = hut;
					break;
				case BattleScenes.DragonBattle:
					description.Description = "The dragon wakes at night";
					Goal<CYESquatterGoal>(go, "squat", "Squat", "Stand on every building while the enemy still stands", 1);
					Goal<CYELetTheEnemiesCrushYouGoal>(go, "crush_me", "Let them crush you", "Lose every squad of yours", 2);
					break;
				default:
					description.Description = crush;
					break;
			}
			return go;
		}

		static T Goal<T>(GameObject go, string nameID, string name, string description, int sortID) where T : CYEMissionGoal
		{
			T goal = go.AddComponent<T>();
			goal.NameID = nameID;
			goal.Name = name;
			goal.Description = description;
			goal.SortID = sortID;
			goal.Rewards.Add(new CYEGoalReward());
			return goal;
		}
	}
}
