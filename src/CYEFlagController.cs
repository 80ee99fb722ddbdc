/*
 * Drives one flag marker on the map. While enabled it is listed in the world controller's
 * AllFlags. On first Start it caches its child renderers, sorters and texts. Each LateUpdate it
 * eases its visual parts toward a height taken from the tile under it or from its parent squad's
 * tile, passes that tile to its sprite sorters, and runs the progress-bar blink and the
 * pulse-scale timers. SetPlayer, SetIsSelected, SetIsDisabled and SetIsWatchtower rebuild the
 * sprites and tints from the combined owner, disabled, selected and watchtower state, while
 * SetProgressBarValue sends a clamped 0..1 fill to the world controller's UpdateMorphSprite. Reset
 * returns the flag to neutral defaults and calls Start first if it has not run yet.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CYEFlagController : MonoBehaviour
{
    /// <summary>
    /// Game time of the last Start or Reset call.
    /// </summary>
    [HideInInspector] public float TimeStampSinceLastReset;

    /// <summary>
    /// Current owner, written by SetPlayer and SetProgressBarPlayer and set back to NEUTRAL by
    /// Reset; any value other than PLAYER1 or PLAYER2 selects the "Nones" sprites.
    /// </summary>
    [HideInInspector] public CYE_PLAYER Player = CYE_PLAYER.NEUTRAL;

    /// <summary>
    /// World position at the end of the previous LateUpdate, used to tell whether the flag moved
    /// this frame.
    /// </summary>
    private Vector3 LastPosition = Vector3.zero;
    /// <summary>
    /// Only its z is written in this class; a move that ends within 0.06 units of this point does
    /// not count as movement.
    /// </summary>
    [HideInInspector] public Vector3 DestPosition = Vector3.zero;
    /// <summary>
    /// Last alpha applied by SetOpacity, in the range 0..1.
    /// </summary>
    [HideInInspector] public float Opacity = 1f;

    /// <summary>
    /// Looked up again in every LateUpdate from the parent's CYESquadController; it is null when
    /// there is no parent or no such component.
    /// </summary>
    [HideInInspector] public CYESquadController MySquad;

    /// <summary>
    /// Tile at this flag's position, looked up in every LateUpdate and passed to every active
    /// sorter.
    /// </summary>
    [HideInInspector] public CYETileController TileUnder;

    /// <summary>
    /// All child Renderers, inactive ones included, gathered once in Start; SetVisible toggles
    /// them.
    /// </summary>
    private Renderer[] AllRenderer;
    /// <summary>
    /// All child sorters gathered once in Start; LateUpdate and UpdateSorters drive them.
    /// </summary>
    private CYESpriteSorter[] AllSorters;

    /// <summary>
    /// Base local position of the visual parts; LateUpdate adds a vertical lift on top of it.
    /// </summary>
    [HideInInspector] public Vector3 LocalPositionOffset;

    /// <summary>
    /// Replaced in Start by a direct child named "VisualParts" when one exists.
    /// </summary>
    public GameObject VisualPartsObject;
    /// <summary>
    /// SetOpacity gives its sprite 45% of the flag's alpha, and its y follows the height of the
    /// tile sprite below it.
    /// </summary>
    public GameObject ShadowObject;

    // flag
    private SpriteRenderer[] SpriteRenderers;
    private Text[] TextUIs;
    private TextMesh[] TextMeshes;
    /// <summary>
    /// Local scale of the first TextMesh found in Start; the pulse scales every TextMesh from it,
    /// and Reset puts every TextMesh back to it.
    /// </summary>
    private Vector3 DefaultTextMeshScale = Vector3.one;
    /// <summary>
    /// Length of the text pulse in seconds.
    /// </summary>
    public float TextMeshScaleAnimTime = 0.25f;
    /// <summary>
    /// Counts down from TextMeshScaleAnimTime to 0; while it is above 0, LateUpdate scales the
    /// texts.
    /// </summary>
    private float TextMeshScaleAnimTimer;

    /// <summary>
    /// Symbol scale captured in Start, used by the symbol pulse and restored by Reset.
    /// </summary>
    private Vector3 DefaultSymbolScale = Vector3.one;
    public float SymbolScaleAnimTime = 0.25f;
    private float SymbolScaleAnimTimer;

    [HideInInspector] public bool IsVisible = true;

    /// <summary>
    /// Start may replace this with a child named "Symbol", found either directly or under
    /// VisualParts.
    /// </summary>
    public GameObject SymbolObject; // center dot
    /// <summary>
    /// Tinted grey or white by SetPlayer.
    /// </summary>
    private SpriteRenderer SymbolObjectSpriteRenderer;

    /// <summary>
    /// Reset turns this off if it is on.
    /// </summary>
    public Animator MyAnimator;

    // flag in circle
    public GameObject FlagNormal;
    /// <summary>
    /// Cached in Awake, so FlagNormal must be assigned in the inspector before the object wakes.
    /// </summary>
    private SpriteRenderer FlagNormalSpriteRenderer;
    /// <summary>
    /// There are nine plain sprites: default, disabled and selected, each for player 1, player 2
    /// and none. SetPlayer reads a player's set only when that player's Default sprite is assigned.
    /// </summary>
    public Sprite DefaultPlayer1FlagSprite;
    public Sprite DefaultPlayer2FlagSprite;
    public Sprite DefaultNonesFlagSprite;
    public Sprite DisabledDefaultPlayer1FlagSprite;
    public Sprite DisabledDefaultPlayer2FlagSprite;
    public Sprite DisabledDefaultNonesFlagSprite;
    public Sprite SelectedDefaultPlayer1FlagSprite;
    public Sprite SelectedDefaultPlayer2FlagSprite;
    public Sprite SelectedDefaultNonesFlagSprite;

    // watchtower flag
    public GameObject WatchtowerSymbolObject; // watchtower dot
    /// <summary>
    /// Used in place of the plain set while IsWatchtower is true.
    /// </summary>
    public Sprite WatchtowerPlayer1FlagSprite;
    public Sprite WatchtowerPlayer2FlagSprite;
    public Sprite WatchtowerNonesFlagSprite;
    public Sprite DisabledWatchtowerPlayer1FlagSprite;
    public Sprite DisabledWatchtowerPlayer2FlagSprite;
    public Sprite DisabledWatchtowerNonesFlagSprite;
    public Sprite SelectedWatchtowerPlayer1FlagSprite;
    public Sprite SelectedWatchtowerPlayer2FlagSprite;
    public Sprite SelectedWatchtowerNonesFlagSprite;

    // flag with progress bar
    public GameObject FlagWithProgressbar;
    /// <summary>
    /// Renderer of the flag variant shown while IsWithProgressBar is true; this variant has no
    /// watchtower sprites.
    /// </summary>
    private SpriteRenderer FlagWithProgressbarSpriteRenderer;
    public Sprite DefaultPBPlayer1FlagSprite;
    public Sprite DefaultPBPlayer2FlagSprite;
    public Sprite DefaultPBNonesFlagSprite;
    public Sprite DisabledDefaultPBPlayer1FlagSprite;
    public Sprite DisabledDefaultPBPlayer2FlagSprite;
    public Sprite DisabledDefaultPBNonesFlagSprite;
    public Sprite SelectedDefaultPBPlayer1FlagSprite;
    public Sprite SelectedDefaultPBPlayer2FlagSprite;
    public Sprite SelectedDefaultPBNonesFlagSprite;

    /// <summary>
    /// The bar whose sprite the world controller morphs according to LastValue.
    /// </summary>
    public SpriteRenderer ProgressBarSpriteRenderer; // number bar
    public Sprite ProgressBarSpritePlayer1;
    public Sprite ProgressBarSpritePlayer2;
    public Sprite ProgressBarSpriteNones;
    public Sprite DisabledProgressBarSpritePlayer1;
    public Sprite DisabledProgressBarSpritePlayer2;
    public Sprite DisabledProgressBarSpriteNones;
    public Sprite SelectedProgressBarSpritePlayer1;
    public Sprite SelectedProgressBarSpritePlayer2;
    public Sprite SelectedProgressBarSpriteNones;
    /// <summary>
    /// Sprite passed to UpdateMorphSprite; Start seeds it from the renderer and Reset clears it.
    /// </summary>
    private Sprite CurrentProgressBarSprite;
    /// <summary>
    /// Sprite from the previous SetProgressBarPlayer call, kept so a morph happens only when the
    /// sprite changes.
    /// </summary>
    private Sprite LastProgressBarSprite;
    /// <summary>
    /// While true, LateUpdate pulses the bar's alpha.
    /// </summary>
    private bool IsCooldown = false;

    /// <summary>
    /// Bar fill currently shown, in 0..1; Reset sets it to 1.
    /// </summary>
    private float LastValue = 1f;

    public GameObject LightPrefab;
    /// <summary>
    /// Created once in Start as a child, so it moves with the flag.
    /// </summary>
    private GameObject MyLight;

    /// <summary>
    /// Last state given to SetToBeOver, so a repeated call with the same value returns early.
    /// </summary>
    private bool IsOver = false;

    private bool IsDisabled = false;

    private bool IsSelected = false;


    /// <summary>
    /// Frame countdown. NotifyDoBlinking sets it to 2 and each LateUpdate takes one off, so
    /// blinking stops two frames after the last notification.
    /// </summary>
    private int DoBlinking = 0;

    [HideInInspector] public bool IsWatchtower = false;

    /// <summary>
    /// When true, LateUpdate skips the branch that follows the squad tile's height.
    /// </summary>
    [HideInInspector] public bool IsTargetFlag = false;

    private int MorphingColorMultiplierID = 0;

    [HideInInspector] public bool IsWithProgressBar = false;

    /// <summary>
    /// Blink phase kept in [0,1); it advances 2.5 cycles per second.
    /// </summary>
    private float BlinkingDelta = 0;

    ////////////////////////////

    private bool IsJustReset = true;

    /// <summary>
    /// Guards the one-time caching, so Reset can call Start without collecting components again or
    /// creating a second light.
    /// </summary>
    private bool WasStart = false;

    ////////////////////////////

    void OnEnable() 
    {
        // Matches OnDisable, which removes the flag from the same list.
        CYEWorldController.Get().AllFlags.Add(this);
    }

    void OnDisable() 
    {
        // The Unity null check skips the removal when the world controller has already been
        // destroyed.
        if (CYEWorldController.Get()) {
            CYEWorldController.Get().AllFlags.Remove(this);
        }
    }

    void Awake()
    {
        // Both child objects must be assigned here, because SetPlayer relies on these cached
        // renderers.
        FlagNormalSpriteRenderer = FlagNormal.GetComponent<SpriteRenderer>();
        FlagWithProgressbarSpriteRenderer = FlagWithProgressbar.GetComponent<SpriteRenderer>();
    }

    // Use this for initialization

    public void Start()
    {
        if (!WasStart)
        {
            // Children found by name take the place of the inspector references when they exist.
            Transform VisualPartsTransform = transform.Find("VisualParts");
            if (VisualPartsTransform)
            {
                VisualPartsObject = VisualPartsTransform.gameObject;
            }

            Transform SymbolTransform = transform.Find("Symbol");
            if (SymbolTransform)
            {
                SymbolObject = SymbolTransform.gameObject;
            }

            // Falls back to a "Symbol" child under VisualParts when there is none at the top
            // level.
            if ((!SymbolObject) && (VisualPartsObject))
            {
                SymbolTransform = VisualPartsObject.transform.Find("Symbol");
                if (SymbolTransform)
                {
                    SymbolObject = SymbolTransform.gameObject;
                }
            }

            if (ProgressBarSpriteRenderer)
            {
                // Seeding both fields with the sprite already shown means the first
                // SetProgressBarPlayer morphs only when the chosen sprite differs from it.
                CurrentProgressBarSprite = LastProgressBarSprite = ProgressBarSpriteRenderer.sprite;
            }

            // Passing true includes inactive children, so parts that are hidden now still receive
            // later visibility, opacity and colour changes.
            AllRenderer = GetComponentsInChildren<Renderer>(true);
            AllSorters = GetComponentsInChildren<CYESpriteSorter>(true);
            SpriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
            TextUIs = GetComponentsInChildren<Text>(true);
            TextMeshes = GetComponentsInChildren<TextMesh>(true);

            // Requires at least one TextMesh child; the scale of the first one becomes the default
            // for all of them.
            DefaultTextMeshScale = TextMeshes[0].transform.localScale;

            if (SymbolObject)
            {
                DefaultSymbolScale = SymbolObject.transform.localScale;
                SymbolObjectSpriteRenderer = SymbolObject.GetComponent<SpriteRenderer>();
            }

            IsJustReset = true;

            if (LightPrefab)
            {
                MyLight = Instantiate(LightPrefab, transform.position, transform.rotation) as GameObject;
                MyLight.transform.parent = transform;
            }
        }

        // Runs on every Start call, including the repeat calls made by Reset.
        TimeStampSinceLastReset = Time.time;

        WasStart = true;
    }

    /// <summary>
    /// Only enables or disables renderers and leaves GameObjects active; before Start has run, just
    /// IsVisible is recorded.
    /// </summary>
    public void SetVisible(bool visible)
    {
        IsVisible = visible;

        if ((VisualPartsObject) && (AllRenderer != null))
        {
            foreach (Renderer r in AllRenderer)
            {
                r.enabled = visible;
            }
        }
    }

    /// <summary>
    /// Running in LateUpdate means positions changed in this frame's Update calls are already
    /// applied.
    /// </summary>
    void LateUpdate()
    {   
        float DeltaTime = Time.deltaTime;
        // Time.deltaTime is 0 while the time scale is 0, so unscaled time keeps the lerps and
        // timers moving.
        if (DeltaTime <= 0f) 
        {
            DeltaTime = Time.unscaledDeltaTime;
        }

        MySquad = null;
        CYESimpleMover MySimpleMover = null;
        TileUnder = CYEWorldController.Get().GetTileControllerAt(transform.position);
        Vector3 NewPosition = transform.position;
        bool IsHaveSimpleMover = false;

        // Copying z makes the movement test use only x and y.
        LastPosition.z = NewPosition.z;
        bool IsChanged = ((LastPosition - NewPosition).magnitude > 0.00001f);
        
        if (transform.parent)
        {
            MySquad = transform.parent.GetComponent<CYESquadController>();
        }

        if (!IsHaveSimpleMover)
        {

            // Settling test: with the flag at (2.03, 1) and DestPosition at (2, 1), the distance
            // is 0.03, which is at most 0.06, so the flag is treated as not moving.
            DestPosition.z = NewPosition.z;
            if (IsChanged)
            {
                if ((NewPosition - DestPosition).magnitude <= 0.06f)
                {
                    IsChanged = false;
                }
            }

            // The moving branch applies only to a flag with no squad, or whose squad is neither
            // selected nor holding a path.
            if (IsChanged && ((!MySquad) || (!MySquad.IsSelected && MySquad.MovementPath.Count <= 0)))
            {
                float FlagYetMoveOffset = 0;

                // The flag lifts 0.2 above its offset when it has no squad, or when its squad has
                // just reached a tile or has its people within 0.5 of the squad transform and the
                // flag is more than 0.1 from their average. Otherwise it eases back to the plain
                // offset.
                if ((!MySquad) || ((MySquad.IsJustReachTile || (MySquad.AvargePeoplePosition - MySquad.transform.position).magnitude <= 0.5f) && (NewPosition - MySquad.AvargePeoplePosition).magnitude > 0.1f))
                {
                    // A lerp factor of DeltaTime*10 closes about 17% of the gap per frame at 60
                    // fps.
                    VisualPartsObject.transform.localPosition = Vector3.Lerp(VisualPartsObject.transform.localPosition, LocalPositionOffset + new Vector3(0, FlagYetMoveOffset + 0.2f, 0), DeltaTime * 10f);
                }
                else
                {
                    VisualPartsObject.transform.localPosition = Vector3.Lerp(VisualPartsObject.transform.localPosition, LocalPositionOffset, DeltaTime * 10f);
                }
            }
            else if ((!IsTargetFlag) && (VisualPartsObject) && (transform.parent) && (MySquad) && (MySquad.SquadTile) && (MySquad.SquadTile.TileSpriteObject)
                     && ((!TileUnder) || (TileUnder == MySquad.SquadTile)))
            {
                VisualPartsObject.transform.localPosition = Vector3.Lerp(VisualPartsObject.transform.localPosition, LocalPositionOffset + new Vector3(0, MySquad.SquadTile.SpriteLocalPosition.y, 0), DeltaTime * 15f);
            }
            else if ((VisualPartsObject) && (TileUnder) && (TileUnder.TileSpriteObject))
            {//has tile
                // Otherwise it follows the height of the tile it stands on, at the faster rate of
                // 15.
                VisualPartsObject.transform.localPosition = Vector3.Lerp(VisualPartsObject.transform.localPosition, LocalPositionOffset + new Vector3(0, TileUnder.SpriteLocalPosition.y, 0), DeltaTime * 15f);
            }
            else
            {//no tile
                // With no tile, it snaps to the offset at once, without easing.
                VisualPartsObject.transform.localPosition = LocalPositionOffset;
            }
        }

        if (ShadowObject)
        {
            if ((TileUnder) && (TileUnder.TileSpriteObject))
            {//has tile
                // The shadow copies the visual parts' x, takes the tile sprite's y, and keeps its
                // own z.
                ShadowObject.transform.localPosition = new Vector3(VisualPartsObject.transform.localPosition.x, TileUnder.SpriteLocalPosition.y, ShadowObject.transform.localPosition.z);
            }

            if (IsChanged)
            {
                CYESpriteSorter ShadowSpriteSorter = ShadowObject.GetComponent<CYESpriteSorter>();
                if (ShadowSpriteSorter)
                {
                    // Moves the shadow sorter's stored PreviousPosition while the flag is moving.
                    ShadowSpriteSorter.PreviousPosition.x -= 0.001f;
                }
            }
        }

        if ((VisualPartsObject) && (AllSorters != null))
        {
            foreach (CYESpriteSorter s in AllSorters)
            {
                // Inactive sorters keep whatever TileUnder they had before.
                if (!s.gameObject.activeInHierarchy)
                {
                    continue;
                }

                s.TileUnder = TileUnder;
            }
        }

        BlinkingDelta += DeltaTime * 2.5f;
        if (BlinkingDelta > 1f)
        {
            BlinkingDelta -= 1f;
        }
        // Only renderers that some camera is drawing get the blink update.
        if (ProgressBarSpriteRenderer && ProgressBarSpriteRenderer.isVisible) // normal flag with progress bar
        {
            Color TargetColor = ProgressBarSpriteRenderer.color;
            if ((IsCooldown) || (DoBlinking > 0))
            {
                // Target alpha is 0.4 + 0.6*(0.5 + 0.5*cos(2π·phase)): phase 0 gives 1.0 and phase
                // 0.5 gives 0.4. The Lerp below makes the actual alpha trail this target.
                TargetColor.a = 0.4f + 0.6f * (0.5f + 0.5f * Mathf.Cos(BlinkingDelta * 2f * Mathf.PI));
            }
            else
            {
                TargetColor.a = 1f;
            }

            ProgressBarSpriteRenderer.color = Color.Lerp(ProgressBarSpriteRenderer.color, TargetColor, DeltaTime * 10f);
        }

        if (DoBlinking > 0)
        {
            // Decremented after the blink check, so one NotifyDoBlinking covers two LateUpdates.
            DoBlinking--;
        }

        if (TextMeshScaleAnimTimer > 0)
        {
            TextMeshScaleAnimTimer -= DeltaTime;
            if (TextMeshScaleAnimTimer < 0)
            {
                TextMeshScaleAnimTimer = 0;
            }

            // Scale is default × (1 + 0.5·sin(π·t/T)) in x and y. With T = 0.25 and 0.125 s left,
            // sin(π/2) = 1 gives 1.5×. The timer is lowered before this line, so the last frame
            // lands exactly on the default scale.
            Vector3 TargetScale = Vector3.Scale(DefaultTextMeshScale,
                                         Vector3.one + new Vector3(0.5f, 0.5f, 0f) * Mathf.Sin(TextMeshScaleAnimTimer / TextMeshScaleAnimTime * Mathf.PI));

            if (TextMeshes != null)
            {
                for (int i = 0; i < TextMeshes.Length; i ++)
                {
                    TextMesh t = TextMeshes[i];
                    if (t)
                    {
                        t.transform.localScale = TargetScale;
                    }
                }
            }
        }

        if (SymbolScaleAnimTimer > 0)
        {
            SymbolScaleAnimTimer -= DeltaTime;
            if (SymbolScaleAnimTimer < 0)
            {
                SymbolScaleAnimTimer = 0;
            }

            // Same pulse curve as the text, applied to the symbol.
            Vector3 TargetScale = Vector3.Scale(DefaultSymbolScale,
                                         Vector3.one + new Vector3(0.5f, 0.5f, 0f) * Mathf.Sin(SymbolScaleAnimTimer / SymbolScaleAnimTime * Mathf.PI));

            if (SymbolObject)
            {
                SymbolObject.transform.localScale = TargetScale;
            }
        }

        // Kept for the next frame's movement test.
        LastPosition = transform.position;

        IsJustReset = false;
    }

    /// <summary>
    /// Restarts the text pulse from its full length, even if a pulse is already running.
    /// </summary>
    public void DoTextScaleAnim()
    {
        TextMeshScaleAnimTimer = TextMeshScaleAnimTime;
    }

    public void DoSymbolScaleAnim()
    {
        SymbolScaleAnimTimer = SymbolScaleAnimTime;
    }

    /// <summary>
    /// Switches between the plain flag and the progress-bar flag with its bar. It does nothing when
    /// the value is unchanged, unless the flag was just reset. Pass withSetPlayer false to skip
    /// setting the sprites again.
    /// </summary>
    public void SetIsProgressBar(bool value, bool withSetPlayer = true)
    {
        if ((IsWithProgressBar != value) || (IsJustReset))
        {
            // SetActive is called only when the state actually differs.
            if ((FlagNormal) && (FlagNormal.gameObject.GetActive() != (!value)))
            {
                FlagNormal.gameObject.SetActive(!value);
            }
            if ((FlagWithProgressbar) && (FlagWithProgressbar.gameObject.GetActive() != value))
            {
                FlagWithProgressbar.gameObject.SetActive(value);
            }

            if ((ProgressBarSpriteRenderer) && (ProgressBarSpriteRenderer.gameObject.GetActive() != value))
            {
                ProgressBarSpriteRenderer.gameObject.SetActive(value);
            }

            IsWithProgressBar = value;

            if (withSetPlayer)
            {
                // Sets the sprites of the newly active variant for the current owner.
                SetPlayer(Player);
            }
        }
    }

    /// <summary>
    /// Must be called again within two frames to keep the bar blinking.
    /// </summary>
    public void NotifyDoBlinking()
    {
        DoBlinking = 2;
    }

    /// <summary>
    /// Stores the cooldown state, which LateUpdate reads to pulse the bar.
    /// </summary>
    public void SetProgressBarCooldownState(bool isCooldown)
    {
        IsCooldown = isCooldown;
        if (ProgressBarSpriteRenderer) 
        {
        }
    }

    /// <summary>
    /// Replaces src's material with dst unless the current material's name already contains dst's
    /// name. An old material whose name has "(Instance)" in it is destroyed first. Returns true
    /// only when a replacement was made, and false for a missing src.
    /// </summary>
    private bool SetNewMaterial(SpriteRenderer src, Material dst)
    {
        if (!src)
        {
            return false;
        }

        if (((src.material == null) && (dst != null)) || (dst == null) || (!src.material.name.Contains(dst.name)))
        {
            if ((src.material) && (src.material.name.Contains("(Instance)")))
            {
                Destroy(src.material);
            }
            src.material = dst;

            Debug.Log("SetNewMaterial " + src.material);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks sprites for both flag variants from owner, disabled, selected and watchtower state,
    /// with disabled taking precedence over selected. For example, PLAYER2 that is both disabled
    /// and selected as a watchtower gets DisabledWatchtowerPlayer2FlagSprite. It then tints the
    /// bar, the symbol and light texts grey at 0.7 when disabled or white otherwise, keeping each
    /// element's alpha.
    /// </summary>
    public void SetPlayer(CYE_PLAYER player)
    {
        Player = player;

        if (FlagNormalSpriteRenderer)
        {
            Sprite NewSprite = FlagNormalSpriteRenderer.sprite;
            switch (player)
            {
                case CYE_PLAYER.PLAYER1:
                    {
                        // If the Default sprite is missing, this player's sprite is left as it is.
                        if (DefaultPlayer1FlagSprite)
                        {
                            NewSprite = IsDisabled ? (!IsWatchtower ? DisabledDefaultPlayer1FlagSprite : DisabledWatchtowerPlayer1FlagSprite)
                                                               : (IsSelected ? (!IsWatchtower ? SelectedDefaultPlayer1FlagSprite : SelectedWatchtowerPlayer1FlagSprite) 
                                                                             : (!IsWatchtower ? DefaultPlayer1FlagSprite : WatchtowerPlayer1FlagSprite));
                        }

                        break;
                    }

                case CYE_PLAYER.PLAYER2:
                    {
                        if (DefaultPlayer2FlagSprite)
                        {
                            NewSprite = IsDisabled ? (!IsWatchtower ? DisabledDefaultPlayer2FlagSprite : DisabledWatchtowerPlayer2FlagSprite)
                                                             : (IsSelected ? (!IsWatchtower ? SelectedDefaultPlayer2FlagSprite : SelectedWatchtowerPlayer2FlagSprite)
                                                                           : (!IsWatchtower ? DefaultPlayer2FlagSprite : WatchtowerPlayer2FlagSprite)); 
                        }

                        break;
                    }

                default:
                    {
                        if (DefaultNonesFlagSprite)
                        {
                            NewSprite = IsDisabled ? (!IsWatchtower ? DisabledDefaultNonesFlagSprite : DisabledWatchtowerNonesFlagSprite)
                                                   : (IsSelected ? (!IsWatchtower ? SelectedDefaultNonesFlagSprite : SelectedWatchtowerNonesFlagSprite)
                                                                 : (!IsWatchtower ? DefaultNonesFlagSprite : WatchtowerNonesFlagSprite)); 
                        }

                        break;
                    }
            }

            // When the renderer is disabled, it is enabled just for the assignment, and its
            // previous enabled state is restored afterward.
            if (NewSprite != FlagNormalSpriteRenderer.sprite)
            {
                bool WillChange = FlagNormalSpriteRenderer.enabled;
                if (!WillChange)
                {
                    FlagNormalSpriteRenderer.enabled = true;
                }

                FlagNormalSpriteRenderer.sprite = NewSprite;

                if (!WillChange)
                {
                    FlagNormalSpriteRenderer.enabled = false;
                }
            }
        }

        if (FlagWithProgressbarSpriteRenderer)
        {
            Sprite NewSprite = FlagWithProgressbarSpriteRenderer.sprite;
            switch (player)
            {
                case CYE_PLAYER.PLAYER1:
                    {
                        if (DefaultPBPlayer1FlagSprite)
                        {
                            NewSprite = IsDisabled ? DisabledDefaultPBPlayer1FlagSprite : (IsSelected ? SelectedDefaultPBPlayer1FlagSprite : DefaultPBPlayer1FlagSprite);
                        }

                        break;
                    }

                case CYE_PLAYER.PLAYER2:
                    {
                        if (DefaultPBPlayer2FlagSprite)
                        {
                            NewSprite = IsDisabled ? DisabledDefaultPBPlayer2FlagSprite : (IsSelected ? SelectedDefaultPBPlayer2FlagSprite : DefaultPBPlayer2FlagSprite);
                        }

                        break;
                    }

                default:
                    {
                        if (DefaultPBNonesFlagSprite)
                        {
                            NewSprite = IsDisabled ? DisabledDefaultPBNonesFlagSprite : (IsSelected ? SelectedDefaultPBNonesFlagSprite : DefaultPBNonesFlagSprite);
                        }

                        break;
                    }
            }

            if (NewSprite != FlagWithProgressbarSpriteRenderer.sprite)
            {
                bool WillChange = FlagWithProgressbarSpriteRenderer.enabled;
                if (!WillChange)
                {
                    FlagWithProgressbarSpriteRenderer.enabled = true;
                }

                FlagWithProgressbarSpriteRenderer.sprite = NewSprite;

                if (!WillChange)
                {
                    FlagWithProgressbarSpriteRenderer.enabled = false;
                }
            }
        }

        // Grey used while disabled; it is replaced with white when the flag is enabled.
        float DisabledColorMultiplier = 0.7f;
        Color DisabledColor = new Color(DisabledColorMultiplier, DisabledColorMultiplier, DisabledColorMultiplier, 1f);

        if (!IsDisabled)
        {
            DisabledColor = Color.white;
        }

        if (ProgressBarSpriteRenderer)
        {
            DisabledColor.a = ProgressBarSpriteRenderer.color.a;
            ProgressBarSpriteRenderer.color = DisabledColor;
        }
        if (SymbolObjectSpriteRenderer)
        {
            DisabledColor.a = SymbolObjectSpriteRenderer.color.a;
            SymbolObjectSpriteRenderer.color = DisabledColor;
        }

        if (TextUIs != null)
        {
            for (int i = 0; i < TextUIs.Length; i ++)
            {
                Text t = TextUIs[i];
                if (t)
                {
                    // Dark texts are left alone. (0.1, 0.1, 0.1) sums to 0.3 and is skipped, while
                    // a tinted (0.7, 0.7, 0.7) sums to 2.1, so it turns white again once the flag
                    // is enabled.
                    if (t.color.r + t.color.g + t.color.b < 0.5f)
                    {
                        continue;
                    }

                    DisabledColor.a = t.color.a;
                    t.color = DisabledColor;
                }
            }
        }
        if (TextMeshes != null)
        {
            for (int i = 0; i < TextMeshes.Length; i ++)
            {
                TextMesh t = TextMeshes[i];
                if (t)
                {
                    if (t.color.r + t.color.g + t.color.b < 0.5f)
                    {
                        continue;
                    }

                    DisabledColor.a = t.color.a;
                    t.color = DisabledColor;
                }
            }
        }
    }

    /// <summary>
    /// Chooses the bar sprite from owner, disabled and selected state, asks the world controller to
    /// morph to it at the current fill only when it changed, then records the owner and updates the
    /// flag sprites through SetPlayer.
    /// </summary>
    public void SetProgressBarPlayer(CYE_PLAYER new_player, bool forceBroadcast = false)
    {
        bool HasChanged = false;

        if (ProgressBarSpriteRenderer)
        {
            if (new_player == CYE_PLAYER.PLAYER1)
            {
                CurrentProgressBarSprite = IsDisabled ? DisabledProgressBarSpritePlayer1 : (IsSelected ? SelectedProgressBarSpritePlayer1 : ProgressBarSpritePlayer1);
            }
            else if (new_player == CYE_PLAYER.PLAYER2)
            {
                CurrentProgressBarSprite = IsDisabled ? DisabledProgressBarSpritePlayer2 : (IsSelected ? SelectedProgressBarSpritePlayer2 : ProgressBarSpritePlayer2);
            }
            else
            {
                CurrentProgressBarSprite = IsDisabled ? DisabledProgressBarSpriteNones : (IsSelected ? SelectedProgressBarSpriteNones : ProgressBarSpriteNones);
            }

            if (CurrentProgressBarSprite != LastProgressBarSprite)
            {
                CYEWorldController.Get().UpdateMorphSprite(ProgressBarSpriteRenderer, CurrentProgressBarSprite, LastValue);

                HasChanged = true;
            }

            LastProgressBarSprite = CurrentProgressBarSprite;
        }

        Player = new_player;

        SetPlayer(Player);
    }

    /// <summary>
    /// Clamps the value to 0..1 and updates only when it differs exactly from LastValue. With lerp,
    /// each call moves LastValue DeltaTime*10 of the way toward the target: at dt 0.02, going from
    /// 1 toward 0.5 gives 0.9. The caller must therefore keep calling every frame until the bar
    /// converges.
    /// </summary>
    public void SetProgressBarValue(float value, bool withLerp = true)
    {
        value = Mathf.Clamp(value, 0f, 1f);

        if (ProgressBarSpriteRenderer && (value != LastValue))
        {
            // lerp
            if (withLerp)
            {
                {
                    float DeltaTime = Time.deltaTime;
                    if (DeltaTime <= 0f) 
                    {
                        DeltaTime = Time.unscaledDeltaTime;
                    }
                    // A drop to 0.05 or below from above 0.2 jumps straight to the target instead
                    // of easing.
                    if ((value <= 0.05f) && (LastValue > 0.2f))
                    {
                        LastValue = value;
                    }
                    else
                    {
                        LastValue = value = Mathf.Lerp(LastValue, value, DeltaTime * 10f);
                    }
                }
            }

            CYEWorldController.Get().UpdateMorphSprite(ProgressBarSpriteRenderer, CurrentProgressBarSprite, LastValue);

            if (!withLerp)
            {
                // LastValue is what GetLastValue returns and what the next call compares against.
                LastValue = value;
            }
        }
    }

    /// <summary>
    /// Sets the alpha of every cached sprite, Text and TextMesh; the shadow gets 45%, so 0.6 gives
    /// the shadow 0.27. Passing force reapplies an unchanged value.
    /// </summary>
    public void SetOpacity(float value, bool force = false)
    {
        value = Mathf.Clamp(value, 0f, 1f);

        if ((Opacity != value) || (force))
        {
            bool SuccessSetValue = false;

            if (SpriteRenderers != null)
            {
                foreach (SpriteRenderer s in SpriteRenderers)
                {
                    Color NewColor = s.color;
                    if (s.gameObject == ShadowObject)
                    {
                        NewColor.a = value * 0.45f;
                    }
                    else
                    {
                        NewColor.a = value;
                    }
                    s.color = NewColor;
                    SuccessSetValue = true;
                }
            }

            if (TextUIs != null)
            {
                for (int i = 0; i < TextUIs.Length; i++)
                {
                    Text t = TextUIs[i];
                    if (t)
                    {
                        Color NewColor = t.color;
                        NewColor.a = value;
                        t.color = NewColor;
                    }
                }
            }

            if (TextMeshes != null)
            {
                for (int i = 0; i < TextMeshes.Length; i++)
                {
                    TextMesh t = TextMeshes[i];
                    if (t)
                    {
                        Color NewColor = t.color;
                        NewColor.a = value;
                        t.color = NewColor;
                    }
                }
            }

            // Opacity is recorded only once sprite renderers have been cached, so calls made
            // before Start are not skipped later as duplicates.
            if (SuccessSetValue)
            {
                Opacity = value;
            }
        }
    }

    /// <summary>
    /// On a change, sets the flag sprites and the bar sprite again for the new selection state.
    /// </summary>
    public void SetIsSelected(bool value)
    {
        if (IsSelected != value)
        {
            IsSelected = value;
            SetPlayer(Player);
            SetProgressBarPlayer(Player, true);
        }
    }

    /// <summary>
    /// On a change, sets the flag and bar sprites again; disabled sprites take precedence over
    /// selected ones.
    /// </summary>
    public void SetIsDisabled(bool value)
    {
        if (IsDisabled != value)
        {
            IsDisabled = value;
            SetPlayer(Player);
            SetProgressBarPlayer(Player, true);
        }
    }

    /// <summary>
    /// Shows or hides the watchtower symbol and sets the flag sprites again; the bar has no
    /// watchtower sprites, so it is left unchanged.
    /// </summary>
    public void SetIsWatchtower(bool value)
    {
        if (IsWatchtower != value)
        {
            IsWatchtower = value;

            if ((WatchtowerSymbolObject) && (WatchtowerSymbolObject.GetActive() != value))
            {
                WatchtowerSymbolObject.SetActive(value);
            }

            SetPlayer(Player);
        }
    }

    /// <summary>
    /// Moves every renderer and canvas under the first child to other sorting layers. True puts
    /// sprites on "Over2" and meshes and canvases on "Over3"; false puts sprites on "Default". The
    /// flag must have at least one child, and force skips the same-value check.
    /// </summary>
    public void SetToBeOver(bool value, bool force = false)
    {
        if ((!force) && (value == IsOver))
        {
            return;
        }

        IsOver = value;

        if (value)
        {
            // change sorting layer to over
            {
                SpriteRenderer[] Renderers = transform.GetChild(0).GetComponentsInChildren<SpriteRenderer>(true);
                foreach (SpriteRenderer s in Renderers)
                {
                    s.sortingLayerName = "Over2";
                }
            }
            {
                MeshRenderer[] Renderers = transform.GetChild(0).GetComponentsInChildren<MeshRenderer>(true);
                foreach (MeshRenderer s in Renderers)
                {
                    s.sortingLayerName = "Over3";
                }
            }
            {
                Canvas[] AllCanvases = transform.GetChild(0).GetComponentsInChildren<Canvas>(true);
                foreach (Canvas c in AllCanvases)
                {
                    c.sortingLayerName = "Over3";
                }
            }
        }
        else
        {
            // change sorting layer to default
            {
                SpriteRenderer[] Renderers = transform.GetChild(0).GetComponentsInChildren<SpriteRenderer>(true);
                foreach (SpriteRenderer s in Renderers)
                {
                    s.sortingLayerName = "Default";
                }
            }
            {
                MeshRenderer[] Renderers = transform.GetChild(0).GetComponentsInChildren<MeshRenderer>(true);
                foreach (MeshRenderer s in Renderers)
                {
                    s.sortingLayerName = "Over3";
                }
            }
            {
                Canvas[] AllCanvases = transform.GetChild(0).GetComponentsInChildren<Canvas>(true);
                foreach (Canvas c in AllCanvases)
                {
                    c.sortingLayerName = "Over3";
                }
            }
        }
    }

    /// <summary>
    /// Makes each sorter update once even if it is not visible, then clears that force flag again.
    /// </summary>
    public void UpdateSorters()
    {
        if (AllSorters != null)
        {
            foreach (CYESpriteSorter s in AllSorters)
            {
                if (s)
                {
                    s.ForceUpdateForInvisible = true;
                    s.UpdateSorter();
                    s.ForceUpdateForInvisible = false;
                }
            }
        }
    }

    /// <summary>
    /// Start runs first so the caches exist before the state is cleared. SetIsProgressBar is called
    /// while IsJustReset is true, so the plain flag is made active again even if the progress-bar
    /// flag was already off.
    /// </summary>
    public void Reset()
    {
        if (!WasStart)
        {
            Start();
        }

        TimeStampSinceLastReset = Time.time;

        MySquad = null;

        IsJustReset = true;

        SetIsProgressBar(false);

        TextMeshScaleAnimTimer = 0;
        SymbolScaleAnimTimer = 0;

        CurrentProgressBarSprite = null;
        LastProgressBarSprite = null;

        IsCooldown = false;
        LastValue = 1f;

        IsWithProgressBar = false;

        MorphingColorMultiplierID = 0;

        BlinkingDelta = 0;

        Opacity = 1f;
        SetVisible(true);

        IsDisabled = false;
        IsSelected = false;
        IsWatchtower = false;
        IsTargetFlag = false;

        // Clears only the z rotation of the visual parts and keeps x and y.
        if (VisualPartsObject)
        {
            Vector3 OldAngle = VisualPartsObject.transform.localEulerAngles;
            OldAngle.z = 0f;
            VisualPartsObject.transform.localEulerAngles = OldAngle;
        }

        Player = CYE_PLAYER.NEUTRAL;

        // A forced call puts the flag on the over layers even if IsOver already matches.
        SetToBeOver(true, true);

        SetOpacity(1f, true);

        if (SymbolObject)
        {
            SymbolObject.SetActive(true);
        }

        if (WatchtowerSymbolObject)
        {
            WatchtowerSymbolObject.SetActive(false);
        }

        if (TextMeshes != null)
        {
            for (int i = 0; i < TextMeshes.Length; i ++)
            {
                TextMesh t = TextMeshes[i];
                if (t)
                {
                    t.transform.localScale = DefaultTextMeshScale;
                }
            }
        }

        if (SymbolObject)
        {
            SymbolObject.transform.localScale = DefaultSymbolScale;
        }

        // The animator is switched off, so any pose it set stays as it was.
        if ((MyAnimator) && (MyAnimator.enabled))
        {
            MyAnimator.enabled = false;
        }
    }

    /// <summary>
    /// Bar fill currently shown, as last set by SetProgressBarValue.
    /// </summary>
    public float GetLastValue
    {
        get
        {
            return LastValue;
        }
    }
}
