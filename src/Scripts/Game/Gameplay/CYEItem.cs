/*
 * Awake caches the helper controllers, takes MyItemType from the first controller found in a fixed
 * order, and snaps the start and destination positions to the world's tile grid. OnEnable
 * registers the item in the world's AllItems and places it on a tile. LateUpdate then rechecks the
 * tile each frame and moves the enter/exit notifications as the item moves. OnDisable and
 * OnDestroy undo the registration, and IsRegistered makes repeated register or unregister calls do
 * nothing.
 */
using System;
using UnityEngine;

// The part every item on the map has (landmine, portal, smokescreen, tent, booze, dummy): who put it,
// its shop name, how it may be placed, and its place in the world's and the tile's item lists.
public class CYEItem : MonoBehaviour
{
    public string NameID = string.Empty;
    public Sprite ItemSprite;
    public int MaxQuantityToUsePerBattle = 99;

    // Where the item may be put from the inventory bar
    public bool CanBePlacedOnTile = true;
    public bool CanBePlacedOnSquad = true;
    public bool CanBePlacedOnMySquad = true;
    public bool CanBePlacedOnBuilding = false;
    public bool CanBePlacedOnResources = true;
    public bool CanBePlacedOnExist = true;
    public bool OnlyForBuildings = false;
    public string BuildingsType = string.Empty;
    public bool OnlyOnMyTiles = false;
    public bool OnlyOnMySquad = false;
    public bool OnlyOnMyTilesOrSquad = false;

    [HideInInspector]
    public CYE_PLAYER OwnerPlayer = CYE_PLAYER.NONE;
    [HideInInspector]
    public int NetID = 0;
    [HideInInspector]
    public Vector3 StartPos;
    [HideInInspector]
    public Vector3 DestPos;
    [HideInInspector]
    public float UnscaledTimeSinceSpawn = 0f;

    [HideInInspector]
    public Type MyItemType;
    [HideInInspector]
    public CYELandmineItemController HelperLandmine;
    [HideInInspector]
    public CYETentItemController HelperTent;
    [HideInInspector]
    public CYEBoozeItemController HelperBooze;
    [HideInInspector]
    public CYEDummyItemController HelperDummy;
    [HideInInspector]
    public CYEAIItemHelper AIHelper;

    /// <summary>
    /// The tile last told OnItemEnter, kept so that the matching OnItemExit reaches the same tile.
    /// </summary>
    private CYETileController CurrentTile = null;
    private bool IsRegistered = false;

    void Awake()
    {
        HelperLandmine = GetComponent<CYELandmineItemController>();
        HelperTent = GetComponent<CYETentItemController>();
        HelperBooze = GetComponent<CYEBoozeItemController>();
        HelperDummy = GetComponent<CYEDummyItemController>();
        AIHelper = GetComponent<CYEAIItemHelper>();

        // Order matters: an object carrying several controllers gets the first match, e.g. a
        // landmine before a tent; with none, the component's own runtime type is used.
        if (HelperLandmine)
        {
            MyItemType = typeof(CYELandmineItemController);
        }
        else if (GetComponent<CYEPortalItemController>())
        {
            MyItemType = typeof(CYEPortalItemController);
        }
        else if (GetComponent<CYESmokescreenItemController>())
        {
            MyItemType = typeof(CYESmokescreenItemController);
        }
        else if (HelperTent)
        {
            MyItemType = typeof(CYETentItemController);
        }
        else if (HelperBooze)
        {
            MyItemType = typeof(CYEBoozeItemController);
        }
        else if (HelperDummy)
        {
            MyItemType = typeof(CYEDummyItemController);
        }
        else
        {
            MyItemType = GetType();
        }

        if (CYEWorldController.Get())
        {
            // Only when a world exists at Awake; otherwise both positions stay at zero.
            StartPos = DestPos = CYEWorldController.Get().SnapToEveryTile(transform.position);
        }
    }

    void OnEnable()
    {
        Register();
    }

    void OnDisable()
    {
        Unregister();
    }

    void OnDestroy()
    {
        // OnDestroy follows OnDisable; because the flag is already cleared, this call does
        // nothing.
        Unregister();
    }

    void Update()
    {
        UnscaledTimeSinceSpawn += Time.unscaledDeltaTime;
    }

    void LateUpdate()
    {
        // Done in LateUpdate so that the tile reflects moves made earlier in the frame.
        if (IsRegistered)
        {
            UpdateTile();
        }
    }

    private void Register()
    {
        CYEWorldController world = CYEWorldController.Get();
        // With no world at enable time the item stays unregistered, and LateUpdate does not retry;
        // only a later OnEnable does.
        if (!world || IsRegistered)
        {
            return;
        }

        // The Contains check keeps the item from appearing twice in AllItems.
        if (!world.AllItems.Contains(this))
        {
            world.AllItems.Add(this);
        }
        IsRegistered = true;
        UpdateTile();
    }

    private void Unregister()
    {
        if (!IsRegistered)
        {
            return;
        }
        // Cleared first, so a second call, e.g. OnDestroy after OnDisable, returns early.
        IsRegistered = false;

        if (CurrentTile)
        {
            CurrentTile.OnItemExit(this);
        }
        CurrentTile = null;

        CYEWorldController world = CYEWorldController.Get();
        if (world)
        {
            world.AllItems.Remove(this);
        }
    }

    private void UpdateTile()
    {
        CYEWorldController world = CYEWorldController.Get();
        if (!world)
        {
            return;
        }

        // Null off the map, in which case the old tile still gets its exit notification.
        CYETileController tile = world.GetTileControllerAt(transform.position);
        if (tile != CurrentTile)
        {
            if (CurrentTile)
            {
                CurrentTile.OnItemExit(this);
            }
            CurrentTile = tile;
            if (CurrentTile)
            {
                CurrentTile.OnItemEnter(this);
            }
        }
    }
}
