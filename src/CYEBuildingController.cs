/*
 * Sets up and maintains the visuals of a building standing on a tile. Awake caches helper
 * components and sprite lists, and OnEnable/OnDisable keep the building in CYEWorldController's
 * AllBuildings list. Start runs its body once: it finds the VisualParts and DestructionEffects
 * children, spawns and parents a banner, registers with MyTile and flips the inverted mesh. Each
 * LateUpdate follows the tile, aligning visual parts to the tile sprite and placing the reflected
 * mesh over water below. It also hides the banner while a friendly grounded squad stands there and
 * picks destruction phases and hidden objects from the morph progress. DestroyBuilding spawns
 * effects and destroys the object, and OnDestroy tells the tile the building has left.
 */
using System.Collections.Generic;
using UnityEngine;

public class CYEBuildingController : CYEStaticObjectController
{
    /// <summary>
    /// Found by name in Start; stays null without a "VisualParts" child, in which case the banner
    /// is parented to the building root and LateUpdate skips the y alignment.
    /// </summary>
    private UnityEngine.GameObject VisualPartsObject;
    private UnityEngine.GameObject DestructionEffectsContainer;

    [HideInInspector]
    public SpriteRenderer[] AllSprites;

    [HideInInspector]
    public CYESpriteSorter[] AllSpriteSorters;

    //Mesh which be used for render inverted mesh if this building placed on the water
    public MeshRenderer InvertedMesh;

    /// <summary>
    /// Local y of InvertedMesh, captured in Start after the flip and only when water exists;
    /// LateUpdate adds it to the visual parts' world y to get the mesh's resting height.
    /// </summary>
    [HideInInspector]
    public float DefaultInvertedMeshYPos = 0.0f;

    //Prefab which be used when building will be destroyed but tile still don't be completelly morphed to another time
    public GameObject IncompleteBuildingPrefab;

    //Building flag position
    [HideInInspector]
    public Vector3 BannerPosition;

    //Building owner symbol: image will be showed over flag
    public Sprite Symbol;

    //Image which will be shown over flag during player's setup phase of game
    public Sprite SetupPhaseImage;

    //Building support dynamic events
    //Info: Building embed only in to static tiles
    public bool Incomplete = false;

    //Specified name for building
    private string BuildingName = string.Empty;

    //Building flag controller
    private GameObject Banner;
    /// <summary>
    /// Null until Start has instantiated the banner, so callers of GetBannerController must handle
    /// null.
    /// </summary>
    private CYEBannerController BannerController;

    [HideInInspector]
    public bool HasSquad = false;

    //Say is building arms/symbols can be visible during end of destroy
    [HideInInspector]
    public bool IsTentBuilding = false;

    public Vector3 BannerScale = new Vector3(1.0f, 1.0f, 1.0f);

    /// <summary>
    /// Start is public and may be called explicitly as well as by Unity; this flag keeps the banner
    /// spawn and tile registration from repeating.
    /// </summary>
    private bool WasStart = false;
    
    /// <summary>
    /// -1 means no phase is shown; LateUpdate compares against it so phase objects are toggled only
    /// when the phase changes.
    /// </summary>
    private int CurrentVisibleDestructionPhase = -1;
    /// <summary>
    /// Direct children of DestructionEffects in hierarchy order, collected in Start. Index i is
    /// shown while morph progress lies in [i/count, (i+1)/count).
    /// </summary>
    private List<UnityEngine.GameObject> DestructionEffectPhases = new List<UnityEngine.GameObject>();

    /// <summary>
    /// Objects with a ParticleSystem are stopped or played instead of deactivated; the rest are
    /// deactivated once morph progress passes 0.05.
    /// </summary>
    public List<UnityEngine.GameObject> ObjectsToHideDuringDestroying = new List<UnityEngine.GameObject>();

    /// <summary>
    /// Copied from MyTile.Player in Start and refreshed in every LateUpdate.
    /// </summary>
    [HideInInspector]
    public CYE_PLAYER OwnerPlayer = CYE_PLAYER.NONE;

    [HideInInspector]
    public string OwnedBySquadType = string.Empty;

    //Class for handling actions strategy for this building
    //Info: Assigned always for non-neutral buildings
    [HideInInspector]
    public CYEAIBuildingHelper AIHelper;

    [HideInInspector]
    public CYEBoostBuilding HelperBoostBuilding;
    [HideInInspector]
    public CYEWatchtowerBuilding HelperWatchtowerBuilding;

    [HideInInspector]
    public CYESquadMorphBuilding HelperSquadMorph;
    [HideInInspector]
    public CYEBuildingMorphBuilding HelperBuildingMorph;
    [HideInInspector]
    public CYESpawnBuilding HelperSquadSpawn;

    void Awake()
    {
        AIHelper = this.GetComponent<CYEAIBuildingHelper>();

        // Unity appends "(Clone)" to instantiated objects; stripping it makes GetBuildingName
        // return the prefab's name.
        this.BuildingName = (this.gameObject as UnityEngine.Object).name.Replace("(Clone)", string.Empty);

        UpdateVisualParts();

        HelperBoostBuilding = this.GetComponent<CYEBoostBuilding>();
        HelperWatchtowerBuilding = this.GetComponent<CYEWatchtowerBuilding>();

        HelperSquadMorph = this.GetComponent<CYESquadMorphBuilding>();
        HelperBuildingMorph = this.GetComponent<CYEBuildingMorphBuilding>();
        HelperSquadSpawn = this.GetComponent<CYESpawnBuilding>();
    }

    void OnEnable()
    {
        // When Get returns null the building is simply not listed, and OnDisable likewise skips
        // the removal.
        if (CYEWorldController.Get() != null)
        {
            CYEWorldController.Get().AllBuildings.Add(this);
        }
    }

    void OnDisable()
    {
        if (CYEWorldController.Get() != null)
        {
            CYEWorldController.Get().AllBuildings.Remove(this);
        }
    }

    /// <summary>
    /// This overload returns only active components, so call it again after child visuals are added
    /// or activated.
    /// </summary>
    public void UpdateVisualParts()
    {
        AllSprites = this.GetComponentsInChildren<SpriteRenderer>();
        AllSpriteSorters = this.GetComponentsInChildren<CYESpriteSorter>();
    }

    /// <summary>
    /// Declared with new, so the base Start is invoked from inside the guarded body rather than by
    /// Unity.
    /// </summary>
    new public void Start()
    {
        if (WasStart == false)
        {
            base.Start();

            Transform VisualPartsT = this.transform.Find("VisualParts");
            if (VisualPartsT)
            {
                VisualPartsObject = VisualPartsT.gameObject;
            }

            if (DestructionEffectsContainer == null && VisualPartsObject)
            {
                Transform DestructionEffectsContainerT = VisualPartsObject.transform.FindChild("DestructionEffects");
                if (DestructionEffectsContainerT)
                {
                    DestructionEffectsContainer = DestructionEffectsContainerT.gameObject;

                    DestructionEffectPhases.Clear();
                    // GetComponentsInChildren(true) returns every descendant, inactive ones and
                    // the container itself included; the parent test keeps only direct children,
                    // so nested parts stay with their phase object.
                    var all_childs = DestructionEffectsContainer.GetComponentsInChildren<Transform>(true);

                    foreach (var child in all_childs)
                    {
                        if (child.parent == DestructionEffectsContainerT)
                        {
                            DestructionEffectPhases.Add(child.gameObject);
                        }
                    }
                }
            }

            // Each building spawns its own banner from the gameplay settings prefab; its local
            // position then comes from the graphics settings' default flag offset.
            this.Banner = UnityEngine.Object.Instantiate(CYEMainConfig.Get().GameplaySettings.BuildingBannerPrefab, this.gameObject.transform.position, this.gameObject.transform.rotation) as GameObject;
            BannerPosition = CYEMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset();

            if (this.Banner)
            {
                if (VisualPartsObject)
                {
                    Banner.transform.parent = VisualPartsObject.transform;
                }
                else
                {
                    Banner.transform.parent = this.gameObject.transform;
                }

                //set default position and scale
                this.Banner.transform.localPosition = BannerPosition;
                this.Banner.transform.localScale = BannerScale;

                //set banner controller and symbol image from building controller
                BannerController = Banner.GetComponent<CYEBannerController>();

                GameObject SymbolObject = BannerController.SymbolObject;
                if (SymbolObject)
                {
                    SymbolObject.GetComponent<SpriteRenderer>().sprite = Symbol;
                }
            }

            // OnDestroy makes the matching OnBuildingExit call.
            MyTile.OnBuildingEnter(this);

            // Buildings placed without a parent are gathered under the world's buildings
            // container.
            if (this.transform.parent == null)
            {
                this.transform.parent = CYEWorldController.Get().BuildingsContainerObject.transform;
            }

            OwnerPlayer = MyTile.Player;

            if (InvertedMesh) //setup inverted mesh
            {
                if (CYEWaterRender.Get()) //if we have water in world
                {
                    // Negating local y mirrors the mesh vertically; the flip and the stored y
                    // happen only when a water renderer exists, while the deactivation below
                    // happens either way.
                    InvertedMesh.transform.localScale = new Vector3(InvertedMesh.transform.localScale.x, -InvertedMesh.transform.localScale.y, InvertedMesh.transform.localScale.z);
                    DefaultInvertedMeshYPos = InvertedMesh.transform.localPosition.y;
                }

                InvertedMesh.gameObject.SetActive(false);
            }
        }

        WasStart = true;
    }

    // Update is called once per frame
    new void LateUpdate()
    {
        //match y in editor with visible, so sprites will be matched with 3d-mesh
        if (VisualPartsObject && Tile.TileSpriteObject)
        {
            // Only the tile sprite's local y is copied, with x and z kept at zero, so the
            // building's visuals rise and fall with the tile.
            VisualPartsObject.transform.localPosition = new Vector3(0.0f, Tile.TileSpriteObject.transform.localPosition.y, 0.0f);
        }

        if (InvertedMesh && MyTile.HaveLowerTile && MyTile.LowerTile.IsWater)
        {
            // target_y works out to the resting height mirrored across the water surface plus the
            // height difference between the two tiles. Example: water 0.5, resting height 0.8,
            // tile local y 1.0 over lower 0.0 gives 0.5 - (0.3 - 1.0) = 1.2.
            float water_surface_static_y_pos = MyTile.LowerTile.TileSpriteObject.transform.position.y + 0.5f;

            float inverted_tile_static_y_pos = VisualPartsObject.transform.position.y + DefaultInvertedMeshYPos;
            float mesh_y_offset = inverted_tile_static_y_pos - water_surface_static_y_pos;

            float target_tile_static_y_pos_offset = MyTile.TileSpriteObject.transform.localPosition.y - MyTile.LowerTile.TileSpriteObject.transform.localPosition.y;
            float target_y = water_surface_static_y_pos - (mesh_y_offset - target_tile_static_y_pos_offset);

            InvertedMesh.transform.position = new Vector3(InvertedMesh.transform.position.x, target_y, InvertedMesh.transform.position.z);

            if (MyTile.HaveTileSpriteRender && MyTile.TileSideSpriteRenderer)
            {
                // A lower sorting order draws the reflection 150 steps behind the tile's side
                // sprite.
                InvertedMesh.sortingOrder = MyTile.TileSideSpriteRenderer.sortingOrder - 150;
            }
        }

        OwnerPlayer = MyTile.Player;

        //update flag position and visible state if squad find building
        bool has_squad = false;
        int dragons_count = 0; //flying squads

        foreach (CYESquadController Squad in MyTile.SquadsList)
        {
            if (!Squad)
            {
                continue;
            }

            if (Squad.SquadFlag && Squad.SquadFlag.gameObject.activeInHierarchy && Squad.CanOffsetFlagBecauseTimeSinceReachTile && !Squad.IsDuringMovement && (MyTile.Player == Squad.Player)) //squad is on tile, not during movement, is one of teammates => this squad suitable for defence building from squads
            {
                has_squad = true;
            }

            //count dragons in overview mode
            if (Squad.ThisIsDragon && Squad.ThisDragon.IsDuringFly)
            {
                dragons_count += 1;
            }
        }

        //disable flag if only dragons counted as squads on the tile
        if (dragons_count >= MyTile.SquadsList.Count)
        {
            // Example: two squads that are both flying dragons give 2 >= 2, so the banner stays
            // visible; an empty tile also gives 0 >= 0.
            has_squad = false;
        }

        // The banner is toggled only when HasSquad changes, and is visible while no defending
        // squad is present.
        if (HasSquad != has_squad) //if active state was changed
        {
            HasSquad = has_squad;

            if (BannerController)
            {
                BannerController.SetVisible(HasSquad == false);
            }
        }

        //update destruction phases
        if (DestructionEffectPhases.Count > 0)
        {
            int new_visible_phase = -1;

            //only morphing can affect phases
            if (Tile.DuringMorph && Tile.MorphProgress > 0.0f)
            {
                // Example: with 4 phases and MorphProgress 0.6, floor(2.4) selects phase 2.
                // Progress 1.0 gives floor(4) = 4, clamped to 3, and no morph gives -1 so every
                // phase is hidden.
                new_visible_phase = Mathf.Clamp(Mathf.FloorToInt((float)DestructionEffectPhases.Count * Tile.MorphProgress), 0, DestructionEffectPhases.Count - 1);
            }

            //update phases
            if (new_visible_phase != CurrentVisibleDestructionPhase)
            {
                //hide all stuff
                foreach (var obj in DestructionEffectPhases)
                {
                    if (obj)
                    {
                        obj.SetActive(false);
                    }
                }

                //show new phase
                if (new_visible_phase >= 0)
                {
                    DestructionEffectPhases[new_visible_phase].SetActive(true);
                }

                CurrentVisibleDestructionPhase = new_visible_phase;
            }
        }

        //update hidden state of objects
        if (ObjectsToHideDuringDestroying.Count > 0)
        {
            // Hiding waits for progress above 0.05, later than the destruction phases, which start
            // at any progress above 0.
            bool must_hide = Tile.DuringMorph && Tile.MorphProgress > 0.05f;
            foreach (var obj in ObjectsToHideDuringDestroying)
            {
                if (obj)
                {
                    // Particle systems keep their object active and are only stopped or played,
                    // and only when their playing state differs from what is wanted.
                    var PSComponent = obj.GetComponent<ParticleSystem>();

                    if (must_hide)
                    {
                        if (PSComponent)
                        {
                            if (PSComponent.isPlaying)
                            {
                                PSComponent.Stop();
                            }
                        }
                        else
                        {
                            if (obj.GetActive())
                            {
                                obj.SetActive(false);
                            }
                        }
                    }
                    else //should be shown
                    {
                        if (PSComponent)
                        {
                            if (!PSComponent.isPlaying)
                            {
                                PSComponent.Play();
                            }
                        }
                        else
                        {
                            if (obj.GetActive() == false)
                            {
                                obj.SetActive(true);
                            }
                        }
                    }
                }
            }
        }
    }

    public void DestroyBuilding()
    {
        if (CYEWorldController.Get() && CYEMainConfig.Get())
        {
            // With DontRequireReceiver, "Shake" reaches the main camera's components only if one
            // defines it; otherwise nothing happens and no error is raised.
            UnityEngine.Camera.main.SendMessage("Shake", SendMessageOptions.DontRequireReceiver);

            if (CYEMainConfig.Get().GraphicsSettings.ExplosionPrefab)
            {
                UnityEngine.Object.Instantiate(CYEMainConfig.Get().GraphicsSettings.ExplosionPrefab, this.transform.position, Quaternion.identity);
            }

            if (CYEMainConfig.Get().GraphicsSettings.ExplosionSmokeEffectPrefab)
            {
                UnityEngine.Object.Instantiate(CYEMainConfig.Get().GraphicsSettings.ExplosionSmokeEffectPrefab, this.transform.position, Quaternion.identity);
            }
        }

        // The object is destroyed even when the world or config is missing; only the effects are
        // skipped, and OnDestroy then notifies the tile.
        UnityEngine.Object.Destroy(this.gameObject);
    }

    void OnDestroy()
    {
        if (MyTile)
        {
            MyTile.OnBuildingExit(this);
        }
    }

    /// <summary>
    /// Starts from the building position plus BannerPosition, but once the banner and its visual
    /// parts exist their world position is used instead.
    /// </summary>
    public Vector3 GetRealBannerPosition()
    {
        Vector3 result = this.transform.position + BannerPosition;
        if (BannerController && BannerController.VisualPartsObject)
        {
            result = BannerController.VisualPartsObject.transform.position;
        }

        return result;
    }

    public string GetBuildingName
    {
        get
        {
            return BuildingName;
        }
    }

    //Get banner controller of building
    public CYEBannerController GetBannerController()
    {
        return BannerController;
    }
}
