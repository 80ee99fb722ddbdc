/*
 * Runs one computer-controlled side on a tile grid, sending its squads to buildings, resources,
 * enemies and allies. Start sets up influence maps and path buffers, registers the buildings and
 * resources already on operational tiles, subscribes to tile events, and builds the squad-type
 * table. After that, each throttled Update tick recomputes enemy strength, the squad-type balance
 * and the resource phase, picks incomplete buildings to fund with wood, and staffs empty spawn
 * buildings and needed resources. It then walks every own squad to keep, drop or replace its task.
 * Destinations come from GetBestDestinationForSquad, which scores every operational tile by
 * adjusted influence divided by path cost, lowest first. Every order goes through Move, which can
 * start a cooldown that blocks later orders unless they are forced.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Player is the side this controller commands and HisPlayer is the opposing side. Tiles, squads
/// and resources are sorted into mine or his by comparing against these two values, and anything
/// owned by neither counts with the enemy lists.
/// </summary>
public class CYEAIArmyController : CYEArmyController 
{
	/// <summary>
	/// Pairs an owned building with whether the building itself carried a CYESpawnBuilding
	/// component when it was registered. The enter and player-change handlers keep at most one
	/// descriptor per building; exit or loss of ownership removes it.
	/// </summary>
	private class BuildingDescriptor
	{
		public CYEBuildingController Building;
		public bool SpawningBuilding;
	}

	/// <summary>
	/// Balance record for one squad type. Count is the summed people HP of own squads of that type,
	/// and NeededCount is how far that total sits below the average over all types (negative when
	/// above). MorphingPlaces lists tiles whose building turns squads into this type.
	/// </summary>
	private class SquadTypeEntry
	{
		public string Type;
		public float Count;
		public float NeededCount;
		public List<CYETileController> MorphingPlaces = new List<CYETileController>();
		public CYESquadController SquadPrefabController;
		public CYEAISquadHelper SquadPrefabAIHelper;
		public CYESquadBooster SquadBoosterHelper;
	}

  private class ResourceDescriptor
  {
    public CYEResourceController Resource;
  }

  /// <summary>
  /// Set by UpdateResourcePhase: FIRSTCOTTAGEBUILD while the resource system is on and no spawn
  /// building is owned, FOODGATHER once one exists, and FINAL when the resource system is absent.
  /// </summary>
  private enum ResourcePhase
  {
    FIRSTCOTTAGEBUILD,
    FOODGATHER,
    FINAL
  }

  /// <summary>
  /// Added as a component in Start. Entries is indexed [x, y] like tile indices, and its
  /// Operational flag decides which tiles this controller registers, scores and orders squads on.
  /// </summary>
  private CYEAIInfluenceMaps InfluenceMaps;
  private bool _HaveAnySpawnBuilding;
  /// <summary>
  /// Per-vertex buffers sized to the walking graph and filled by FindPathInternal2 in
  /// GetBestDestinationForSquad. _Min_distance holds accumulated cost from the squad's vertex, and
  /// _Previous holds a predecessor index, where a negative value is read as no predecessor.
  /// </summary>
  private float[] _Min_distance;
  private int[] _Previous;
  private int _FoodCompleteBuildings;
  private int _FoodIncompleteBuildings;
  /// <summary>
  /// _Timer throttles Update against _TimeThreshold. No code in this class assigns the threshold,
  /// so at its default of 0 the throttle lets every frame through. _InitialTimer counts toward
  /// InitialDelay.
  /// </summary>
  private float _Timer;
  private float _TimeThreshold;
  private float _InitialTimer;

  public BoxCollider[] OperationalColliders;
  public bool AlwaysRebuildBuildings;

  private List<CYEAITactic> Tactics = new List<CYEAITactic>();
  private List<BuildingDescriptor> MyBuildings = new List<BuildingDescriptor>();
  private CYEAIPathCostEvaluator PathEvaluator = new CYEAIPathCostEvaluator();
  private List<CYEBuildingController> MyIncompleteBuildings = new List<CYEBuildingController>();
  private List<CYEBuildingController> MyIncompleteSpawnBuildings = new List<CYEBuildingController>();
  /// <summary>
  /// Incomplete own buildings picked to receive wood this tick. The pruning loop in Update keeps
  /// their combined remaining wood cost within the current stock, and tiles holding them get a
  /// strong pull in destination scoring.
  /// </summary>
  private List<CYEBuildingController> BuildingsToBuild = new List<CYEBuildingController>();
  private List<SquadTypeEntry> SquadTypes = new List<SquadTypeEntry>();

  private List<ResourceDescriptor> MyResources = new List<ResourceDescriptor>();
  private List<ResourceDescriptor> EnemyResources = new List<ResourceDescriptor>();

  /// <summary>
  /// Passed to every walking-graph search as the enemy-tile factor, and also multiplied into the
  /// edge costs that GetBestDestinationForSquad recomputes for edges entering tiles not owned by
  /// Player.
  /// </summary>
  public float PathCostMultForEnemyTiles = 5.0f;
	public float PathCostMultForEnemySquad = 20.0f;
	public float PathCostMultForEnemySquadDistanceAttack = 20.0f;
	public float PathCostMultForMySquad = 10.0f;
	public float PathCostMultForMyMorphTile = 10.0f;

	public CYE_PLAYER HisPlayer;
	/// <summary>
	/// Rest is the HP a spawning squad leaves behind when it departs. Threshold is the ActiveCount
	/// at which it departs. Initial is the amount ordered onto an empty spawn building.
	/// </summary>
	public float BaseRestSpawningSquadCount = 10.0f;
	public float BaseThresholdForSpawningSquad = 25.0f;
	public float BaseInitialSpawningSquadCount = 15.0f;
	/// <summary>
	/// Divides a morph type's NeededCount before it is subtracted from a tile's influence; for
	/// example, NeededCount 20 with divisor 5 lowers the influence by 4.
	/// </summary>
	public float InfluenceSquadCountDiv = 5.0f;
	public float BaseInfluenceMultiplierForNones = 1.5f;

	public bool AvoidNonBlockingDistantAttacks = true;
	public bool AvoidToStrongSquads = true;
	public float AdditionalInfluenceMultForEnemiesSquad = 1.5f;
	public float AdditionalInfluenceMultForMySquad = 1.0f;
	public float AdditionalInfluenceMultForEnemiesBuilding = 1.0f;
	public float AdditionalInfluenceMultForMyBuilding = 1.0f;
	public float InitialDelay = 1.0f;
  public float TacticCheckInterval = 0.5f;

  /// <summary>
  /// Compared against Random.Range(0, 1), whose float result never exceeds 1, so at 1.0 a matching
  /// tactic is never skipped by the roll.
  /// </summary>
  public float PropabiblityOfTactics = 1.0f;

	public bool MoreMergingOfSquads = true;

	public bool AvoidTargetsGuardedByDistantAttack = true;


  /// <summary>
  /// Chance that a spawning squad under enemy distant attack steps off its building. When the value
  /// is 0, that check is skipped entirely.
  /// </summary>
  public float BreakSpawningUnderDistantAttackProbability = 1.0f;
	public float AdditionalInfluenceForIncompleteBuilding = 0.2f;

	public float BaseResourceSquadCount = 5.0f;
	public float AdditionalInfluenceForResources = 0.4f;
	/// <summary>
	/// Below this much food, spawn buildings are only counted by Update and receive no new squads;
	/// it applies only when the resource system is present.
	/// </summary>
	public float MinFoodCountToSpawn = 5;

	public float MinDragonTamerEnergyFracToMove = 0.5f;

  /// <summary>
  /// An enemy squad stronger than ours is avoided only when its power divided by WholeEnemyPower is
  /// at most this fraction; at 1.0 every stronger squad qualifies.
  /// </summary>
  public float MaxFractureOfWholeArmyToAvoidSquad = 1.0f;

  public float WatchtowerInfluence = 20.0f;

  /// <summary>
  /// Returns false for booster squads themselves and for spawn-tasked squads that are not fighting.
  /// It also returns false when some other booster on the tile is stationary, alive and already set
  /// to BOOST. The candidate booster is excluded from that scan so that it does not block itself.
  /// </summary>
  private bool ShouldBeBoostedBySquad(CYESquadController boostedSquad, CYESquadController boosterSquad)
  {
    if(boostedSquad.HelperBooster)
      return false;

    if(boostedSquad.AIHelper.CurrentTask == CYEAISquadHelper.TASK.SPAWN && !boostedSquad.IsDuringCombat)
      return false;

    // The loop has no break, so it visits every booster on the tile; the result is the same
    // because it only ever sets the flag to true.
    bool anyBoosters = false;
    List<CYESquadController> boostersInTile = boostedSquad.SquadTile.SquadsBoostersList;
    foreach(var boosterSquadInTile in boostersInTile)
    {
      if(boosterSquadInTile.MovementPath.Count == 0 && boosterSquadInTile.PeopleHPSumValue > 0 && boosterSquadInTile != boosterSquad && boosterSquadInTile.AIHelper.CurrentTask == CYEAISquadHelper.TASK.BOOST)
      {
        anyBoosters = true;
      }
    }

    if(anyBoosters)
      return false;

    return true;
  }

  /// <summary>
  /// A watchtower needs a guard only when no other own squad stands on it or is heading to it, and
  /// enemy presence shows up around it.
  /// </summary>
  private bool ShouldWatchtowerBeGuarded(CYESquadController guard, CYEBuildingController building)
  {
    bool anyFriend = false;
    List<CYESquadController> squads = building.Tile.SquadsList;
    foreach(CYESquadController squad in squads)
    {
      if(squad.Player == Player && squad != guard)
      {
        anyFriend = true;
        break;
      }
    }

    if(anyFriend)
      return false;

    // Approaching squads count too, so two squads are not sent to the same tower in the same tick.
    foreach(CYESquadController squad in building.Tile.ApproachingSquadsList)
    {
      if(squad.Player == Player && squad != guard)
      {
        anyFriend = true;
        break;
      }
    }

    if(anyFriend)
      return false;

    // Scans world positions offset by -1..1 whole units in x and y, tower tile included. It
    // returns true on the first existing tile owned by HisPlayer, or when the tower tile itself
    // holds or expects an enemy squad.
    for(int i = -1; i <= 1; ++i)
    {
      for(int k = -1; k <= 1; ++k)
      {
        CYETileController tileController = CYEWorldController.Get().GetTileControllerAt(building.Tile.transform.position + new Vector3(i, k, 0));
        if(tileController)
        {
          if(tileController.Player == HisPlayer)
            return true;

          foreach(CYESquadController squad in building.Tile.ApproachingSquadsList)
          {
            if(squad.Player == HisPlayer)
              return true;
          }

          foreach(CYESquadController squad in building.Tile.SquadsList)
          {
            if(squad.Player == HisPlayer)
              return true;
          }
        }
      }
    }

    return false;
  }

	private bool _ResourcesPresent;
	private bool _DragonTamerPresent;

  /// <summary>
  /// Counts down every frame in Update. While it is positive, Move ignores orders that are not
  /// forced. Move resets it to MoveOrderTimeout, so with the default of 0 no cooldown ever builds
  /// up.
  /// </summary>
  private float TimeSinceLastMoveOrder = 0.0f;
  public float MoveOrderTimeout = 0.0f;

  /// <summary>
  /// Summed strength of all enemy squads, rebuilt on each throttled tick and used as the
  /// denominator in the avoid-stronger-squad test.
  /// </summary>
  private float WholeEnemyPower = 0.0f;

	/// <summary>
	/// The order matters here. InfluenceMaps must be initialised before its Entries are read, the
	/// path buffers need the graph size, and IdentifySquadTypes runs last because it also reads
	/// Entries.
	/// </summary>
	void Start()
	{
    Tactics.Add(new CYEAIVSArcherDivideTactic(this));
    Tactics.Add(new CYEAIArcherDivideTactic(this));

    PathEvaluator.Init(this);

    InfluenceMaps = gameObject.AddComponent<CYEAIInfluenceMaps>();
    InfluenceMaps.Init(Player, HisPlayer, OperationalColliders, this);


    // With resources present, the first tick starts with one build request, which makes Update
    // pick a building to fund straight away.
    _ResourcesPresent = CYEMainResourcesController.Get() && CYEMainResourcesController.Get().isActiveAndEnabled;

    if(_ResourcesPresent)
    {
      _DesireBuildsCount = 1;
    }

    _Min_distance = new float[CYEWorldController.Get().WalkingGraph.GetVertsCount()];
    _Previous = new int[CYEWorldController.Get().WalkingGraph.GetVertsCount()];

    for(int i = 0; i < CYEWorldController.Get().SizeX; ++i)
    {
      for(int k = 0; k < CYEWorldController.Get().SizeY; ++k)
      {
        if(!InfluenceMaps.Entries[i, k].Operational)
          continue;

        var tileController = CYEWorldController.Get().GetTileAtIndex(i, k);

        // Buildings already on the map go through the same HandleBuildingEnter path as live
        // events, with a null sender. Own squads standing on them are marked SPAWN so they stay
        // put. The dragon-tamer flag is set from squads of either side on building tiles.
        if(tileController.BuildingOnTile != null)
        {
          var event2 = new CYETileController.BuildingEvent(tileController.BuildingOnTile);

          HandleBuildingEnter(null, event2);

          foreach(var squad in tileController.SquadsList)
          {
            if(squad.Player == Player)
            {
              squad.AIHelper.CurrentTask = CYEAISquadHelper.TASK.SPAWN;
            }

            if(squad.AIHelper.IsDragonTamer)
            {
              _DragonTamerPresent = true;
            }
          }
        }

        // Event handlers are attached only for operational tiles, so ownership and building
        // changes elsewhere never reach the tracking lists.
        tileController.BuildingEnterEvent += HandleBuildingEnter;
        tileController.BuildingExitEvent += HandleBuildingExit;
        tileController.PlayerChangeEvent += HandleTilePlayerChange;

        // A resource whose Type is not "Food" is counted as wood. Tiles owned by anyone other than
        // Player, including neutral ones, go to the enemy list and counters.
        if(tileController.ResourceOnTile)
        {
          var res = new ResourceDescriptor();
          res.Resource = tileController.ResourceOnTile;

          if(tileController.Player == Player)
          {
            MyResources.Add(res);

            if(res.Resource.Type == "Food")
            {
              _MyFoodResCount++;
            }
            else
            {
              _MyWoodResCount++;
            }
          }
          else
          {
            EnemyResources.Add(res);

            if(res.Resource.Type == "Food")
            {
              _EnemyFoodResCount++;
            }
            else
            {
              _EnemyWoodResCount++;
            }
          }
        }
      }
    }

    IdentifySquadTypes();
    
  }

  private int _MyFoodResCount;
  private int _EnemyFoodResCount;
  private int _MyWoodResCount;
  private int _EnemyWoodResCount;

	public void Update()
	{
    // Decremented on every frame, before the throttle check, so the move cooldown runs in real
    // time.
    TimeSinceLastMoveOrder -= Time.deltaTime;

    _InitialTimer += Time.deltaTime;

    _Timer += Time.deltaTime;

		if(_Timer < _TimeThreshold)
			return;

		// Subtracting instead of zeroing carries any excess time into the next tick.
		_Timer -= _TimeThreshold;

    // The delay is checked only after the throttle has been consumed, and the time counts from the
    // first Update rather than from Start.
    if(_InitialTimer < InitialDelay)
      return;


    // Power per enemy squad is (active + inactive HP) × DefaultAttackMult, plus 30 × energy for a
    // dragon tamer that is not exhausted; for example, 40 + 10 HP at multiplier 1.2 gives 60. The
    // node is advanced before the null check, so null entries are skipped safely.
    WholeEnemyPower = 0.0f;
    LinkedListNode<CYESquadController> node = CYEWorldController.Get().AllSquads.First;
    while(node != null)
    {
      var squadController = node.Value;
      node = node.Next;

      if(squadController == null || squadController.Player != HisPlayer)
        continue;

      WholeEnemyPower += (squadController.PeopleHPSumValue + squadController.InactivePeopleHPSumValue) * squadController.DefaultAttackMult; 
      if(squadController.AIHelper.IsDragonTamer)
      {
        if(!squadController.ThisDragon.IsExhausted)
        {
          WholeEnemyPower += 30 * squadController.ThisDragon.GetEnergy();
        }
      }
    }


    UpdateSquadTypes();

    UpdateResourcePhase();

    _HaveAnySpawnBuilding = false;

    // These counts cover every own resource tile that holds a building, whatever the resource
    // type. Tiles whose building still has HelperBuildingMorph count as incomplete, and the rest
    // count as complete.
    _FoodCompleteBuildings = _FoodIncompleteBuildings = 0;

    if(_ResourcesPresent)
    {
      foreach(var resEntry in MyResources)
      {
        if(resEntry.Resource.Tile.BuildingOnTile)
        {
          if(resEntry.Resource.Tile.BuildingOnTile.HelperBuildingMorph)
          {
            _FoodIncompleteBuildings++;
          }
          else
          {
            _FoodCompleteBuildings++;
          }
        }
      }

      // A local wood budget that the selection loop below spends as it queues buildings.
      float wood = CYEMainResourcesController.Get().GetResourceQuantity(Player, "Wood");

      // Buildings to build

      if(_DesireBuildsCount == 0 && BuildingsToBuild.Count == 0)
      {
        // When nothing is requested or queued, at most one new build is requested, thanks to the
        // break. The first unqueued, non-spawn incomplete building qualifies if it has no resource
        // on its tile, or if fewer than two resource-tile buildings are complete.
        foreach(var building in MyIncompleteBuildings)
        {
          if(!BuildingsToBuild.Contains(building) && !MyIncompleteSpawnBuildings.Contains(building))
          {
            if(building.Tile.ResourceOnTile)
            {
              if(_FoodCompleteBuildings < 2)
              {
                _DesireBuildsCount++;
                break;
              }
            }
            else
            {
              _DesireBuildsCount++;
              break;
            }
          }
        }
      }

      // Each pass queues one affordable building chosen at random, subtracts its remaining wood
      // cost and uses up one request. The loop stops when no candidate is found, leaving the
      // unused requests for later ticks.
      while(_DesireBuildsCount > 0)
      {
        bool anySpawnBuildingMeadow = false;
        List<CYEBuildingController> found = new List<CYEBuildingController>();

        // While the first cottage is pending, any incomplete spawn-type building, affordable or
        // not, sets anySpawnBuildingMeadow. That keeps ordinary buildings out of the pass below,
        // so wood is saved for the spawn building.
        if(_CurrentResourcePhase == ResourcePhase.FIRSTCOTTAGEBUILD)
        {
          foreach(var building in MyIncompleteSpawnBuildings)
          {
            if(!found.Contains(building))
            {
              anySpawnBuildingMeadow = true;

              if(building.HelperBuildingMorph.GetRemainingResourceCost("Wood") <= wood)
              {
                bool isOccupied = false;

                foreach(var squad in building.Tile.SquadsWithDistantAttackList)
                {
                  if(squad.Player == HisPlayer)
                  {
                    isOccupied = true;
                    break;
                  }
                }
                if(!isOccupied)
                {
                  found.Add(building);
                }
              }
            }
          }
        }
        // Buildings on resource tiles take precedence. The first one found clears the earlier
        // non-resource picks, and after that only resource-tile buildings are added. Resource-tile
        // buildings are considered only while fewer than two are complete.
        bool anyMeadow = false;
        if(!anySpawnBuildingMeadow && found.Count == 0)
        {
          foreach(var building in MyIncompleteBuildings)
          {
            if(!found.Contains(building) && !MyIncompleteSpawnBuildings.Contains(building))
            {
              if(!building.Tile.ResourceOnTile || _FoodCompleteBuildings < 2)
              {
                if(building.HelperBuildingMorph.GetRemainingResourceCost("Wood") <= wood)
                {
                  bool isOccupied = false;

                  foreach(var squad in building.Tile.SquadsWithDistantAttackList)
                  {
                    if(squad.Player == HisPlayer)
                    {
                      isOccupied = true;
                      break;
                    }
                  }

                  if(!isOccupied)
                  {
                    if(building.Tile.ResourceOnTile)
                    {
                      if(!anyMeadow)
                      {
                        anyMeadow = true;
                        found.Clear();
                      }
                      found.Add(building);
                    }
                    else if(!anyMeadow)
                    {
                      found.Add(building);
                    }
                  }
                }
              }
            }
          }
        }

        // Random.Range with int arguments excludes the upper bound, so any index from 0 to Count -
        // 1 can be chosen.
        if(found.Count > 0)
        {
          BuildingsToBuild.Add(found[Random.Range(0, found.Count)]);
          wood -= BuildingsToBuild[BuildingsToBuild.Count - 1].HelperBuildingMorph.GetRemainingResourceCost("Wood");
          _DesireBuildsCount--;
        }
        else
        {
          break;
        }
      }

      // Walks the queue from the end while keeping a running total of cost. An entry is dropped,
      // and its request returned, if adding it would exceed the real wood stock or if an enemy
      // ranged squad covers it. For example, with 10 wood and costs 6 then 5, the 6 is kept and
      // the 5 is removed.
      float used = 0;
      for(int i = BuildingsToBuild.Count - 1; i >= 0; --i)
      {
        var building = BuildingsToBuild[i];

        // Check if someone hasn't take it
        bool isOccupied = false;
				foreach(var squad in building.Tile.SquadsWithDistantAttackList)
				{
					if(squad.Player == HisPlayer)
					{
						isOccupied = true;
						break;
					}
				}


        float cost = building.HelperBuildingMorph.GetRemainingResourceCost("Wood");
        if(cost + used > CYEMainResourcesController.Get().GetResourceQuantity(Player, "Wood") || isOccupied)
        {
          _DesireBuildsCount++;
          BuildingsToBuild.RemoveAt(i);
        }
        else
        {
          used += cost;
        }
      }
    }



		// Spawning new buildings
		if(!_ResourcesPresent || CYEMainResourcesController.Get().GetResourceQuantity(Player, "Food") >= MinFoodCountToSpawn)
		{
			// A spawn building counts as staffed when an own squad stands on it or an own SPAWN
			// squad is approaching. It counts as contested when an enemy squad is present,
			// approaching or covering it with distant attack. Only buildings that are neither get
			// a squad sent to them.
			foreach(var buildingDescriptor in MyBuildings)
			{
				if(buildingDescriptor.SpawningBuilding)
				{
					_HaveAnySpawnBuilding = true;

					bool someFriend = false;
					bool occupied = false;
					foreach(var squad in buildingDescriptor.Building.Tile.SquadsList)
					{
						if(squad.Player == Player)
						{
							someFriend = true;
						}
						else if(squad.Player == HisPlayer)
						{
							occupied = true;
						}
					}

					// The approaching list is checked only when the tile itself gave no answer;
					// the distant-attack list below is checked only when neither earlier check
					// did.
					if(!someFriend && !occupied)
					{
						foreach(var squad in buildingDescriptor.Building.Tile.ApproachingSquadsList)
						{
							if(squad.Player == Player && squad.AIHelper.CurrentTask == CYEAISquadHelper.TASK.SPAWN)
							{
								someFriend = true;
							}
							else if(squad.Player == HisPlayer)
							{
								occupied = true;
							}
						}
					}

          if(!someFriend && !occupied)
          {
            foreach(var squad in buildingDescriptor.Building.Tile.SquadsWithDistantAttackList)
            {
              if(squad.Player == HisPlayer)
              {
                occupied = true;
              }
            }
          }
          
          if(!someFriend && !occupied)
					{
						OnEmptySpawningBuilding(buildingDescriptor.Building);
					}
				}
			}
		}
		else
		{
			// Without enough food, spawn buildings are only recorded, so later checks still know
			// one exists.
			foreach(var buildingDescriptor in MyBuildings)
			{
				if(buildingDescriptor.SpawningBuilding)
				{
					_HaveAnySpawnBuilding = true;
				}
			}
		}

    // Refreshed here because IsResourceNeeded and the destination scoring below depend on spawn
    // orders just issued.
    UpdateBuildsUnderConstructionCount();

    // Without the resource system, empty incomplete buildings that will become spawn buildings get
    // a squad unless an own SPAWN squad is already on its way.
    if(!_ResourcesPresent)
    {
      foreach(var buildingDescriptor in MyBuildings)
      {
        CYEBuildingMorphBuilding morph = buildingDescriptor.Building.HelperBuildingMorph;
        if(morph && morph.DestBuildingPrefab)
        {
          if(buildingDescriptor.Building.Tile.SquadsList.Count > 0)
            continue;

          CYESpawnBuilding spawnBuilding = morph.DestBuildingPrefab.GetComponent<CYESpawnBuilding>();
          if(spawnBuilding)
          {
            bool alreadyThere = false;
            foreach(var squad in buildingDescriptor.Building.Tile.ApproachingSquadsList)
            {
              if(squad.Player == Player && squad.AIHelper.CurrentTask == CYEAISquadHelper.TASK.SPAWN)
              {
                alreadyThere = true;
              }
            }

            if(!alreadyThere)
            {
              // Once a spawn building exists, only Peasant squads are sent; an empty type string
              // means any squad type may go. A successful order bumps the count at once, so later
              // buildings in this loop see it.
              if(OnEmptySpawningBuilding(buildingDescriptor.Building, _HaveAnySpawnBuilding ? "Peasant" : ""))
              {
                ++_BuildsUnderConstructionCount;
              }
            }
          }
        }
      }
    }


    // Reassigning resources
    UpdateBuildsUnderConstructionCount();
    // A needed resource gets a gatherer only when no own squad is on it, no own gatherer is
    // approaching, and no enemy squad is present, approaching or covering it from range.
    foreach(var resDesc in MyResources)
    {
      if(!IsResourceNeeded(resDesc.Resource))
        continue;

      // Check if someone hasn't take it
      bool occupied = false;
      // The squad lists are scanned in the same stages as for spawn buildings, and each later
      // stage runs only while the tile is still free.
      bool isHostile = false;
      foreach(var squad in resDesc.Resource.Tile.SquadsList)
      {
        if(squad.Player == Player)
        {
          occupied = true;
        }
        else if(squad.Player == HisPlayer)
        {
          isHostile = true;
        }
      }
      if(!occupied && !isHostile)
      {
        foreach(var squad in resDesc.Resource.Tile.ApproachingSquadsList)
        {
          if(squad.Player == Player && squad.AIHelper.CurrentTask == CYEAISquadHelper.TASK.GATHERRES)
          {
            occupied = true;
          }
          else if(squad.Player == HisPlayer)
          {
            isHostile = true;
          }
        }
      }
      if(!occupied && !isHostile)
      {
        foreach(var squad in resDesc.Resource.Tile.SquadsWithDistantAttackList)
        {
          if(squad.Player == HisPlayer)
          {
            isHostile = true;
          }
        }
      }

      if(!occupied && !isHostile)
      {
        OnEmptyResource(resDesc.Resource);
      }
    }

    // Only own squads are handled here; every other branch below either adjusts the task or issues
    // at most one order per squad.
    LinkedListNode<CYESquadController> node2 = CYEWorldController.Get().AllSquads.First;
		while(node2 != null)
		{
			var squadController = node2.Value;
      node2 = node2.Next;

			if(squadController.Player != Player)
				continue;

      // Recounted for each squad so that spawn orders issued earlier in this loop are reflected in
      // the scoring.
      UpdateBuildsUnderConstructionCount();

      if(!InfluenceMaps.Entries[(int)squadController.SquadTile.TileIndex.x, (int)squadController.SquadTile.TileIndex.y].Operational)
        continue;

      // Shouldn't stay if enemy is here
      if(squadController.SquadTile.SquadsList.Count > 1)
      {
        // A squad that shares its tile with another player's squad is stopped and gets no new
        // order this tick.
        bool isEnemyHere = false;
        foreach(var squad in squadController.SquadTile.SquadsList)
        {
          if(squad.Player != Player)
          {
            isEnemyHere = true;
            break;
          }
        }

        if(isEnemyHere)
        {
          if(squadController.IsDuringMovement)
          {
            squadController.StopMovement();
          }

          continue;
        }
      }

      // A guard that has arrived drops back to NONE when its tile has no watchtower or the tower
      // no longer needs guarding.
      if(squadController.AIHelper.CurrentTask == CYEAISquadHelper.TASK.WATCHTOWER)
      {
        if(squadController.MovementPath.Count == 0)
        {
          if(!squadController.SquadTile.BuildingOnTile || !squadController.SquadTile.BuildingOnTile.HelperWatchtowerBuilding || !ShouldWatchtowerBeGuarded(squadController, squadController.SquadTile.BuildingOnTile))
          {
            squadController.AIHelper.CurrentTask = CYEAISquadHelper.TASK.NONE;
          }
        }
      }
      else if(squadController.AIHelper.CurrentTask == CYEAISquadHelper.TASK.GATHERRES)
			{
        // A gatherer is released when enemy distant attack covers its tile, or when it is standing
        // still on a tile without a resource that is still needed.
        bool isHostile = false;
        foreach(var squad in squadController.SquadTile.SquadsWithDistantAttackList)
        {
          if(squad.Player == HisPlayer)
          {
            isHostile = true;
          }
        }

        if(isHostile || (squadController.MovementPath.Count == 0 && (!squadController.SquadTile.ResourceOnTile || !IsResourceNeeded(squadController.SquadTile.ResourceOnTile))))
        {
          squadController.AIHelper.CurrentTask = CYEAISquadHelper.TASK.NONE;
        }
			}
      else if(squadController.AIHelper.CurrentTask == CYEAISquadHelper.TASK.BOOST)
      {
        // A booster that has arrived keeps its task only while one of the eight neighbouring tiles
        // holds an own squad that ShouldBeBoostedBySquad accepts; the nested breaks stop at the
        // first match.
        if(squadController.MovementPath.Count == 0)
        {
          bool found = false;
          for(int i = -1; i <= 1; ++i)
          {
            for(int k = -1; k <= 1; ++k)
            {
              if(i == 0 && k == 0)
                continue;

              CYETileController tileController = CYEWorldController.Get().GetTileControllerAt(squadController.transform.position + new Vector3(i, k));
              if(tileController)
              {
                foreach(var squadCand in tileController.SquadsList)
                {
                  if(squadCand.Player == squadController.Player && ShouldBeBoostedBySquad(squadCand, squadController))
                  {
                    found = true;
                    break;
                  }
                }
              }

              if(found)
              {
                break;
              }
            }
            if(found)
            {
              break;
            }
          }

          if(!found)
          {
            squadController.AIHelper.CurrentTask = CYEAISquadHelper.TASK.NONE;
          }
        }
      }
			else if(squadController.AIHelper.CurrentTask != CYEAISquadHelper.TASK.SPAWN)
			{
        // Chasing archers
        if(squadController.AIHelper.ChaseArchers)
        {
          // Only an enemy ranged squad that is alone on its tile is chased. For squads with
          // distant attacks, 0.99 becomes the stop distance for Move unless the target is an
          // exhausted dragon tamer. The squad skips normal decisions this tick even when a
          // low-energy tamer is held back.
          bool anyDistantAttack = false;
          foreach(var attackSquad in squadController.SquadTile.SquadsWithDistantAttackList)
          {
            if(attackSquad.Player == HisPlayer && attackSquad.SquadTile.SquadsList.Count <= 1)
            {
              float priority = 0;
              if(squadController.HelperDistantAttacks != null)
              {
                if(!attackSquad.AIHelper.IsDragonTamer || !attackSquad.ThisDragon.IsExhausted)
                {
                  priority = 0.99f;
                }
              }

              // A tamer below the energy fraction is flagged as regenerating, and the flag keeps
              // it from moving in this branch.
              bool move = true;
              if(squadController.AIHelper.IsDragonTamer)
              {
                if(squadController.AIHelper.IsDragonTamerRegenerating || squadController.ThisDragon.GetEnergy() < MinDragonTamerEnergyFracToMove)
                {
                  squadController.AIHelper.IsDragonTamerRegenerating = true;
                  move = false;
                }
              }
              if(move)
              {
                Move(squadController, attackSquad.SquadTile, squadController.InactivePeopleHPSumValue + squadController.PeopleHPSumValue, CYEAISquadHelper.TASK.FIGHT, priority);
              }
              anyDistantAttack = true;
              break;
            }
          }

          if(anyDistantAttack)
            continue;
        }


				// A squad re-decides when its timer runs out or once it has no inactive people
				// left; in both cases the timer is reset to 0.25 seconds.
				squadController.AIHelper.DecisionTimer -= Time.deltaTime;
				if(squadController.AIHelper.DecisionTimer > 0 && squadController.InactivePeopleHPSumValue > 0)
					continue;

				squadController.AIHelper.DecisionTimer = 0.25f;

				CYEAISquadHelper.TASK task;
				CYETileController destination = GetBestDestinationForSquad(squadController, out task);


        bool applied = false;
				// Tactics are tried only after TimeSinceTacticFail reaches the interval. The first
				// tactic that can be applied is either applied, which ends this squad's turn, or
				// loses the roll, which resets the fail timer and falls through to a plain move.
				if(squadController.AIHelper.TimeSinceTacticFail >= TacticCheckInterval)
				{
				foreach(var tactic in Tactics)
				{
					if(tactic.CanBeApplied(squadController, destination))
					{
            if(Random.Range(0.0f, 1.0f) > PropabiblityOfTactics)
            {
              squadController.AIHelper.TimeSinceTacticFail = 0;
              break;
            }

						applied = true;
						tactic.Apply(squadController, destination);
						break;
					}
				}
				}

        if(applied)
        {
          continue;
        }

				List<CYESquadController> squadsInDestination = destination.SquadsList;
				// Passed to Move as the stop distance. It is set to 0.99 for a ranged squad whose
				// destination holds a usable enemy, or for a booster heading to a tile with an own
				// squad for BOOST.
				float priorityMult = 0;
				if(squadController.HelperDistantAttacks != null)
				{
					foreach(var squad in squadsInDestination)
					{
						if(squad && squad.Player != Player)
						{
							if(!squad.AIHelper.IsDragonTamer || (squad.ThisDragon && !squad.ThisDragon.IsExhausted))
							{
								priorityMult = 0.99F;
								break;
							}
						}
					}
				}
				if(squadController.HelperBooster != null && task == CYEAISquadHelper.TASK.BOOST)
				{
					foreach(var squad in squadsInDestination)
					{
						if(squad && squad.Player == Player)
						{
							priorityMult = 0.99F;
							break;
						}
					}
				}

				// Stop and wait for spawning people to complete something
				bool requiredWait = false;
				// Without the resource system, a squad stays put while its building turns squads
				// into a different type whose prefab BasicInfluence is above 1; the type is
				// compared with the prefab made by this squad's spawner.
				if(squadController.SquadTile.BuildingOnTile && squadController.SquadTile.BuildingOnTile.HelperSquadMorph && !_ResourcesPresent)
				{
					CYEAISquadHelper helper = squadController.SquadTile.BuildingOnTile.HelperSquadMorph.DestSquadPrefab.GetComponent<CYEAISquadHelper>();
					if(helper && helper.BasicInfluence > 1.0f && squadController.SquadTile.BuildingOnTile.HelperSquadMorph.DestSquadPrefab.GetComponent<CYESquadController>().SquadType != squadController.SquadSpawnerPrefab.GetComponent<CYESquadSpawner>().SquadPrefab.GetComponent<CYESquadController>().SquadType)
					{
						requiredWait = true;
					}
				}

				if(!requiredWait)
				{
					// The first own squad at the merge target is told to wait, so the pair does
					// not both move.
					if(task == CYEAISquadHelper.TASK.MERGING)
					{
						foreach(var squad in squadsInDestination)
						{
							if(squad && squad.Player == Player)
							{
								squad.AIHelper.CurrentTask = CYEAISquadHelper.TASK.WAITFORMERGE;
								break;
							}
						}
					}

          bool move = true;
          if(squadController.AIHelper.IsDragonTamer)
          {
            if(squadController.AIHelper.IsDragonTamerRegenerating || squadController.ThisDragon.GetEnergy() < MinDragonTamerEnergyFracToMove)
            {
              squadController.AIHelper.IsDragonTamerRegenerating = true;
              move = false;
            }
          }
          if(move)
          {
            Move(squadController, destination, squadController.PeopleHPSumValue + squadController.InactivePeopleHPSumValue, task, priorityMult);
          }
				}
			}
			else
			{
        if(BreakSpawningUnderDistantAttackProbability > 0 && squadController.AIHelper.TimeSinceTacticFail >= TacticCheckInterval)
        {
          foreach(var squad in squadController.SquadTile.SquadsWithDistantAttackList)
          {
            if(squad.Player == HisPlayer)
            {
              if(Random.Range(0.0f, 1.0f) <= BreakSpawningUnderDistantAttackProbability)
              {
                bool movementFound = false;
                for(int i = -1; i <= 1; ++i)
                {
                  for(int k = -1; k <= 1; ++k)
                  {
                    if(i == 0 && k == 0)
                      continue;

                    int x = (int)squadController.SquadTile.TileIndex.x + i;
                    int y = (int)squadController.SquadTile.TileIndex.y + k;

                    var tileController = CYEWorldController.Get().GetTileAtIndex(x, y);
                    if(!tileController)
                      continue;

                    if(tileController.SquadsList.Count > 0)
                      continue;

                    bool allFriendly = true;
                    foreach(var squad1 in tileController.SquadsWithDistantAttackList)
                    {
                      if(squad1.Player != Player)
                      {
                        allFriendly = false;
                        break;
                      }
                    }

                    if(!allFriendly)
                      continue;


                    if(squadController.CanEnterTile(squadController.SquadTile, tileController))
                    {
                      Move(squadController, tileController, squadController.PeopleHPSumValue + squadController.InactivePeopleHPSumValue, CYEAISquadHelper.TASK.NONE, 0, true);
                      movementFound = true;
                      break;
                    }
                  }

                  if(movementFound)
                  {
                    break;
                  }
                }

                if(movementFound)
                {
                  continue;
                }
              }
              else
              {
                squadController.AIHelper.TimeSinceTacticFail = 0;
              }

              break;
            }
          }
        }
        // A stationary spawning squad is released in three cases. The first is an empty tile. The
        // second is a building that is not a spawn building and is not an incomplete building
        // turning into one. The third is running out of food while the resource system is on.
        if(squadController.MovementPath.Count == 0 && (!squadController.SquadTile.BuildingOnTile || ((!squadController.SquadTile.BuildingOnTile.HelperSquadSpawn && (!squadController.SquadTile.BuildingOnTile.Incomplete || !squadController.SquadTile.BuildingOnTile.HelperBuildingMorph.DestBuildingPrefab.GetComponent<CYESpawnBuilding>()))) || (_ResourcesPresent && CYEMainResourcesController.Get().GetResourceQuantity(Player, "Food") <= 0)))
				{
					squadController.AIHelper.CurrentTask = CYEAISquadHelper.TASK.NONE;
				}
				else if(squadController.ActiveCount >= CalculateThresholdSpawningSquad())
				{
					CYEAISquadHelper.TASK task;
					CYETileController destination = GetBestDestinationForSquad(squadController, out task);

					float rest = CalculateRestSpawningSquad();
					float priority = 0;
					if(squadController.HelperDistantAttacks != null)
					{
						List<CYESquadController> squadsInDestination = destination.SquadsList;
						foreach(var squad in squadsInDestination)
						{
							if(squad && squad.Player != Player)
							{
								priority = 0.99F;
								break;
							}
						}
					}

					Move(squadController, destination, squadController.PeopleHPSumValue - rest, task, priority);
				}
			}
		}
	}

	/// <summary>
	/// Scores every operational tile and returns the one with the lowest score, putting that tile's
	/// task into task. The score is the adjusted influence divided by the path cost from the squad.
	/// Negative scores therefore attract, and extra cost shrinks their pull; for example, −10 at
	/// cost 2 gives −5 and beats −10 at cost 5, which gives −2.
	/// </summary>
	private CYETileController GetBestDestinationForSquad(CYESquadController squadController, out CYEAISquadHelper.TASK task)
	{
		task = CYEAISquadHelper.TASK.FIGHT;

    PathEvaluator.Configure(squadController);

    Vector3 squadPos = CYEWorldController.Get().CalculateIndexOfPositon(squadController.transform.position);
    CYEWalkingVertex source = CYEWorldController.Get().WalkingGraph.GetVertexAt((int)squadPos.x, (int)squadPos.y);
    // Source is given as both ends. The loop below reads _Min_distance and _Previous for every
    // vertex, relying on this call to fill them outward from the squad's vertex.
    CYEWorldController.Get().WalkingGraph.FindPathInternal2(source, source, Player, ref _Min_distance, ref _Previous, PathCostMultForEnemyTiles, PathEvaluator);

    // A tile can win only by scoring below this start value; if none does, null is returned and
    // task stays FIGHT.
    float bestInfluence = 1000000.0f;
		CYETileController result = null;
		int x = InfluenceMaps.Entries.GetLength(0);
		int y = InfluenceMaps.Entries.GetLength(1);
    for(int i = 0; i < x; ++i)
		{
		  for(int k = 0; k < y; ++k)
			{
        var entry = InfluenceMaps.Entries[i, k];
        if(!entry.Operational)
          continue;

        CYEAISquadHelper.TASK currentTask = CYEAISquadHelper.TASK.FIGHT;

				float influence = entry.Influence;

				// Scaled by the squad's own multiplier for enemy influence. An exhausted enemy
				// dragon tamer then loses 40 more, which makes it a strong target.
				if(entry.EnemySquad)
				{
					influence *= squadController.AIHelper.MultiplierForEnemySquadInfluence;

					if(entry.EnemySquad.AIHelper.IsDragonTamer)
					{
						if(entry.EnemySquad.ThisDragon.IsExhausted)
						{
							influence -= 40;
						}
					}
				}

				// For a booster, all earlier influence is discarded. Only tiles with an own squad
				// that accepts a boost get a value, namely the negated friendly influence, with
				// task BOOST.
				if(squadController.HelperBooster)
				{
					influence = 0.0f;
					if(entry.MySquad && entry.MySquad != squadController && ShouldBeBoostedBySquad(entry.MySquad, squadController))
					{
						influence = -entry.MyInfluence;
						currentTask = CYEAISquadHelper.TASK.BOOST;
					}
				}


        // Two own squads of the same type merge when the target squad holds at most 50 HP in total
        // and either of them is fighting; the −2 favours the merge.
        if(MoreMergingOfSquads && entry.MySquad != null && entry.MySquad != squadController && entry.MySquad.SquadType == squadController.SquadType)
        {
          if(entry.MySquad.AIHelper.CurrentTask == CYEAISquadHelper.TASK.FIGHT || squadController.AIHelper.CurrentTask == CYEAISquadHelper.TASK.FIGHT)
          {
             if(entry.MySquad.PeopleHPSumValue + entry.MySquad.InactivePeopleHPSumValue <= 50)
             {
               currentTask = CYEAISquadHelper.TASK.MERGING;
               influence -= 2;
             }
          }
        }

        // A +2 penalty applies when a non-fighting enemy ranged squad covers the tile from another
        // tile. It is skipped for merges and for squads that have distant attacks of their own.
        if(AvoidTargetsGuardedByDistantAttack && currentTask != CYEAISquadHelper.TASK.MERGING && !squadController.HelperDistantAttacks)
        {
          bool found = false;
          foreach(var squadWithDistant in entry.Tile.SquadsWithDistantAttackList)
          {
            if(squadWithDistant.Player == HisPlayer && !squadWithDistant.IsDuringCombat && squadWithDistant.SquadTile != entry.Tile)
            {
              found = true;
              break;
            }
          }
          if(found)
          {
            influence += 2;
          }
        }


        // Applies when the enemy has distant attacks or our squad does not. Dragon tamers skip the
        // comparison.
        bool someoneGuarded = false;
        if(AvoidToStrongSquads && entry.EnemySquad != null)
        {
          if(entry.EnemySquad.HelperDistantAttacks != null || squadController.HelperDistantAttacks == null)
          {
            if(!squadController.AIHelper.IsDragonTamer)
            {
              // Power counts only our active HP, plus a same-type friendly squad on the target.
              // For example, 20 active HP × 1.0 plus 10 friendly gives 30. Against an enemy of 50
              // out of a WholeEnemyPower of 200, the ratio 0.25 passes the fraction test, so the
              // tile gets +2 and the resource bonus below is suppressed.
              float power = squadController.PeopleHPSumValue * squadController.DefaultAttackMult;

              if(entry.MySquad != null && entry.MySquad.SquadType == squadController.SquadType)
              {
                power += (entry.MySquad.PeopleHPSumValue + entry.MySquad.InactivePeopleHPSumValue) * entry.MySquad.DefaultAttackMult;
              }

              float enemyPower = (entry.EnemySquad.PeopleHPSumValue + entry.EnemySquad.InactivePeopleHPSumValue) * entry.EnemySquad.DefaultAttackMult; 
              if(entry.EnemySquad.AIHelper.IsDragonTamer)
              {
                if(entry.EnemySquad.ThisDragon.IsExhausted)
                {
                  enemyPower = 0;
                }
                else
                {
                  enemyPower = 30 * entry.EnemySquad.ThisDragon.GetEnergy();
                }
              }

              // avoid if ours power is smaller
              if(power < enemyPower && enemyPower / WholeEnemyPower <= MaxFractureOfWholeArmyToAvoidSquad)
              {
                influence += 2;
                someoneGuarded = true;
              }
            }
          }
        }

        // decrease just a bit
        if(entry.Tile.Player == Player && !entry.EnemySquad && !squadController.AIHelper.IsDragonTamer)
        {
          // On an own tile with no enemy, a building that turns squads into a different type with
          // higher BasicInfluenceForMorph pulls the squad in proportion to how short that type is.
          if(entry.Tile.BuildingOnTile && entry.Tile.BuildingOnTile.HelperSquadMorph && entry.Tile.BuildingOnTile.HelperSquadMorph.DestSquadController.SquadType != squadController.SquadType
            && entry.Tile.BuildingOnTile.HelperSquadMorph.DestSquadControllerAIHelper.BasicInfluenceForMorph > squadController.AIHelper.BasicInfluenceForMorph)
          {
            foreach(var squadType in SquadTypes)
            {
              if(squadType.Type == entry.Tile.BuildingOnTile.HelperSquadMorph.DestSquadController.SquadType)
              {
                influence -= squadType.NeededCount / InfluenceSquadCountDiv;
                break;
              }
            }
          }
        }

        // Watchtowers not owned by the enemy pull non-tamer squads strongly while
        // ShouldWatchtowerBeGuarded holds, and they set the WATCHTOWER task.
        if(entry.Tile.BuildingOnTile && entry.Tile.BuildingOnTile.HelperWatchtowerBuilding && !squadController.AIHelper.IsDragonTamer && entry.Tile.Player != HisPlayer && ShouldWatchtowerBeGuarded(squadController, entry.Tile.BuildingOnTile))
        {
          influence -= WatchtowerInfluence;
          currentTask = CYEAISquadHelper.TASK.WATCHTOWER;
        }

        if(entry.Tile == squadController.SquadTile && squadController.MovementPath.Count == 0 && squadController.AIHelper.CurrentTask != CYEAISquadHelper.TASK.SPAWN)
        {
          if(entry.Tile.Player == HisPlayer || entry.Tile.Player == CYE_PLAYER.NONE)
          {
            if(!squadController.AIHelper.IsDragonTamer)
            {
              // zwieksz prio zeby nie wyszedl z miejsca gdy sie broni, gdy jest na budynku zeby nie uciekac
              influence -= 2;
            }
          }

        }

        // Tile is occupied already (without interruption) by a builder so no need to pay attention to him (break all current buildings)
        if(entry.Tile == squadController.SquadTile && squadController.MovementPath.Count == 0 && squadController.AIHelper.CurrentTask != CYEAISquadHelper.TASK.SPAWN && entry.Tile.Player == Player && entry.Tile.BuildingOnTile && entry.Tile.BuildingOnTile.Incomplete && !squadController.AIHelper.IsDragonTamer)
        {
          // The −4 for staying on an own incomplete building is withheld in two cases. The first
          // applies when a spawn building exists, rebuilding is off, and either resources are off
          // or nothing is under construction: then the bonus is withheld for a non-Peasant squad
          // whose building becomes a Peasant morph. The second applies with resources on, for
          // buildings that are not in the build queue.
          bool shouldModify = true;
          if(_HaveAnySpawnBuilding && !AlwaysRebuildBuildings)
          {
            if(!_ResourcesPresent || _BuildsUnderConstructionCount == 0)
            {
              CYEBuildingMorphBuilding morph = entry.Tile.BuildingOnTile.HelperBuildingMorph;
              if(morph && morph.DestBuildingPrefab)
              {
                CYESquadMorphBuilding squadMorph = morph.DestBuildingPrefab.GetComponent<CYESquadMorphBuilding>();
                if(squadMorph && squadMorph.DestSquadPrefab.GetComponent<CYESquadController>().SquadType == "Peasant" && squadController.SquadType != "Peasant")
                {
                  shouldModify = false;
                }
              }
            }
          }

          if(_ResourcesPresent && !BuildingsToBuild.Contains(entry.Tile.BuildingOnTile))
          {
            shouldModify = false;
          }

          if(shouldModify)
          {
            influence -= 4;
          }
        }


        // Incomplete buildings
        if(entry.Tile.BuildingOnTile && entry.Tile.BuildingOnTile.Incomplete && _ResourcesPresent)
        {
          // With resources on, queued incomplete buildings not covered by an enemy ranged squad
          // get −10. Own incomplete buildings that are not queued are skipped entirely, so they
          // can never be chosen.
          if(BuildingsToBuild.Contains(entry.Tile.BuildingOnTile))
          {
            bool isOccupied = false;
            foreach(var squad in entry.Tile.SquadsWithDistantAttackList)
            {
              if(squad.Player == HisPlayer)
              {
                isOccupied = true;
                break;
              }
            }

            if(!isOccupied)
            {
              influence += -10;
            }
          }
          else if(entry.Tile.Player == Player)
          {
            continue;
          }
        }


      
        // Only tiles not owned by Player get these bonuses: wood while builds are wanted and fewer
        // than two wood tiles are owned, and during FOODGATHER also food while fewer than two food
        // tiles are owned. FINAL adds nothing.
        if(entry.Tile.ResourceOnTile && !someoneGuarded)
        {
          switch(_CurrentResourcePhase)
          {
            case ResourcePhase.FIRSTCOTTAGEBUILD:
            if(entry.Tile.Player != Player && _DesireBuildsCount > 0 && _MyWoodResCount < 2 && entry.Tile.ResourceOnTile.Type == "Wood")
            {
              influence -= 10;
            }
            break;

            case ResourcePhase.FOODGATHER:
            if(entry.Tile.Player != Player && _MyFoodResCount < 2 && entry.Tile.ResourceOnTile.Type == "Food")
            {
              influence -= 10;
            }
            if(entry.Tile.Player != Player && _DesireBuildsCount > 0 && _MyWoodResCount < 2 && entry.Tile.ResourceOnTile.Type == "Wood")
            {
              influence -= 10;
            }
            break;
          }

        }


        // A squad standing on its own building that turns squads into another non-Peasant type
        // gets −10 to stay and be converted.
        if(entry.Tile == squadController.SquadTile && squadController.MovementPath.Count == 0 && squadController.AIHelper.CurrentTask != CYEAISquadHelper.TASK.SPAWN && entry.Tile.Player == Player && entry.Tile.BuildingOnTile && entry.Tile.BuildingOnTile.HelperSquadMorph)
        {
          bool shouldModify = true;
          CYESquadController prefabController = entry.Tile.BuildingOnTile.HelperSquadMorph.DestSquadPrefab.GetComponent<CYESquadController>();

          if(prefabController.SquadType == "Peasant" || prefabController.SquadType == squadController.SquadType)
          {
            shouldModify = false;
          }

          if(shouldModify)
          {
            influence -= 10;
          }
        }


        // Path cost is the stored cost up to the predecessor, plus the last edge recomputed
        // through PathEvaluator and multiplied for enemy tiles. For example, a stored 3 plus an
        // edge of 1 × 1 on an enemy tile with factor 5 gives 8, and −16 becomes −2.
        var vertex = CYEWorldController.Get().WalkingGraph.GetVertexAt(i, k);
				if(_Previous[vertex.Index] >= 0)
				{
          int prev = _Previous[vertex.Index];
          CYEWalkingVertex previousVertex = CYEWorldController.Get().WalkingGraph.GetVertexByIndex(prev);
					float multiplier = 0.0f;
          // For an enemy ranged squad reached in at least three steps, the cost is rebuilt from
          // two vertices back and adds the recomputed previous edge as well. When the predecessor
          // is the source itself, the cost starts at 0 and only the last edge counts.
          int prev2 = _Previous[prev];
          if(prev2 >= 0)
					{
						CYEWalkingVertex previousVertex2 = CYEWorldController.Get().WalkingGraph.GetVertexByIndex(prev2);
            if(_Previous[prev2] >= 0 && entry.EnemySquad && entry.EnemySquad.HelperDistantAttacks)
            {
							multiplier = _Min_distance[prev2];
              foreach(var edge in previousVertex2.Edges)
              {
                if(edge.ConnectTo == previousVertex)
                {
                  float newCost = edge.Cost * (PathEvaluator.CalculateEdgeCost(edge, source, vertex));
                  if(vertex.Tile.Player != Player)
                  {
                    newCost = newCost * PathCostMultForEnemyTiles;
                  }
                  multiplier += newCost;
                  break;
                }
              }
            }
						else
						{
              multiplier = _Min_distance[prev];
						}
					}

          foreach(var edge in previousVertex.Edges)
          {
            if(edge.ConnectTo == vertex)
            {
              float newCost = edge.Cost * (PathEvaluator.CalculateEdgeCost(edge, source, vertex));
              if(vertex.Tile.Player != Player)
              {
                newCost = newCost * PathCostMultForEnemyTiles;
              }
              multiplier += newCost;
              break;
            }
          }

					// Negative influence divided by a larger cost moves toward zero, so between
					// equally attractive tiles the cheaper path scores lower and wins.
					influence = influence / multiplier;
					if(influence < bestInfluence)
					{
						bestInfluence = influence;
						result = entry.Tile;
            task = currentTask;
					}
				}
				else if(vertex == source)
				{
					float multiplier = 0.0f;
					influence = influence / multiplier;
					if(influence < bestInfluence)
					{
						bestInfluence = influence;
						result = entry.Tile;
            task = currentTask;
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Returns true once an order is handed to Move, even if the move cooldown then blocks it, and
	/// false when no eligible squad exists or the building is missing.
	/// </summary>
	public bool OnEmptySpawningBuilding(CYEBuildingController building, string squadType = "")
	{
    if(!building)
      return false;

		CYESquadController bestSquad = null;
		float bestDistance = float.MaxValue;
		foreach(var squad in CYEWorldController.Get().AllSquads)
		{
			if(squad.Player != Player)
				continue;

      if(squadType != string.Empty && squad.SquadType != squadType)
        continue;

			if(squad.AIHelper.IsDragonTamer)
				continue;

			// Only idle squads are eligible: no inactive people, no path, not in combat, and not
			// already spawning or gathering. Among them, the one with the lowest movement cost to
			// the building is chosen.
			if(squad.InactivePeopleHPSumValue <= 0 && squad.MovementPath.Count == 0 && !squad.IsDuringCombat && squad.AIHelper.CurrentTask != CYEAISquadHelper.TASK.SPAWN && squad.AIHelper.CurrentTask != CYEAISquadHelper.TASK.GATHERRES)
			{
        PathEvaluator.Configure(squad);

				float distance;
				CYEWorldController.Get().WalkingGraph.CalculateMovementCost(out distance, squad.SquadTile.TileIndex, CYEWorldController.Get().CalculateIndexOfPositon(building.transform.position), Player, PathCostMultForEnemyTiles, PathEvaluator);

				if(distance < bestDistance)
				{
					bestDistance = distance;
					bestSquad = squad;
				}
			}
		}

		// The order asks for BaseInitialSpawningSquadCount people with the SPAWN task and a stop
		// distance of 0.
		if(bestSquad != null)
		{
			Move(bestSquad, building.Tile, BaseInitialSpawningSquadCount, CYEAISquadHelper.TASK.SPAWN, 0);
      return true;
		}
    return false;
	}

	/// <summary>
	/// Chooses the cheapest-to-move idle own squad for a resource tile and orders
	/// BaseResourceSquadCount people onto it with GATHERRES.
	/// </summary>
	public void OnEmptyResource(CYEResourceController res, string squadType = "")
	{
    if(!res)
      return;

		CYESquadController bestSquad = null;
		float bestDistance = float.MaxValue;

    // A count of own squads; it lets a lone spawning squad be taken off its building during any
    // phase.
    int count = 0;
    foreach(var squad in CYEWorldController.Get().AllSquads)
    {
      if(squad.Player == Player)
      {
        ++count;
      }
    }

		foreach(var squad in CYEWorldController.Get().AllSquads)
		{
			if(squad.Player != Player)
				continue;

      if(squadType != string.Empty && squad.SquadType != squadType)
        continue;

			if(squad.AIHelper.IsDragonTamer)
				continue;

			if(squad.InactivePeopleHPSumValue <= 0 && squad.MovementPath.Count == 0 && !squad.IsDuringCombat)
			{
        if(squad.HelperDistantAttacks && squad.HelperDistantAttacks.IsDuringDistantAttack())
          continue;

        if(squad.AIHelper.CurrentTask == CYEAISquadHelper.TASK.GATHERRES)
          continue;

        // Spawning squads are kept in place, except during the first cottage phase or when this is
        // the only own squad. Once Peasant HP reaches 15, only Peasants are sent to resources.
        if(squad.AIHelper.CurrentTask == CYEAISquadHelper.TASK.SPAWN && _CurrentResourcePhase != ResourcePhase.FIRSTCOTTAGEBUILD && count != 1)
          continue;

        if(squad.SquadTile.BuildingOnTile && squad.SquadTile.BuildingOnTile.Incomplete)
          continue;

        if(_PeasantsCount >= 15 && squad.SquadType != "Peasant")
          continue;

        PathEvaluator.Configure(squad);

				float distance;
				CYEWorldController.Get().WalkingGraph.CalculateMovementCost(out distance, squad.SquadTile.TileIndex, CYEWorldController.Get().CalculateIndexOfPositon(res.Tile.transform.position), Player, PathCostMultForEnemyTiles, PathEvaluator);

				if(distance < bestDistance)
				{
					bestDistance = distance;
					bestSquad = squad;
				}
			}
		}

		if(bestSquad != null)
		{
			Move(bestSquad, res.Tile, BaseResourceSquadCount, CYEAISquadHelper.TASK.GATHERRES, 0);
		}
	}

  /// <summary>
  /// Orders are ignored while the cooldown is positive unless forceMovement is set. The path is
  /// searched with distanceToStop, and repeated vertices are removed while keeping the order of
  /// first appearance. An empty path just stops the squad.
  /// </summary>
  public void Move(CYESquadController squad, CYETileController to, float amount, CYEAISquadHelper.TASK task, float distanceToStop, bool forceMovement = false)
	{
    // Returning here leaves the squad's current task and path unchanged.
    if(TimeSinceLastMoveOrder > 0.0f && !forceMovement)
    {
      return;
    }

    float numberBeforeChange = squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue;
    PathEvaluator.Configure(squad);

		List<CYEPathVertex> path = CYEWorldController.Get().WalkingGraph.FindPath(squad.SquadTile.TileIndex, to.TileIndex, Player, PathCostMultForEnemyTiles, PathEvaluator, distanceToStop);
		// Contains makes this quadratic in path length.
		List<CYEPathVertex> simplePath = new List<CYEPathVertex>();
		for(int i = 0; i < path.Count; ++i)
		{
			CYEPathVertex curr = path[i];
			if(!simplePath.Contains(curr))
			{
				simplePath.Add(curr);
			}
		}
		if(simplePath.Count > 0)
		{
			if(squad.IsDuringMovement)
			{
				squad.StopMovement();
			}
			squad.MoveAlongPath(simplePath, amount, task);
		}
		else
		{
			squad.StopMovement();
		}

    // The cooldown starts only when the squad object is gone or its summed HP changed as a result
    // of the order.
    if(!squad || numberBeforeChange != squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue)
    {
      TimeSinceLastMoveOrder = MoveOrderTimeout;
    }
	}

	/// <summary>
	/// Registers only buildings on tiles owned by Player, at most once each. Incomplete ones are
	/// also listed, and so are those whose morph target is a spawn building.
	/// </summary>
	void HandleBuildingEnter(object sender, CYETileController.BuildingEvent data)
	{
		if(data != null && data.Building && data.Building.Tile && data.Building.Tile.Player == Player)
		{
			bool found = false;
			foreach(var buildingDescriptor in MyBuildings)
			{
				if(buildingDescriptor.Building == data.Building)
				{
					found = true;
					break;
				}
			}
			if(!found)
			{
				BuildingDescriptor newDescriptor = new BuildingDescriptor();
				newDescriptor.Building = data.Building;
				newDescriptor.SpawningBuilding = data.Building.GetComponent<CYESpawnBuilding>() != null;

				MyBuildings.Add(newDescriptor);
			}

      // This check runs even for a building that was already registered, so a building that
      // becomes incomplete later is still added.
      if(data.Building.Incomplete && !MyIncompleteBuildings.Contains(data.Building))
      {
        MyIncompleteBuildings.Add(data.Building);
        CYEBuildingMorphBuilding morph = data.Building.HelperBuildingMorph;
        if(morph && morph.DestBuildingPrefab)
        {
          CYESpawnBuilding spawnBuilding = morph.DestBuildingPrefab.GetComponent<CYESpawnBuilding>();
          if(spawnBuilding)
          {
            MyIncompleteSpawnBuildings.Add(data.Building);
          }
        }
      }
		}
	}

  /// <summary>
  /// Number of own buildings with a building morph that are occupied or have own SPAWN squads
  /// approaching, as recomputed by UpdateBuildsUnderConstructionCount.
  /// </summary>
  private int _BuildsUnderConstructionCount;
  /// <summary>
  /// Outstanding requests for buildings to fund with wood. Update raises it when the queue empties
  /// or entries are pruned, and lowers it for each building queued.
  /// </summary>
  private int _DesireBuildsCount;
  /// <summary>
  /// Summed HP of own Peasant squads on operational tiles, recomputed in UpdateSquadTypes.
  /// </summary>
  private float _PeasantsCount;
  /// <summary>
  /// Removes the building from every tracking list. The loop breaks right after Remove, so the list
  /// is never iterated after it has changed.
  /// </summary>
  private void HandleBuildingExit(object sender, CYETileController.BuildingEvent data)
	{
		foreach(var buildingDescriptor in MyBuildings)
		{
			if(buildingDescriptor.Building == data.Building)
			{
				MyBuildings.Remove(buildingDescriptor);
				break;
			}
		}
    MyIncompleteSpawnBuildings.Remove(data.Building);
    MyIncompleteBuildings.Remove(data.Building);
    BuildingsToBuild.Remove(data.Building);
	}

	/// <summary>
	/// The sender is cast to the tile that changed owner. Buildings are registered or dropped, and
	/// resource descriptors move between the own and enemy lists with their type counters.
	/// </summary>
	void HandleTilePlayerChange(object sender, CYETileController.TilePlayerChangeEvent data)
	{
		CYETileController tileController = (CYETileController)sender;

		if(tileController.BuildingOnTile)
		{
			if(data.NewPlayer == Player)
			{
				// new player is AI
				bool found = false;
				foreach(var buildingDescriptor in MyBuildings)
				{
					if(buildingDescriptor.Building == tileController.BuildingOnTile)
					{
						found = true;
						break;
					}
				}
				if(!found)
				{
					BuildingDescriptor newDescriptor = new BuildingDescriptor();
					newDescriptor.Building = tileController.BuildingOnTile;
					newDescriptor.SpawningBuilding = tileController.BuildingOnTile.GetComponent<CYESpawnBuilding>() != null;

					MyBuildings.Add(newDescriptor);
				}

        if(tileController.BuildingOnTile.Incomplete && !MyIncompleteBuildings.Contains(tileController.BuildingOnTile))
        {
          MyIncompleteBuildings.Add(tileController.BuildingOnTile);
          CYEBuildingMorphBuilding morph = tileController.BuildingOnTile.HelperBuildingMorph;
          if(morph && morph.DestBuildingPrefab)
          {
            CYESpawnBuilding spawnBuilding = morph.DestBuildingPrefab.GetComponent<CYESpawnBuilding>();
            if(spawnBuilding)
            {
              MyIncompleteSpawnBuildings.Add(tileController.BuildingOnTile);
            }
          }
        }
			}
			else
			{
        MyIncompleteBuildings.Remove(tileController.BuildingOnTile);
        MyIncompleteSpawnBuildings.Remove(tileController.BuildingOnTile);
				foreach(var buildingDescriptor in MyBuildings)
				{
					if(buildingDescriptor.Building == tileController.BuildingOnTile)
					{
						MyBuildings.Remove(buildingDescriptor);
						break;
					}
				}
			}
		}


    // On a gain, the descriptor is taken from the enemy list and added to the own list.
    if(tileController.ResourceOnTile)
    {
      if(data.NewPlayer == Player)
      {
        ResourceDescriptor resDesc = null;
        foreach(var res in EnemyResources)
        {
          if(res.Resource == tileController.ResourceOnTile)
          {
            EnemyResources.Remove(res);
            resDesc = res;
            break;
          }
        }
        MyResources.Add(resDesc);

        if(resDesc.Resource.Type == "Food")
        {
          _MyFoodResCount++;
          _EnemyFoodResCount--;
        }
        else
        {
          _MyWoodResCount++;
          _EnemyWoodResCount--;
        }
      }
      else
      {
        ResourceDescriptor resDesc = null;
        foreach(var res in MyResources)
        {
          if(res.Resource == tileController.ResourceOnTile)
          {
            MyResources.Remove(res);
            resDesc = res;
            break;
          }
        }
        
        if(resDesc != null)
        {
          EnemyResources.Add(resDesc);
          if(tileController.ResourceOnTile.Type == "Food")
          {
            _MyFoodResCount--;
            _EnemyFoodResCount++;
          }
          else
          {
            _MyWoodResCount--;
            _EnemyWoodResCount++;
          }
        }
      }
    }
	}

	/// <summary>
	/// Collects the squad types this side can field. Types come from buildings on operational tiles
	/// that turn squads into a type, including incomplete buildings whose target building does so,
	/// and from own squads' spawner prefabs. Counts set here are replaced on every tick by
	/// UpdateSquadTypes.
	/// </summary>
	private void IdentifySquadTypes()
	{
		CYEBuildingController[] allBuildings = GameObject.FindObjectsOfType<CYEBuildingController>();
		foreach(var buildingController in allBuildings)
		{
      if(!InfluenceMaps.Entries[(int)buildingController.Tile.TileIndex.x, (int)buildingController.Tile.TileIndex.y].Operational)
        continue;

			CYESquadMorphBuilding morphInfoSquad = buildingController.HelperSquadMorph;
			// An incomplete building with no direct squad morph is looked through to its
			// destination building's squad morph.
			if(!morphInfoSquad && buildingController.Incomplete)
			{
				CYEBuildingMorphBuilding morphInfoBuilding = buildingController.HelperBuildingMorph;
				if(morphInfoBuilding)
				{
					morphInfoSquad = morphInfoBuilding.DestBuildingPrefab.GetComponent<CYESquadMorphBuilding>();
				}
			}

			if(morphInfoSquad)
			{
				bool found = false;
				foreach(var squadType in SquadTypes)
				{
					if(squadType.Type == morphInfoSquad.DestSquadPrefab.GetComponent<CYESquadController>().SquadType)
					{
						found = true;
						squadType.MorphingPlaces.Add(buildingController.Tile);
						break;
					}
				}
				if(!found)
				{
					SquadTypeEntry entry = new SquadTypeEntry();
					entry.Count = 0;
					entry.MorphingPlaces.Add(buildingController.Tile);
					entry.Type = morphInfoSquad.DestSquadPrefab.GetComponent<CYESquadController>().SquadType;
					entry.SquadPrefabController = morphInfoSquad.DestSquadPrefab.GetComponent<CYESquadController>();
					entry.SquadPrefabAIHelper = morphInfoSquad.DestSquadPrefab.GetComponent<CYEAISquadHelper>();
					entry.SquadBoosterHelper = morphInfoSquad.DestSquadPrefab.GetComponent<CYESquadBooster>();

					SquadTypes.Add(entry);
				}
			}
		}

		// Own squads whose type had no morph building still get an entry, with prefab components
		// taken from their spawner when it has a CYESquadSpawner.
		foreach(var squadController in CYEWorldController.Get().AllSquads)
		{
      if(!InfluenceMaps.Entries[(int)squadController.SquadTile.TileIndex.x, (int)squadController.SquadTile.TileIndex.y].Operational)
      {
        continue;
      }

			if(squadController.Player == Player)
			{
				bool found = false;
				foreach(var squadType in SquadTypes)
				{
					if(squadType.Type == squadController.SquadType)
					{
						found = true;
						squadType.Count += squadController.InactivePeopleHPSumValue + squadController.InactivePeopleHPSumValue;
						break;
					}
				}
				if(!found)
				{
					SquadTypeEntry entry = new SquadTypeEntry();
					entry.Count = squadController.InactivePeopleHPSumValue + squadController.InactivePeopleHPSumValue;
					entry.Type = squadController.SquadType;

					CYESquadSpawner spawner = squadController.SquadSpawnerPrefab.GetComponent<CYESquadSpawner>();
					if(spawner)
					{
						entry.SquadPrefabController = spawner.SquadPrefab.GetComponent<CYESquadController>();
						entry.SquadPrefabAIHelper = spawner.SquadPrefab.GetComponent<CYEAISquadHelper>();
						entry.SquadBoosterHelper = spawner.SquadPrefab.GetComponent<CYESquadBooster>();
					}

					SquadTypes.Add(entry);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds Count and NeededCount each tick from own squads on operational tiles. NeededCount
	/// is the average minus the count; for example, types at 30 and 10 average 20, giving −10 and
	/// +10.
	/// </summary>
	private void UpdateSquadTypes()
	{
    _PeasantsCount = 0;
		foreach(var squadType in SquadTypes)
		{
			squadType.Count = 0;
			squadType.NeededCount = 0;
		}

		foreach(var squadController in CYEWorldController.Get().AllSquads)
    {
      if(!InfluenceMaps.Entries[(int)squadController.SquadTile.TileIndex.x, (int)squadController.SquadTile.TileIndex.y].Operational)
      {
        continue;
      }

      if(squadController.Player == Player)
		{
			foreach(var squadType in SquadTypes)
			{
				if(squadType.Type == squadController.SquadType)
				{
					squadType.Count += squadController.PeopleHPSumValue + squadController.InactivePeopleHPSumValue;
					break;
				}
			}

        if(squadController.SquadType == "Peasant")
        {
          _PeasantsCount += squadController.PeopleHPSumValue + squadController.InactivePeopleHPSumValue;
        }
		}
		}

		// sum1 covers every type, booster types included. sum2 covers only non-booster types whose
		// prefab helper says they should be boosted.
		float sum1 = 0.0f;
		float sum2 = 0.0f;
		foreach(var squadType in SquadTypes)
		{
			sum1 += squadType.Count;

			if(!squadType.SquadBoosterHelper && squadType.SquadPrefabAIHelper.ShouldBeBoosted)
			{
				sum2 += squadType.Count;
			}
		}
		foreach(var squadType in SquadTypes)
		{
			if(!squadType.SquadBoosterHelper)
			{
				float avg = sum1 / SquadTypes.Count;
				squadType.NeededCount = avg - squadType.Count;
			}
			else
			{
				// When no boostable type has any count and there are more than two types, booster
				// types are given a NeededCount of 0.
				if(sum2 == 0)
				{
					if(SquadTypes.Count <= 2)
					{
						float avg = sum1 / SquadTypes.Count;
						squadType.NeededCount = avg - squadType.Count;
					}
					else
					{
						squadType.NeededCount = 0;
					}
				}
				else
				{
					float avg = sum1 / SquadTypes.Count;
					squadType.NeededCount = avg - squadType.Count;
				}
			}
		}
	}

	/// <summary>
	/// Both calculations return their base fields unchanged.
	/// </summary>
	private float CalculateRestSpawningSquad()
	{
		return BaseRestSpawningSquadCount;
	}

	private float CalculateThresholdSpawningSquad()
	{
		return BaseThresholdForSpawningSquad;
	}

	/// <summary>
	/// Starts at FINAL; the first call to UpdateResourcePhase replaces it whenever resources are
	/// present.
	/// </summary>
	private ResourcePhase _CurrentResourcePhase = ResourcePhase.FINAL;

  /// <summary>
  /// An own building with a building morph counts once if any squad of any side stands on it.
  /// Otherwise it counts once for each own SPAWN squad approaching it, but only when it is turning
  /// into a spawn building.
  /// </summary>
  private void UpdateBuildsUnderConstructionCount()
  {
    _BuildsUnderConstructionCount = 0;
    foreach(var buildingDescriptor in MyBuildings)
    {
      CYEBuildingMorphBuilding morph = buildingDescriptor.Building.HelperBuildingMorph;
      if(morph && morph.DestBuildingPrefab)
      {
        if(buildingDescriptor.Building.Tile.SquadsList.Count > 0)
        {
          ++_BuildsUnderConstructionCount;
        }
        else
        {
          CYESpawnBuilding spawnBuilding = morph.DestBuildingPrefab.GetComponent<CYESpawnBuilding>();
          if(spawnBuilding)
          {
            foreach(var squad in buildingDescriptor.Building.Tile.ApproachingSquadsList)
            {
              if(squad.Player == Player && squad.AIHelper.CurrentTask == CYEAISquadHelper.TASK.SPAWN)
              {
                ++_BuildsUnderConstructionCount;
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Food is never needed without a spawn building, or on an own tile whose building is still
  /// morphing. On an own tile with a finished building, food is needed while its quantity is
  /// nonzero. In every other case food is needed without checking quantity.
  /// </summary>
  private bool IsResourceNeeded(CYEResourceController res)
  {
    if(res.Type == "Food")
    {
      if(!_HaveAnySpawnBuilding)
        return false;

      if(res.Tile && res.Tile.BuildingOnTile && res.Tile.BuildingOnTile.HelperBuildingMorph && res.Tile.Player == Player)
      {
        return false;
      }

      if(res.Tile.Player == Player && res.Tile.BuildingOnTile && !res.Tile.BuildingOnTile.HelperBuildingMorph)
      {
        if(res.Quantity == 0)
        {
          return false;
        }
        return true;
      }

      return true;
    }

    if(res.Quantity == 0)
    {
      return false;
    }

    // Wood is needed only while builds are requested. It is not needed when a resource building is
    // complete, a spawn building exists and all squad types together count under 10. Any other
    // non-food type is needed while its quantity is nonzero.
    bool Result = false;
    if(res.Type == "Wood")
    {
      // first cottage
      if(_DesireBuildsCount > 0)
      {
        Result = true;

        if(_FoodCompleteBuildings >= 1 && _HaveAnySpawnBuilding)
        {
          float count = 0;
          foreach(var entry in SquadTypes)
          {
            count += entry.Count;
          }

          if(count < 10)
          {
            Result = false;
          }
        }
      }
    }
    else
    {
      Result = true;
    }

    return Result;
  }

  /// <summary>
  /// Reads the _HaveAnySpawnBuilding value from the previous tick's scan.
  /// </summary>
  private void UpdateResourcePhase()
  {
    if(!_ResourcesPresent)
    {
      _CurrentResourcePhase = ResourcePhase.FINAL;
      return;
    }

    // First cottage build
    if(!_HaveAnySpawnBuilding)
    {
      _CurrentResourcePhase = ResourcePhase.FIRSTCOTTAGEBUILD;
      return;
    }
    else
    {
      // during change of buildings, always have cottage during food gather phase
      if(_CurrentResourcePhase == ResourcePhase.FIRSTCOTTAGEBUILD)
      {
        // Leaving the first cottage phase restores one build request, so construction resumes
        // during the food phase.
        _DesireBuildsCount = 1;
      }
    }

    _CurrentResourcePhase = ResourcePhase.FOODGATHER;

    return;
  }


  /// <summary>
  /// Holds a single player value that defaults to CYE_PLAYER.NONE.
  /// </summary>
  public class CellInfo
  {
    public CYE_PLAYER Player = CYE_PLAYER.NONE;
  }

}
