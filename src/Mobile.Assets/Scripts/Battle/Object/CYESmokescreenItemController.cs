/*
 * Blocks the tile under a smokescreen item for a limited time, moves squads standing on it to
 * neighbouring tiles, and restores the tile's enterable flag when the item goes away. Start snaps
 * the item to its tile and records the tile's enterable value. If an earlier smokescreen already
 * sits there, Start takes that item's recorded value instead, then marks the tile blocked. On the
 * master client, or with no network army controller, Update evicts squads and folds a second
 * smokescreen of the same owner into the first by giving it this one's remaining time. It then
 * ticks the timer. DestroySmokescreenItem informs the network controller unless the request came
 * from the network, and OnDestroy puts the tile's flag back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CYESmokescreenItemController : MonoBehaviour
{
    /// <summary>
    /// Elapsed seconds. The item expires when this reaches OperatingTime, and a merging smokescreen
    /// can lower it to extend the lifetime.
    /// </summary>
    [HideInInspector]
    public float OperatingCounter;

    CYETileController ConnectedTile;
    /// <summary>
    /// The tile's enterable flag from before any smokescreen blocked it, written back in OnDestroy.
    /// </summary>
    bool PrevIsEnterable = true;
    /// <summary>
    /// Set as destruction begins, so another smokescreen on the same tile does not merge into one
    /// that is already going away.
    /// </summary>
    bool IsDestroying;
    
    /// <summary>
    /// Makes Start's placement run only once; other smokescreens check it to know this one has
    /// already recorded the tile's original flag.
    /// </summary>
    [HideInInspector]
    public bool wasFirstIni;

    public GameObject SmokescreenItemEffect;
    GameObject SmokescreenItemEffectObject;

    TextMesh[] TextElements;

    [HideInInspector]
    public CYEItem HelperItem;

    /// <summary>
    /// Lifetime in seconds. Zero or less means the item never expires by time and its texts are not
    /// updated.
    /// </summary>
    public float OperatingTime = 10.0f;

    //---------------------------------------------------------------------
    
    void Awake()
    {

        HelperItem = gameObject.GetComponent<CYEItem>();

    }
    
    void Start()
    {
        if (!wasFirstIni)
        {
            // Snapping first makes the tile lookup, the item lookup and StartPos all use the
            // tile's exact position.
            gameObject.transform.position = CYEWorldController.Get().SnapToEveryTile(gameObject.transform.position);

            if (HelperItem)
            {
                HelperItem.StartPos = HelperItem.DestPos = gameObject.transform.position;
            }

            ConnectedTile = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);

            PrevIsEnterable = ConnectedTile.Enterable;
            List<CYEItem> TileItems = CYEWorldController.Get().GetItemsAt(gameObject.transform.position);
            if (TileItems != null)
            {
                foreach (CYEItem TileItem in TileItems)
                {
                    CYESmokescreenItemController TileSmokescreenItem = TileItem.GetComponent<CYESmokescreenItemController>();
                    // If another smokescreen already placed on this tile exists, the tile is
                    // already blocked, so its stored original flag is copied. Without this, the
                    // later item would record false and restore a blocked tile when destroyed.
                    if (TileSmokescreenItem != null && TileSmokescreenItem != this && TileSmokescreenItem.wasFirstIni && TileSmokescreenItem.ConnectedTile == ConnectedTile)
                    {
                        PrevIsEnterable = TileSmokescreenItem.PrevIsEnterable;
                        break;
                    }
                }
            }
            ConnectedTile.Enterable = false;

            // Parenting to the tile keeps the item in the tile's hierarchy, while LateUpdate still
            // pins its world position to StartPos.
            transform.SetParent(ConnectedTile.gameObject.transform);

            if (SmokescreenItemEffect)
            {
                SmokescreenItemEffectObject = Instantiate(SmokescreenItemEffect,gameObject.transform.position, gameObject.transform.rotation) as GameObject;
                SmokescreenItemEffectObject.transform.parent = gameObject.transform;
            }

            wasFirstIni = true;
        }

        UpdateVis();
    }

    //--------------------------------------------------------------------

    void Update()
    {
        // Only the master client, or a game with no network army controller, moves squads and runs
        // the timer; other clients keep the tile blocked and refresh texts.
        bool MasterLevel = true;

        if (CYENetArmyController.Get() && !PhotonNetwork.isMasterClient)
        {
            MasterLevel = false;
        }

        CYETileController CheckTile = null;

        CheckTile = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);

        bool isAnySquadSupposeToMove = false;

        // Set every frame on every client, so the tile stays blocked for as long as the item
        // exists.
        CheckTile.Enterable = false;

        if (MasterLevel)
        {
            if (ConnectedTile && CheckTile.SquadsList.Count >= 1)
            {
                // Walks backwards so the remaining indices stay valid if moving a squad removes it
                // from this list.
                for (int i = CheckTile.SquadsList.Count - 1; i >= 0; i--)
                {
                    CYESquadController Squad = CheckTile.SquadsList[i];

                    if (Squad && (Squad.People.Count + Squad.InactivePeople.Count) > 0)
                    {
                        bool SquadIsDone = false;

                        // The squad's active plus inactive HP is the amount passed to
                        // StartMovement and the amount checked against merge limits.
                        float FullHPSquad = Squad.InactivePeopleHPSumValue + Squad.PeopleHPSumValue;

                        if (Squad.PreviousTile && Squad.PreviousTile != Squad.SquadTile && Squad.PreviousTile.Enterable)
                        {

                            // The first choice is to step back to the previous tile. It is
                            // accepted if empty, or if enterable from here with its first squad
                            // plus this one within PeopleCapPerSquad. Example with a cap of 20: a
                            // squad of 12 there plus 9 moving gives 21, which is refused. The
                            // squad is done only if nobody is left behind after the move.
                            if (Squad.PreviousTile.SquadsList.Count <= 0 || (Squad.CanEnterTile(Squad.SquadTile.transform.position, Squad.PreviousTile.transform.position) && (Squad.PreviousTile.SquadsList[0] && (Squad.PreviousTile.SquadsList[0].PeopleHPSumValue + Squad.PreviousTile.SquadsList[0].InactivePeopleHPSumValue + FullHPSquad) <= CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad)))
                            {

                                Squad.ResetAllBlockings();
                                Squad.StartMovement(Squad.PreviousTile.transform.position, FullHPSquad, true);

                                if (Squad.People.Count == 0 && Squad.InactivePeople.Count == 0)
                                {
                                    SquadIsDone = true;
                                }
                            }
                        }

                        if (SquadIsDone == false)
                        {
                            CYE_PLAYER SearchingForPlayer = Squad.Player;

                            // Up to three passes over the eight neighbours, each changing which
                            // tiles qualify. Pass 0 takes only tiles of the squad's own player,
                            // pass 1 any tile, and pass 2 only tiles whose player is NONE. The
                            // loop ends when the squad is done or after pass 2.
                            for (int k = 0; SquadIsDone == false; k++)
                            {

                                List<CYETileController> FreeTiles = null;

                                for (int x = -1; x <= 1; ++x)
                                {
                                    for (int y = -1; y <= 1; ++y)
                                    {
                                        if (x == 0 && y == 0)
                                        {
                                            continue;
                                        }

                                        Vector3 DestinationTile = Squad.transform.position + new Vector3(x, y, 0);
                                        CYETileController TempTile = CYEWorldController.Get().GetTileControllerAt(DestinationTile);

                                        if (TempTile)
                                        {

                                            if (TempTile != Squad.SquadTile && TempTile.Enterable)
                                            {

                                                if ((TempTile.Player == SearchingForPlayer || k == 1 || (k > 2 && (TempTile.Player == CYE_PLAYER.NONE || TempTile.Player == CYE_PLAYER.NEUTRAL))))//allow neutral
                                                {
                                                    CYESquadController TargetTileSquadPlayer = TempTile.GetFirstSquadByPlayer(Squad.Player);
                                                    CYESquadController TargetTileSquadEnemy = TempTile.GetFirstSquadByPlayerOtherThen(Squad.Player);

                                                    // A neighbour qualifies if it is empty, or if it is
                                                    // enterable, has squads, and meets one of two
                                                    // conditions. From pass 1 on, it may hold only enemy
                                                    // squads; or it holds a friendly squad of the same
                                                    // type whose HP, plus this squad's, fits
                                                    // PeopleCapPerSquad.
                                                    if (TempTile.SquadsList.Count <= 0 || (Squad.CanEnterTile(Squad.SquadTile.transform.position, TempTile.transform.position) && (TargetTileSquadPlayer || TargetTileSquadEnemy) && ((k >= 1 && TargetTileSquadEnemy && !TargetTileSquadPlayer) || (TargetTileSquadPlayer && TargetTileSquadPlayer.SquadType == Squad.SquadType && (TargetTileSquadPlayer.PeopleHPSumValue + TempTile.SquadsList[0].InactivePeopleHPSumValue + FullHPSquad) <= CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad))))
                                                    {

                                                        if (FreeTiles == null)
                                                        {
                                                            FreeTiles = new List<CYETileController>();
                                                        }

                                                        FreeTiles.Add(TempTile);
                                                    }
                                                }

                                            }

                                        }
                                    }

                                }

                                if (FreeTiles != null && FreeTiles.Count > 0)
                                {
                                    bool wasPage = false;

                                    for (;;)
                                    {

                                        // Chooses the candidate closest to where the squad came
                                        // from. With no previous tile, it uses a point one unit
                                        // behind the squad: to the left for PLAYER1, to the right
                                        // for PLAYER2.
                                        float FullRange = 99999.0f;
                                        CYETileController MinRangeTile = null;

                                        Vector3 SquadPrevPos = Squad.transform.position;

                                        if (Squad.PreviousTile)
                                        {
                                            SquadPrevPos = Squad.PreviousTile.transform.position;
                                        }
                                        else if (Squad.Player == CYE_PLAYER.PLAYER1)
                                        {
                                            SquadPrevPos = Squad.transform.position + new Vector3(-1.0f, 0.0f, 0.0f);
                                        }
                                        else if (Squad.Player == CYE_PLAYER.PLAYER2)
                                        {
                                            SquadPrevPos = Squad.transform.position + new Vector3(1.0f, 0.0f, 0.0f);
                                        }

                                        for (int i2 = FreeTiles.Count - 1; i2 >= 0; i2--)
                                        {
                                            float sqrDistToMe = (FreeTiles[i2].transform.position - SquadPrevPos).magnitude;
                                            if (sqrDistToMe < FullRange)
                                            {
                                                FullRange = sqrDistToMe;
                                                MinRangeTile = FreeTiles[i2];
                                            }
                                        }

                                        if (MinRangeTile)
                                        {
                                            Squad.ResetAllBlockings();
                                            Squad.StartMovement(MinRangeTile.transform.position, FullHPSquad, true);

                                            if (Squad.People.Count == 0 && Squad.InactivePeople.Count == 0)
                                            {
                                                SquadIsDone = true;
                                            }
                                            else if (SquadIsDone == false && !wasPage)
                                            {
                                                // If people remain after moving to the nearest tile,
                                                // that tile is dropped and the loop runs once more
                                                // for the next nearest. wasPage allows only this
                                                // single retry before moving on to the next pass.
                                                FreeTiles.Remove(MinRangeTile);
                                                wasPage = true;
                                                continue;
                                            }
                                        }
                                        
                                        break;
                                    }
                                }

                                // After an unsuccessful pass, pass 0 switches the filter to the
                                // opposing player, pass 1 to NONE, and pass 2 ends the search.
                                if (SquadIsDone == false)
                                {
                                    if (k >= 2)
                                    {
                                        break;
                                    }
                                    else if (k >= 1)
                                    {
                                        SearchingForPlayer = CYE_PLAYER.NONE;
                                    }
                                    else
                                    {
                                        if (SearchingForPlayer == CYE_PLAYER.PLAYER1)
                                        {
                                            SearchingForPlayer = CYE_PLAYER.PLAYER2;
                                        }
                                        else if (SearchingForPlayer == CYE_PLAYER.PLAYER2)
                                        {
                                            SearchingForPlayer = CYE_PLAYER.PLAYER1;
                                        }
                                        else
                                        {
                                            SearchingForPlayer = CYE_PLAYER.NONE;
                                        }
                                    }
                                }

                            }
                        }

                        // Squads that could not fully leave, or whose tile is still this one, get
                        // all three blocking notifications.
                        if (SquadIsDone == false || Squad.SquadTile == ConnectedTile)
                        {
                            Squad.NotifyUnderBlocking();
                            Squad.NotifyAttackBlocking();
                            Squad.NotifyGoOnSide();
                        }
                        
                    }

                }
            }
        }

        UpdateVis();

        if (MasterLevel)
        {
            if (ConnectedTile)
            {
                List<CYEItem> NearItems = CYEWorldController.Get().GetItemsAt(transform.position);
                if (NearItems!= null)
                {
                    foreach (CYEItem Item in NearItems)
                    {
                        CYESmokescreenItemController OtherSmokescreenItem = Item.GetComponent<CYESmokescreenItemController>();
						// A second smokescreen of the same owner on the same tile hands its
						// remaining time to the other one and removes itself.
						if (OtherSmokescreenItem != null && OtherSmokescreenItem != this  && !OtherSmokescreenItem.IsDestroying && OtherSmokescreenItem.HelperItem.OwnerPlayer == HelperItem.OwnerPlayer && ConnectedTile == OtherSmokescreenItem.ConnectedTile)
                        {
                            if (OperatingTime > 0.0f)
                            {
                                // Lowers the other item's counter by this item's remaining time.
                                // Example: this one has 10 seconds with 4 elapsed, leaving 6. The
                                // other, also 10 seconds with 7 elapsed, drops to 1 and so has 9
                                // seconds left.
                                OtherSmokescreenItem.OperatingCounter -= OperatingTime - OperatingCounter;
                            }

                            DestroySmokescreenItem();
                            return;
                        }
                    }
                }

                // The timer advances only while the item is attached to a tile.
                OperatingCounter += Time.deltaTime;
            }

            // Expiry is checked on the master side only; other clients remove the item when the
            // network destroy arrives.
            if (OperatingTime > 0.0f && OperatingCounter >= OperatingTime)
            {
                DestroySmokescreenItem();
                return;
            }
        }
    }

    void LateUpdate()
    {
        if (HelperItem)
        {
            // Applied after the frame's updates, so the item always sits at its starting position.
            transform.position = HelperItem.StartPos;
        }
    }

    /// <summary>
    /// byNet true means the destruction already came over the network, so it is not sent again.
    /// IsDestroying is set first so merge checks later in the same frame skip this item.
    /// </summary>
    public void DestroySmokescreenItem(bool byNet = false)
    {
        IsDestroying = true;

        if (!byNet && CYENetArmyController.Get())
        {
            CYENetArmyController.Get().DestroySmokescreenItem(HelperItem.NetID);
        }

        if (SmokescreenItemEffectObject)
        {
            Destroy(SmokescreenItemEffectObject);
        }

        // Destroying the game object leads to OnDestroy, which restores the tile's flag.
        Destroy(gameObject);
    }

    //--------------------------------------------------------------------

    void OnDestroy()
    {
        if (ConnectedTile)
        {
            // Writes back the flag recorded in Start, which may have been inherited from an
            // earlier smokescreen on the tile.
            ConnectedTile.Enterable = PrevIsEnterable;
        }

    }

    void UpdateVis()
    {
        if (ConnectedTile)
        {
            if (SmokescreenItemEffect)
            {
                SmokescreenItemEffect.SetActive(true);
            }
        }
        else if (SmokescreenItemEffect)
        {
            SmokescreenItemEffect.SetActive(false);
        }

        UpdateTextElements();
    }

    void UpdateTextElements()
    {
        // Looked up on every call, so text meshes added after Start are included.
        TextElements = gameObject.GetComponentsInChildren<TextMesh>();

        if (TextElements != null)
        {
            foreach (TextMesh TextElement in TextElements)
            {
                if (TextElement.name.Contains("DebugText"))
                {
                    continue;
                }

                // Only timed items write their texts; debug text meshes were skipped just above.
                if (OperatingTime > 0.0f)
                {

                    if (TextElement.name.Equals("CountText"))
                    {
                        // Remaining seconds rounded up: 10 seconds with 3.2 elapsed shows 7.
                        TextElement.text = Mathf.CeilToInt(OperatingTime - OperatingCounter).ToString();
                    }
                    else if (TextElement.name.Equals("TypeText"))
                    {
                        TextElement.text = string.Empty;
                    }
                    else
                    {
                        // Any other non-debug text mesh is blanked.
                        TextElement.text = string.Empty;
                    }
                }
                
            }
        }
    }
}
