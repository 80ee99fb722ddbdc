/*
 * Part of the squad controller that splits people off to another squad on a network command and
 * decides whether this squad may enter a tile or share it with other squads. It also turns
 * notifications into timed flags and drives the squad's voice lines and its looping melee and
 * movement sounds. MoveByNet, CanEnterTile and RefreshDestinationTile all work on the shared Path,
 * DrawPath and People state. MoveByNet moves people out first, then either destroys the emptied
 * squad or clears its route and re-syncs its destination tile. Each Play*VO method stores the
 * spawned sound object in a field, which blocks overlapping copies until the matching Stop*VO
 * fades it out and clears the field.
 */
using ArabicSupport;
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class CYESquadController : MonoBehaviour
{
  /// <summary>
  /// Перемещение части отряда по сетевой команде.
  /// </summary>
  public void MoveByNet(int destNetId, Vector3 dest, float amount)
  {
    // Cleared first, so the flag ends up false both when the squad is destroyed below and when it
    // is only halted.
    WaitForNetMovement = false;
    CYESquadController destSquad = null;
    // When destNetId is this squad's own id the lookup is skipped and destSquad stays null, so any
    // transferred people go to a newly spawned squad that is then given destNetId.
    if (NetID != destNetId)
    {
      // Linear scan of every squad in the world; the first squad whose NetID matches is used.
      foreach (CYESquadController squad in CYEWorldController.Get().AllSquads)
      {
        if (squad.NetID == destNetId)
        {
          destSquad = squad;
          break;
        }
      }
    }

    // People are taken out of this squad before any target exists; if the returned list is empty,
    // nothing is created, joined or copied, but the empty check and halt below still run.
    List<CYESquadPersonController> transferredPeople = TransferPeople(amount, false);
    if (transferredPeople.Count > 0)
    {
      if (destSquad == null)
      {
        // The new squad appears at dest with this squad's rotation.
        GameObject newSquadObject = Instantiate(SquadPrefab, dest, gameObject.transform.rotation) as GameObject;
        destSquad = newSquadObject.GetComponent<CYESquadController>();
        CYESquadController.SquadInitData initData = new CYESquadController.SquadInitData();
        initData.Player = Player;
        initData.FromSquad = this;
        // The first waypoint is dropped and the rest is handed over, e.g. Path [A, B, C] gives the
        // new squad [B, C] with ShouldGo true; a path of one point or none leaves it standing.
        if (Path.Count > 1)
        {
          initData.ShouldGo = true;
          // ArrayList.Clone makes a shallow copy, so RemoveAt on the copy leaves this squad's own
          // Path intact until it is cleared further down.
          initData.Path = (ArrayList)Path.Clone();
          initData.Path.RemoveAt(0);
          initData.DrawPath = (ArrayList)DrawPath.Clone();
          // DrawPath is checked separately because it can be empty even when Path has two or more
          // points.
          if (initData.DrawPath.Count > 0)
          {
            initData.DrawPath.RemoveAt(0);
          }
        }
        else
        {
          initData.ShouldGo = false;
        }
        initData.PeopleCount = amount;
        initData.People = transferredPeople;
        // SendMessage runs InitSquad synchronously, so the three fields set below are written
        // after initialization has finished.
        destSquad.gameObject.SendMessage("InitSquad", initData);
        destSquad.PathByPathFinding = PathByPathFinding;
        destSquad.BlinkingDelta = BlinkingDelta;
        destSquad.NetID = destNetId;
      }
      else
      {
        // An existing target squad takes the people directly, with this squad as their source and
        // this squad's movement sound object passed along.
        destSquad.AddPeople(transferredPeople, this, false, MovementSoundObject);
      }

      // Runs for both the spawned and the existing target: links it back to this squad, recomputes
      // its HP total and records the amount that was sent.
      if (destSquad)
      {
        destSquad.FromSquad = this;
        destSquad.UpdateHPSum();
        destSquad.PeopleToSend = amount;
      }

      // Each child tagged "Item" is cloned under the target and placed at this squad's average
      // people position; the originals stay on this squad.
      foreach (Transform child in gameObject.transform)
      {
        if (child.tag.Equals("Item"))
        {
          GameObject itemCopy = Instantiate<GameObject>(child.gameObject);
          itemCopy.transform.SetParent(destSquad.transform, false);
          itemCopy.transform.position = AvargePeoplePosition;
        }
      }
    }

    // A squad counts as empty only when both its active and its inactive lists are empty.
    bool squadIsEmpty = People.Count == 0 && InactivePeople.Count == 0;
    if (squadIsEmpty)
    {
      // The tile is told first, then an ExitTile message goes to this object's components;
      // DontRequireReceiver keeps it from failing when no component handles it. Destroying returns
      // early, so the halt below is skipped.
      MyTile.OnSquadExit(this);
      SendMessage("ExitTile", MyTile, SendMessageOptions.DontRequireReceiver);
      DestroySquad();
      return;
    }

    // The part that stays behind stops: movement flags are cleared, both paths are emptied, the
    // drawn line is redrawn as empty, and with Path now empty RefreshDestinationTile removes this
    // squad from its destination tile.
    DuringMovement = false;
    WaitForTileSeizure = false;
    PathByPathFinding = false;
    IsDuringControll = false;
    Path.Clear();
    DrawPath.Clear();
    if (LineDrawer)
    {
      LineDrawer.SetPath(DrawPath);
    }
    RemoveTargetFlag();
    RefreshDestinationTile();
  }

  /// <summary>
  /// Проверить, не больше ли 2 флажков на тайле. 
  /// </summary>	
  public bool CanStandWithOtherSquad(CYESquadController squad, bool checkCanOverSize = true)
  {
    // A missing squad never blocks standing together.
    if (squad == null)
    {
      return true;
    }
    // Limits apply only to a same-player squad that cannot melee with its own side, or to an
    // unowned squad that is not a dragon; every other squad passes straight to the final true.
    if ((squad.Player == Player && !squad.CanMeleeWithHis) || (squad.Player == CYE_PLAYER.NONE && !squad.ThisIsDragon))
    {
      float peopleToSend = 0;
      // Only the other squad's HP (inactive plus active) is summed; this squad's own size is not
      // added. With a cap of 50 and the other squad at 30 + 20 = 50, the result is false unless
      // oversize sending is allowed or checkCanOverSize is false.
      peopleToSend += squad.InactivePeopleHPSumValue + squad.PeopleHPSumValue;
      if (peopleToSend >= CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad && checkCanOverSize)
      {
        if (!(CYEMainConfig.Get().InputSettings.CanSendOversizePeopleCount))
        {
          return false;
        }
      }

      // Join to upgrade
      if (squad.Player == Player && squad.SquadType != SquadType)
      {
        CYEBuildingController buildingOnTile = squad.SquadTile.BuildingOnTile;
        if (buildingOnTile && !buildingOnTile.Incomplete && buildingOnTile.HelperSquadMorph)
        {
          return true;
        }
        return false;
      }
    }

    return true;
  }

	/// <summary>
	/// Проверяет, можно ли зайти на данный тайл
	/// </summary>
  public bool CanEnterTile(Vector3 from, Vector3 to)
  {
    // Resolves both positions to tiles and defers to the tile overload.
    CYETileController fromTile = CYEWorldController.Get().GetTileControllerAt(from);
    CYETileController toTile = CYEWorldController.Get().GetTileControllerAt(to);
    return CanEnterTile(fromTile, toTile);
  }

  /// <summary>
  /// Проверяет, можно ли зайти на данный тайл
  /// </summary>
  public bool CanEnterTile(CYETileController fromTile, CYETileController toTile, bool withMixTut = false)
  {
    // On a story map with a story controller, that controller alone decides and none of the rules
    // below apply.
    if (CYEWorldController.IsStoryMap && CYEWorldController.Get().StoryMapController)
    {
      return CYEWorldController.Get().StoryMapController.CanEnterTile(fromTile, toTile, this);
    }

    // Staying on the same tile is always allowed, whoever owns it or stands on it.
    if (fromTile && fromTile == toTile)
    {
      return true;
    }

    bool canEnterTile = false;
    // A target tile that is not Enterable fails this block. A portal just used from fromTile, or
    // AlwaysCanMoveOnAllTiles, lets the squad in regardless of owners; otherwise either fromTile
    // or toTile must belong to this player or be neutral.
    if (toTile.Enterable)
    {
      if (AlwaysCanMoveOnAllTiles || (LastVisitedPortal && LastVisitedPortal.GetTile() == fromTile))
      {
        canEnterTile = true;
      }
      else if (fromTile.Player == Player || fromTile.Player == CYE_PLAYER.NEUTRAL)
      {
        canEnterTile = true;
      }
      else if (toTile.Player == Player || toTile.Player == CYE_PLAYER.NEUTRAL)
      {
        canEnterTile = true;
      }
    }

    // The neighbour rule runs only outside story maps, when moving from an enemy tile to an enemy
    // tile was refused above.
    if (!canEnterTile && !CYEWorldController.IsStoryMap)
    {
      // Просчёт, что можно перейти на свою клетку, если остор мог сам взять её. 
      if (CYEMainConfig.Get().GameplaySettings.CanMoveFromEnemyToEnemyTile)
      {
        // Checks the 3x3 block of tiles centred on toTile, toTile included, one unit away in x and
        // in y. Any Enterable tile owned by this player or neutral is enough. This block does not
        // check toTile.Enterable itself.
        for (int dx = -1; dx <= 1; dx++)
        {
          for (int dz = -1; dz <= 1; dz++)
          {
            Vector3 surroundingTile = toTile.transform.position + new Vector3(dx, dz, 0);
            CYETileController surroundingTileController = CYEWorldController.Get().GetTileControllerAt(surroundingTile);
            if (surroundingTileController && surroundingTileController.Enterable)
            {
              if (surroundingTileController.Player == Player || surroundingTileController.Player == CYE_PLAYER.NEUTRAL)
              {
                canEnterTile = true;
                // break exits only the inner loop; the outer loop keeps running, but canEnterTile
                // is already true and cannot be reset.
                break;
              }
            }
          }
        }
      }
    }

    if (!canEnterTile)
    {
      return false;
    }


    // Чекнем флажки игрока, если они есть, то надо проверить не больше ли 2 флагов на одном тайле. 
    // Flag > 2 
    List<CYESquadController> squadsOnTile = toTile.SquadsList;

    CYEBuildingController buildingOnTile = toTile.BuildingOnTile;

    bool hasEnemyOnTile = false;
    // First pass: one squad of any other player on the tile marks it as contested.
    for (int i = 0; i < squadsOnTile.Count; i++)
    {
      var squad = squadsOnTile[i];
      if (squad.Player != Player)
      {
        hasEnemyOnTile = true;
        break;
      }
    }

    bool hasNativeSquadOnTileAndSquadCanNotMorph = false;
    for (int i = 0; i < squadsOnTile.Count; i++)
    {
      var squad = squadsOnTile[i];
      // Second pass over this player's squads. A squad that cannot melee with its own side and has
      // a different type makes the result depend only on the upgrade building. That building must
      // be finished, have HelperSquadMorph and stand on a tile this player owns. If an enemy is
      // present, that squad is skipped and the loop moves on. Without the building the answer is
      // false.
      if (squad.Player == Player)
      {
        if (!squad.CanMeleeWithHis && squad.SquadType != SquadType)
        {
          if ((toTile.Player == Player && buildingOnTile && !buildingOnTile.Incomplete && buildingOnTile.HelperSquadMorph))
          // Join to upgrade
          {
            if (hasEnemyOnTile)
            {
              continue;
            }
            return true;
          }

          return false;
        }
        else
        {
          // Despite its name, this flag is set when a same-player squad is found that can merge
          // with this one: it has the same type or can melee with its own side.
          hasNativeSquadOnTileAndSquadCanNotMorph = true;
        }
      }
    }

    // Without such a squad, a tile that already holds two squads is full, e.g. two enemy squads.
    // One same-type friendly squad plus any number of others still lets this squad in.
    if (!hasNativeSquadOnTileAndSquadCanNotMorph && squadsOnTile.Count >= 2)
    {
      return false;
    }

    return true;
  }

  public bool NotifyUnderBoosting(CYESquadBooster newBoosterSquad)
  {
    // Remove is called again until it reports that no null entry is left, so all nulls are purged
    // before the duplicate check.
    while (BoostingSquads.Remove(null))
    {
    }

    bool boosted = false;
    foreach (var squad in BoostingSquads)
    {
      // The loop does not stop at the first match, but the result is the same.
      if (squad && squad == newBoosterSquad)
      {
        boosted = true;
      }
    }

    if (!boosted)
    {
      BoostingSquads.Add(newBoosterSquad);
    }

    // True only when the booster was newly registered; a repeat registration changes nothing and
    // returns false.
    return !boosted;
  }

  /// <summary>
  /// Уведомление отряда всяких план и магов
  /// что его может атпаковать снаряд. 
  /// </summary>	
  public bool NotifyUnderDistantAttack(CYESquadDistantAttacks newDistantSquad)
  {
    // Same purge-then-register pattern as NotifyUnderBoosting.
    while (AttackingDistantAttackSquads.Remove(null))
    {
    }

    bool attacked = false;
    foreach (var squad in AttackingDistantAttackSquads)
    {
      if (squad && squad == newDistantSquad)
      {
        attacked = true;
      }
    }
    if (!attacked)
    {
      AttackingDistantAttackSquads.Add(newDistantSquad);
    }

    // The attack flag and its counter are refreshed even when this attacker was already
    // registered; only the return value tells the two cases apart.
    NotifyUnderDistantAttack();

    return !attacked;
  }
  public void NotifyUnderDistantAttack()
  {
    // Each notify method below pairs a flag with a TicksSince counter and zeroes the counter on
    // every call, repeated calls included.
    TicksSinceLastIsAttackedFromDistant = 0;
    IsAttackedFromDistant = true;
  }
  public bool IsUnderDistantAttack()
  {
    return IsAttackedFromDistant;
  }
  public void NotifyUnderActiveDistantAttack()
  {
    TicksSinceLastIsAttackedFromActiveDistant = 0;
    IsAttackedFromActiveDistant = true;
  }
  public bool IsUnderActiveDistantAttack()
  {
    return IsAttackedFromActiveDistant;
  }

  public bool NotifyUnderBlockingDistantAttack(CYESquadDistantAttacks newDistantSquad)
  {
    // The blocking flag is set only for squads that can be blocked this way; the distant-attack
    // registration below happens either way.
    if (CanBeBlockedByDistantAttack)
    {
      TicksSinceLastBlockingDistantAttack = 0;
      IsBlockedByDistantAttack = true;
    }

    return NotifyUnderDistantAttack(newDistantSquad);
  }
  public void NotifyUnderBlockingDistantAttack()
  {
    if (CanBeBlockedByDistantAttack)
    {
      TicksSinceLastBlockingDistantAttack = 0;
      IsBlockedByDistantAttack = true;
    }

    NotifyUnderDistantAttack();
  }
  public bool IsUnderBlockingDistantAttack()
  {
    return IsBlockedByDistantAttack;
  }

  public void NotifyResourcesExtracting()
  {
    TicksSinceLastResourcesExtracting = 0;
    // People.Last.Value stands in for the whole squad: combat is switched on for everyone only
    // when the last person is not yet in combat. An empty list skips this but still sets the flag.
    if (People.Count > 0 && !People.Last.Value.InCombat)
    {
      SetCombatForAllPeople(true);
    }
    IsResourcesExtracting = true;
  }

  public void NotifyGoOnSide()
  {
    TicksSinceLastGoOnSide = 0;
    // MovedOnSide is reset only when the squad starts going to the side, not on every repeated
    // call.
    if (!IsGoOnSide)
    {
      MovedOnSide = false;
    }
    IsGoOnSide = true;
  }

  public void NotifyUnderBlocking()
  {
    TicksSinceLastBlocking = 0;
    IsBlocked = true;
  }

  public void NotifyAttackBlocking()
  {
    TicksSinceLastAttackBlocking = 0;
    // A real combat is ended through OnFinishCombat. Otherwise an ongoing combat state is dropped
    // directly by taking all people out of combat.
    if (IsThisRealCombat)
    {
      OnFinishCombat();
      IsThisRealCombat = false;
    }
    else
      if (IsDuringCombat)
    {
      SetCombatForAllPeople(false);
      DuringCombat = false;
    }
    IsAttackBlocked = true;
  }

  public void NotifyWaitForSquad()
  {
    TicksSinceLastWaitForSquad = 0;
    WaitForSquad = true;
  }
  public void NotifyWaitForSquadCount(float count)
  {
    // The squad waits only if it is weaker than the requested count, still has a path, and is in
    // neither melee nor distant combat. E.g. count 20 with PeopleHPSum 12 waits; in the else case
    // only WaitForSquadCount is cleared and WaitForSquad keeps its value.
    if (PeopleHPSum < count && Path.Count > 0 && !IsDuringCombat && !IsAttackedFromDistant)
    {
      TicksSinceLastWaitForSquad = 0;
      NotifyWaitForSquad();
      WaitForSquadCount = true;
    }
    else
    {
      WaitForSquadCount = false;
    }
  }
  public bool IsWaitingForSquad()
  {
    return WaitForSquad;
  }

  public bool IsUnderBlocking()
  {
    // Blocking from either source counts.
    return IsBlocked || IsBlockedByDistantAttack;
  }
  public void ResetBlocking()
  {
    // Clears only the direct block; a distant-attack block and waiting stay set.
    IsBlocked = false;
  }
  public void ResetAllBlockings()
  {
    ResetBlocking();
    IsBlockedByDistantAttack = false;
    // WaitForSquadCount is not reset here.
    WaitForSquad = false;
  }


  /// <summary>
  /// Keeps DestinationTile equal to the tile under the last waypoint of Path and keeps that tile's
  /// approaching-squad list in step. It handles four cases: the target changed, the path was
  /// emptied, a first destination appeared, or nothing changed.
  /// </summary>
  private void RefreshDestinationTile()
  {
    if (DestinationTile)
    {
      if (Path.Count > 0)
      {
        Vector3 destTilePos = (Vector3)(Path[Path.Count - 1]);
        var newDestTile = CYEWorldController.Get().GetTileControllerAt(destTilePos);

        // An unresolvable target only logs a warning and keeps the previous destination
        // registered.
        if (newDestTile == null)
        {
          Debug.LogWarning("destTile == null");
        }
        else if (newDestTile != DestinationTile)
        {
          DestinationTile.RemoveApproachingSquad(this);
          newDestTile.AddApproachingSquad(this);
          DestinationTile = newDestTile;
        }
      }
      else
      {
        // An emptied path unregisters this squad from its old destination.
        DestinationTile.RemoveApproachingSquad(this);
        DestinationTile = null;
      }
    }
    else
    {
      // With no destination yet, the tile under the last waypoint is registered directly.
      if (Path.Count > 0)
      {
        Vector3 destTilePos = (Vector3)(Path[Path.Count - 1]);
        var newDestTile = CYEWorldController.Get().GetTileControllerAt(destTilePos);
        newDestTile.AddApproachingSquad(this);
        DestinationTile = newDestTile;
      }
    }
  }

  public void PlayPersonDieSound()
  {
    // Once WasInThisFramePlayedDieSound is set, further calls play nothing until it is cleared
    // elsewhere; squads that can melee with their own side never play it.
    if (!WasInThisFramePlayedDieSound && !CanMeleeWithHis)
    {
      CYESoundManager.Get().SpawnRandomSound(CYEMainConfig.Get().AudioSettings.SquadPersonDeathSounds, transform.position);
      WasInThisFramePlayedDieSound = true;
      WasInThisFramePlayedDieSoundTicks = 0;
    }
  }

  private void TickMeleeAttackSound()
  {
    bool shouldBeersThisSound = true;
    //Fix плюшевого тигра на сшибку (не играть звуки мили атаки, если у врага только флаг).
    float forceRatioInCombat = 0;
    if (DuringCombat)
    {
      forceRatioInCombat = GetForceRatioInCombat();
    }

    // The clash sound plays only in combat with a positive force ratio, or with a ratio of exactly
    // 0 for PLAYER1. Any other case fades out the current clip.
    if (DuringCombat && ((forceRatioInCombat > 0) || (forceRatioInCombat == 0 && Player == CYE_PLAYER.PLAYER1)))
    {
      shouldBeersThisSound = true;
    }
    else
    {
      shouldBeersThisSound = false;
      FinishMeleeAttackSound();
    }
    //FIX END

    if (shouldBeersThisSound)
    {
      // A new clip is considered only when no clash sound exists or the current one is already
      // fading out.
      if (!MeleeAttackSoundObject || MeleeAttackSoundObject.GetComponent<CYESoundObject>().doFadeOut)
      {
        if (MeleeAttackSoundTimer > 0)
        {
          MeleeAttackSoundTimer -= Time.deltaTime;
        }

        if (MeleeAttackSoundTimer <= 0 && MeleeAttackSounds.Length > 0)
        {
          LastMeleeAttackSound = MeleeAttackSounds[UnityEngine.Random.Range(0, MeleeAttackSounds.Length)];
          // The timer is set to the clip length minus one frame, so the next random clip is picked
          // once the previous one has run out.
          MeleeAttackSoundTimer = LastMeleeAttackSound.length - Time.deltaTime;
          MeleeAttackSoundObject = CYESoundManager.Get().SpawnSound(LastMeleeAttackSound, transform.position,
            VolumeMultiplyForMeleeAttackSound, true, true, 1f);

          // The begin-melee voice line plays once, as WasBeginMeleeAttackVoiceStart stays set
          // after it.
          if (CurrentVoiceSet != null && !WasBeginMeleeAttackVoiceStart && !IsNoneSimpleton)
          {
            SpawnVoice(CurrentVoiceSet.BeginMeleeAttack, transform.position);
            WasBeginMeleeAttackVoiceStart = true;
          }

          if (MeleeAttackSoundObject)
          {
            // The clip is stored on the AudioSource so that FinishMeleeAttackSound can recognise
            // this object as the current clash sound.
            MeleeAttackSoundObject.GetComponent<AudioSource>().clip = LastMeleeAttackSound;
          }
        }
      }
    }

    if (MeleeAttackSoundObject && !CYEMainConfig.Get().AudioSettings.SameVolumeAndMinDistanceForAllSounds)
    {
      // Hearing distance grows with squad size: factor = 0.2 + 0.8 * (HP / cap). A cap of 50 with
      // 25 HP gives 0.6 × DefaultMinDistance; HP above the cap gives more than 1, since nothing
      // clamps it.
      MeleeAttackSoundObject.GetComponent<CYESoundObject>().TargetMinDistance =
        CYEMainConfig.Get().AudioSettings.DefaultMinDistance *
        (0.2f + 0.8f * ((InactivePeopleHPSumValue + PeopleHPSumValue) / CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad));
    }
  }

  public void PlayAttackOrderSound()
  {
    // Order sounds play for PLAYER1 or PLAYER2 only when that side has a human army controller;
    // any other player value always plays them.
    if (Player == CYE_PLAYER.PLAYER1)
    {
      if (!CYEWorldController.Get().IsHumanArmyControllerForPlayer1)
      {
        return;
      }
    }
    else if (Player == CYE_PLAYER.PLAYER2)
    {
      if (!CYEWorldController.Get().IsHumanArmyControllerForPlayer2)
      {
        return;
      }
    }

    CYESoundManager.Get().SpawnRandomSound(AttackOrderSounds, transform.position);

    if (CurrentVoiceSet != null)
    {
      SpawnVoice(CurrentVoiceSet.AttackOrder, transform.position);
    }
  }

  private void FinishMeleeAttackSound()
  {
    // Fades out only if the object still holds the last clash clip. Speed 10 is faster than the 4
    // used for voice lines.
    if (MeleeAttackSoundObject && MeleeAttackSoundObject.GetComponent<AudioSource>().clip == LastMeleeAttackSound)
    {
      MeleeAttackSoundTimer = 0;
      if (MeleeAttackSoundObject.GetComponent<CYESoundObject>())
      {
        MeleeAttackSoundObject.GetComponent<CYESoundObject>().doFadeOut = true;
        MeleeAttackSoundObject.GetComponent<CYESoundObject>().FadeOutSpeed = 10f;
      }
    }
  }

  public void PlayMoveOrderSound()
  {
    if (Player == CYE_PLAYER.PLAYER1)
    {
      if (!CYEWorldController.Get().IsHumanArmyControllerForPlayer1)
      {
        return;
      }
    }
    else if (Player == CYE_PLAYER.PLAYER2)
    {
      if (!CYEWorldController.Get().IsHumanArmyControllerForPlayer2)
      {
        return;
      }
    }

    CYESoundManager.Get().SpawnRandomSound(MoveOrderSounds, transform.position);

    if (CurrentVoiceSet != null)
    {
      SpawnVoice(CurrentVoiceSet.MoveOrder, transform.position);
    }
  }

  public void PlayRecruitmentVO()
  {
    if (CurrentVoiceSet != null)
    {
      SpawnVoice(CurrentVoiceSet.Recruitment, transform.position);
    }
  }
  public void PlayBuildingCaptureVO()
  {
    if (CurrentVoiceSet != null)
    {
      SpawnVoice(CurrentVoiceSet.BuildingCapture, transform.position);
    }
  }
  public void PlayDieSquadVO()
  {
    if (CurrentVoiceSet != null)
    {
      SpawnVoice(CurrentVoiceSet.DieSquad, transform.position);
    }
  }
  public void PlayUnitTakeOverVO()
  {
    if (CurrentVoiceSet != null)
    {
      SpawnVoice(CurrentVoiceSet.UnitTakeOver, transform.position);
    }
  }
  public void PlayBeginCooldownVO()
  {
    // Skipped while a begin-cooldown line is still held, so it is not replayed.
    if (CurrentVoiceSet != null && BeginCooldownVO == null)
    {
      GameObject resGO = SpawnVoice(CurrentVoiceSet.BeginCooldown, transform.position);
      if (resGO)
      {
        BeginCooldownVO = resGO.GetComponent<CYESoundObject>();
      }
    }
  }
  public void PlayCooldownVO()
  {
    // The looping cooldown line waits until the begin-cooldown line has been released and
    // BeginCooldownVO is null.
    if (CurrentVoiceSet != null && BeginCooldownVO == null && CooldownVO == null)
    {
      GameObject resGO = SpawnVoice(CurrentVoiceSet.Cooldown, transform.position, 1f, true, (CurrentVoiceSet.Cooldown.Length == 1), 0.2f);
      if (resGO)
      {
        CooldownVO = resGO.GetComponent<CYESoundObject>();
      }
    }
  }
  public void StopCooldownVO()
  {
    // The handle is cleared even when no object remains, so the next Play call can spawn a new
    // line.
    if (CooldownVO)
    {
      CooldownVO.doFadeOut = true;
      CooldownVO.FadeOutSpeed = 4.0f;
    }
    CooldownVO = null;
  }
  public void PlayBoostingVO()
  {
    if (CurrentVoiceSet != null && BoostingVO == null)
    {
      GameObject resGO = SpawnVoice(CurrentVoiceSet.Boosting, transform.position, 1f, true, (CurrentVoiceSet.Boosting.Length == 1), 0.2f);
      if (resGO)
      {
        BoostingVO = resGO.GetComponent<CYESoundObject>();
      }
    }
  }
  public void StopBoostingVO()
  {
    if (BoostingVO)
    {
      BoostingVO.doFadeOut = true;
      BoostingVO.FadeOutSpeed = 4.0f;
    }
    BoostingVO = null;
  }
  public void PlayWorkingVO()
  {
    if (CurrentVoiceSet != null && WorkingVO == null)
    {
      GameObject resGO = SpawnVoice(CurrentVoiceSet.Working, transform.position, 1f, true, (CurrentVoiceSet.Working.Length == 1), 0.2f);
      if (resGO)
      {
        WorkingVO = resGO.GetComponent<CYESoundObject>();
      }
    }
  }
  public void StopWorkingVO()
  {
    if (WorkingVO)
    {
      WorkingVO.doFadeOut = true;
      WorkingVO.FadeOutSpeed = 4.0f;
    }
    WorkingVO = null;
  }
  public void PlayTileMorphingVO()
  {
    if (CurrentVoiceSet != null && TileMorphingVO == null)
    {
      GameObject resGO = SpawnVoice(CurrentVoiceSet.TileMorphing, transform.position, 1f, true, (CurrentVoiceSet.TileMorphing.Length == 1), 0.2f);
      if (resGO)
      {
        TileMorphingVO = resGO.GetComponent<CYESoundObject>();
      }
    }
  }
  public void StopTileMorphingVO()
  {
    if (TileMorphingVO)
    {
      TileMorphingVO.doFadeOut = true;
      TileMorphingVO.FadeOutSpeed = 4.0f;
    }
    TileMorphingVO = null;
  }
  public void PlayHagglingVO()
  {
    // Haggling has a cooldown: TimerToNextPlayHagglingVO must be at or below zero, and it is
    // re-armed to TimeToNextPlayHagglingVO each time a line is attempted.
    if (CurrentVoiceSet != null && HagglingVO == null && TimerToNextPlayHagglingVO <= 0)
    {
      TimerToNextPlayHagglingVO = TimeToNextPlayHagglingVO;
      GameObject resGO = SpawnVoice(CurrentVoiceSet.Haggling, transform.position);
      if (resGO)
      {
        HagglingVO = resGO.GetComponent<CYESoundObject>();
      }
    }
  }
  public void StopHagglingVO()
  {
    if (HagglingVO)
    {
      HagglingVO.doFadeOut = true;
      HagglingVO.FadeOutSpeed = 4.0f;
    }
    HagglingVO = null;
  }
  public void PlayMeleeAttackVO()
  {
    if (CurrentVoiceSet != null && MeleeAttackVO == null && TimerToNextPlayMeleeAttackVO <= 0)
    {
      // Re-armed before spawning, so the cooldown starts even if SpawnVoice returns nothing.
      TimerToNextPlayMeleeAttackVO = TimeToNextPlayMeleeAttackVO;
      GameObject resGO = SpawnVoice(CurrentVoiceSet.MeleeAttack, transform.position, 1f, true, (CurrentVoiceSet.MeleeAttack.Length == 1), 0.2f);
      if (resGO)
      {
        MeleeAttackVO = resGO.GetComponent<CYESoundObject>();
      }
    }
  }
  public void StopMeleeAttackVO()
  {
    if (MeleeAttackVO)
    {
      MeleeAttackVO.doFadeOut = true;
      MeleeAttackVO.FadeOutSpeed = 4.0f;
    }
    MeleeAttackVO = null;
  }
  public void PlayDistantAttackVO()
  {
    if (CurrentVoiceSet != null && DistantAttackVO == null)
    {
      GameObject resGO = SpawnVoice(CurrentVoiceSet.DistantAttack, transform.position, 1f, true, (CurrentVoiceSet.DistantAttack.Length == 1), 0.2f);
      if (resGO)
      {
        DistantAttackVO = resGO.GetComponent<CYESoundObject>();
      }
    }
  }
  public void StopDistantAttackVO()
  {
    if (DistantAttackVO)
    {
      DistantAttackVO.doFadeOut = true;
      DistantAttackVO.FadeOutSpeed = 4.0f;
    }
    DistantAttackVO = null;
  }

  private void RemoveMoveSound()
  {
    // A sound with CYESoundObject fades out at speed 6; any other object is destroyed at once. The
    // handle is cleared in both cases.
    if (MovementSoundObject)
    {
      CYESoundObject cyeSound = MovementSoundObject.GetComponent<CYESoundObject>();
      if (cyeSound)
      {
        cyeSound.doFadeOut = true;
        cyeSound.FadeOutSpeed = 6.0f;
      }
      else
      {
        Destroy(MovementSoundObject);
      }
    }
    MovementSoundObject = null;
  }

  private void UpdateMovementSound()
  {
    // Without a prefab or any movement clips, the movement sound is never managed, not even
    // removed.
    if (!MovementSoundObjectPrefab)
    {
      return;
    }
    if (MovementSounds.Length <= 0)
    {
      return;
    }

    bool shouldLoadNewSound = false;
    AudioSource currentMovementAudioSource = null;
    // -1 means there is no playback position to carry over to a replacement clip.
    float currentMovementAudioTime = -1f;
    if (MovementSoundObject)
    {
      currentMovementAudioSource = MovementSoundObject.GetComponent<AudioSource>();
      if (currentMovementAudioSource)
      {
        currentMovementAudioTime = currentMovementAudioSource.time;
      }
    }


    // The loop depends on inactive people's HP only; with none, the sound is removed.
    if (InactivePeopleHPSumValue > 0)
    {
      // Проверяем, не болото ли под ногами.
      bool needToRemoveSoundByConditionOrNotExist = false;
      bool forceOnIsSwampSoundFalse = false;
      // The tile under the average inactive position decides between a swamp loop and the normal
      // loops, but only when swamp clips are configured.
      CYETileController tileUnderInactiveAvargeSquad = CYEWorldController.Get().GetTileControllerAt(AvargeInactivePeoplePosition);
      if (tileUnderInactiveAvargeSquad && CYEMainConfig.Get().AudioSettings.MovementInSwampSounds.Length > 0)
      {
        bool soundIsSwampSound = false;
        if (tileUnderInactiveAvargeSquad.IsSwamp)
        {
          forceOnIsSwampSoundFalse = true;
        }
        if (MovementSoundObject)
        {
          CYESoundObject currentPlayedSoundInCYESoundObject = MovementSoundObject.GetComponent<CYESoundObject>();
          if (currentPlayedSoundInCYESoundObject && currentPlayedSoundInCYESoundObject.GetAudioSource())
          {
            for (int i = 0; i < CYEMainConfig.Get().AudioSettings.MovementInSwampSounds.Length; i++)
            {
              if (currentPlayedSoundInCYESoundObject.GetAudioSource().clip != null &&
                  currentPlayedSoundInCYESoundObject.GetAudioSource().clip ==
                  CYEMainConfig.Get().AudioSettings.MovementInSwampSounds[i])
              {
                soundIsSwampSound = true;
                break;
              }
            }
            // A swamp tile with a non-swamp clip, or the reverse, drops the current sound so the
            // right kind is spawned below.
            if ((tileUnderInactiveAvargeSquad.IsSwamp && !soundIsSwampSound) || (!tileUnderInactiveAvargeSquad.IsSwamp && soundIsSwampSound))
            {
              RemoveMoveSound();
            }
          }
        }
        // With no sound object left, including one removed just above, playback restarts from the
        // beginning instead of resuming.
        if (!MovementSoundObject || (soundIsSwampSound && !tileUnderInactiveAvargeSquad.IsSwamp))
        {
          // forced reload
          needToRemoveSoundByConditionOrNotExist = true;
          currentMovementAudioTime = -1f;
          // forced reload END
        }
      }

      // Runs when there is no sound, the inactive HP changed, or a reload was forced. A change
      // within the same band keeps the current sound, and the stored previous value is updated
      // only when a sound is spawned.
      if (!MovementSoundObject || (PrevInactivePeopleHPSumValueForMovement != InactivePeopleHPSumValue) || needToRemoveSoundByConditionOrNotExist)
      {
        if (!MovementSoundObject && needToRemoveSoundByConditionOrNotExist && forceOnIsSwampSoundFalse)
        {
          shouldLoadNewSound = true;
          // The swamp loop uses its first clip. Its volume factor 0.75 + 0.25 × HP/15 is not
          // clamped, so HP above 15 makes it louder than 1.
          MovementSoundObject = CYESoundManager.Get().SpawnSound(CYEMainConfig.Get().AudioSettings.MovementInSwampSounds[0],
            AvargePeoplePosition, (VolumeMultiplyForMovementSound * (0.75f + 0.25f * (InactivePeopleHPSumValue / 15f))), true, true, 0.2f);
        }
        else if (InactivePeopleHPSumValue <= 15 && MovementSounds.Length > 0)
        {
          // A negative previous value counts as outside this band, so a first sound replaces
          // anything still playing.
          if (PrevInactivePeopleHPSumValueForMovement < 0 || PrevInactivePeopleHPSumValueForMovement > 15)
          {
            RemoveMoveSound();
          }
          if (MovementSoundObject == null)
          {
            shouldLoadNewSound = true;
            MovementSoundObject = CYESoundManager.Get().SpawnSound(MovementSounds[0],
              AvargePeoplePosition, (VolumeMultiplyForMovementSound * (0.75f + 0.25f * (InactivePeopleHPSumValue / 15f))), true, true, 0.2f);
          }
        }
        else if (InactivePeopleHPSumValue <= 35 && MovementSounds.Length > 1)
        {
          if (PrevInactivePeopleHPSumValueForMovement <= 15 || PrevInactivePeopleHPSumValueForMovement > 35)
          {
            RemoveMoveSound();
          }
          if (MovementSoundObject == null)
          {
            shouldLoadNewSound = true;
            MovementSoundObject = CYESoundManager.Get().SpawnSound(MovementSounds[1],
              AvargePeoplePosition, (VolumeMultiplyForMovementSound * (0.75f + 0.25f * ((InactivePeopleHPSumValue - 15) / 20f))), true, true, 0.2f);
          }
        }
        else if (InactivePeopleHPSumValue > 35 && MovementSounds.Length > 2)
        {
          if (PrevInactivePeopleHPSumValueForMovement <= 35)
          {
            RemoveMoveSound();
          }
          if (MovementSoundObject == null)
          {
            shouldLoadNewSound = true;
            MovementSoundObject = CYESoundManager.Get().SpawnSound(MovementSounds[2],
              AvargePeoplePosition, (VolumeMultiplyForMovementSound * (0.75f + 0.25f * ((InactivePeopleHPSumValue - 35) / 15f))), true, true, 0.2f);
          }
        }

        if (shouldLoadNewSound)
        {
          PrevInactivePeopleHPSumValueForMovement = InactivePeopleHPSumValue;
        }
      }
    }
    else
    {
      RemoveMoveSound();
    }

    if (MovementSoundObject)
    {
      MovementSoundObject.transform.position = AvargePeoplePosition;
    }

    // When one loop replaced another, the new clip continues from the old clip's position, clamped
    // to the new clip's length, so the step does not restart audibly.
    if (shouldLoadNewSound && currentMovementAudioTime >= 0f && MovementSoundObject)
    {
      AudioSource currentMovementAudioSourceNew = MovementSoundObject.GetComponent<AudioSource>();
      if (currentMovementAudioSourceNew)
      {
        currentMovementAudioSourceNew.time = Mathf.Clamp(currentMovementAudioTime, 0.0f, currentMovementAudioSourceNew.clip.length);
      }
    }
  }

  private void PlayKillSquadSound()
  {
    PlayDieSquadVO();
  }

  /// <summary>
  /// Захват босса, если он есть, - данным игроком.
  /// </summary>
  /// <param name="newPlayer">Новый игрок, захвативший флажок со стартовой заставой.</param>
  public void TakeOverBoss(CYE_PLAYER newPlayer)
  {
    Debug.Log("TakeOverBoss by " + newPlayer);
    var oldPlayer = Player;
    // The owner is switched and movement stopped, whether or not the owner changed.
    SetPlayer(newPlayer);
    StopMovement();
    // On a real change of owner, distant combat is turned off and the distant-attack target is
    // cleared so the squad does not keep a target chosen under the old owner.
    if (oldPlayer != newPlayer)
    {
      SetDistantCombat(false);
      var distantSquad = GetActiveDistantAttacks();
      if (distantSquad)
      {
        distantSquad.CurrentTargetSquad = null;
      }
    }

    MovedOnSide = false;
  }

  public CYEUpgradeData GetUpgradeData()
  {
    // The upgrade data is cached and fetched again only when it is missing or when the player or
    // squad type differs from the one it was fetched for.
    if (MyUpgradeData == null || LastPlayerForUpgradeData != Player || !LastSquadTypeForUpgradeData.Equals(SquadType))
    {
      MyUpgradeData = CYEUpgradeSquadsController.Get().GetCurrentDataForSquad(SquadType, Player);
      LastPlayerForUpgradeData = Player;
      LastSquadTypeForUpgradeData = SquadType;
    }
    return MyUpgradeData;
  }

  public bool IsDuringMovement
  {
    get
    {
      return DuringMovement;
    }
  }

  public void SetDuringMovement()
  {
    DuringMovement = true;
  }

  public void SetDuringMovement(bool value)
  {
    DuringMovement = value;
  }

  public ArrayList MovementPath
  {
    get
    {
      // Returns the live Path list itself, so changes made by callers affect this squad's
      // movement.
      return Path;
    }
  }

  public float PeopleHPSumValue
  {
    get
    {
      return PeopleHPSum;
    }
  }

  public float InactivePeopleHPSumValue
  {
    get
    {
      return InactivePeopleHPSum;
    }
  }

  public float ActiveCount
  {
    get
    {
      // Rounds the fractional HP sum up, e.g. 12.3 gives 13.
      return Mathf.Ceil(PeopleHPSum);
    }
  }

  public bool IsDuringCombat
  {
    get
    {
      return DuringCombat;
    }
  }

  public bool IsKilled
  {
    get
    {
      return Killed;
    }
  }
}
