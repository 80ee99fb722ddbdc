// The item prefabs of the battles (landmine, portal, smokescreen, tent, booze, dummy): CYEItem with its placement rules,
// the AI's helper, the item's controller and a placeholder sprite and text. The prefab's name is how CYEItemsController
// spawns it.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class BattleItems
	{
		public static GameObject Landmine;
		public static GameObject Portal;
		public static GameObject Smokescreen;
		public static GameObject Tent;
		public static GameObject Booze;
		public static GameObject Dummy;
		public static GameObject DummySquad;

		public static void Build(List<GameObject> items)
		{
			Landmine = BattlePrefabs.Prefab(() =>
			{
				GameObject go = Item("Landmine", "landmine", false);
				CYELandmineItemController mine = go.AddComponent<CYELandmineItemController>();
				mine.MySpriteRenderer = go.GetComponentInChildren<SpriteRenderer>();
				mine.ActiveSprite = BattleKit.Blank("LandmineActive");
				mine.InactiveSprite = BattleKit.Blank("LandmineInactive");
				mine.WaitingSprite = BattleKit.Blank("LandmineWaiting");
				CYEItem item = go.GetComponent<CYEItem>();
				item.CanBePlacedOnSquad = false;
				// the AI's squads keep off a mined tile
				go.GetComponent<CYEAIItemHelper>().CanEnter = false;
				return go;
			});
			Portal = BattlePrefabs.Prefab(() =>
			{
				GameObject go = Item("Portal", "portal", false);
				go.AddComponent<CYEPortalItemController>();
				go.GetComponent<CYEItem>().CanBePlacedOnSquad = false;
				return go;
			});
			Smokescreen = BattlePrefabs.Prefab(() =>
			{
				GameObject go = Item("Smokescreen", "smokescreen", false);
				go.AddComponent<CYESmokescreenItemController>();
				go.GetComponent<CYEItem>().CanBePlacedOnSquad = false;
				return go;
			});
			Tent = BattlePrefabs.Prefab(() =>
			{
				GameObject go = Item("Tent", "tent", false);
				go.AddComponent<CYETentItemController>();
				CYEItem item = go.GetComponent<CYEItem>();
				item.OnlyForBuildings = true;
				item.CanBePlacedOnBuilding = true;
				item.OnlyOnMyTiles = true;
				return go;
			});
			Booze = BattlePrefabs.Prefab(() =>
			{
				GameObject go = Item("Booze", "booze", true);
				go.AddComponent<CYEBoozeItemController>();
				CYEItem item = go.GetComponent<CYEItem>();
				item.CanBePlacedOnTile = false;
				item.OnlyOnMySquad = true;
				return go;
			});
			DummySquad = BattlePrefabs.Prefab(() =>
			{
				GameObject go = new GameObject("DummySquad");
				go.tag = "Squad"; // the dummy item keeps to its squad by this tag
				CYESquadController squad = go.AddComponent<CYESquadController>();
				squad.PersonPrefab = BattlePrefabs.Person;
				squad.InitialPersonCount = 0;
				squad.SquadType = "Dummy";
				squad.CanBeControlled = false;
				// a dummy stands among the tile's animals, not its squads (CYETileController.OnSquadEnter), so its own
				// squad is not "my squad on the tile" that ends it (CYEDummyItemController.Update)
				squad.CanMeleeWithHis = true;
				// not controlled, so the pool gives it no clickable mesh: the prefab holds its own (InitSquad moves it)
				GameObject clickable = BattleKit.Child(go, "SquadClickableObject");
				clickable.AddComponent<CYESimpleMover>();
				squad.ClickableMesh = clickable;
				squad.SquadSymbol = BattleKit.Blank("DummySymbol");
				go.AddComponent<CYEAISquadHelper>();
				GameObject spawner = new GameObject("DummySquadSpawner");
				spawner.AddComponent<CYESquadSpawner>().SquadPrefab = go;
				squad.SquadSpawnerPrefab = spawner;
				return go;
			});
			Dummy = BattlePrefabs.Prefab(() =>
			{
				GameObject go = Item("Dummy", "dummy", false);
				CYEDummyItemController dummy = go.AddComponent<CYEDummyItemController>();
				dummy.SquadPrefab = DummySquad;
				dummy.HPQunatity = 5f;
				go.GetComponent<CYEItem>().CanBePlacedOnSquad = false;
				return go;
			});
			items.Add(Landmine);
			items.Add(Portal);
			items.Add(Smokescreen);
			items.Add(Tent);
			items.Add(Booze);
			items.Add(Dummy);
		}

		// The common part: CYEItem, a sprite (on the root when the item's code looks there) and a count text.
		static GameObject Item(string name, string nameID, bool spriteOnRoot)
		{
			GameObject go = new GameObject(name);
			if (spriteOnRoot)
			{
				go.AddComponent<SpriteRenderer>().sprite = BattleKit.Blank(name);
			}
			else
			{
				BattleKit.SpriteChild(go, "Sprite");
			}
			CYEItem item = go.AddComponent<CYEItem>();
			// how the AI weighs the item on a tile and its paths through it (CYEAIInfluenceMaps, CYEAIPathCostEvaluator)
			go.AddComponent<CYEAIItemHelper>();
			item.NameID = nameID;
			item.ItemSprite = BattleKit.Blank(name + "Icon");
			item.MaxQuantityToUsePerBattle = 5;
			BattleKit.TextMeshChild(go, "Count", "");
			return go;
		}
	}
}
