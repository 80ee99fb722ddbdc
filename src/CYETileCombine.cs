/*
 * Chooses the sprites for one grid tile from the eight cells around it, so that adjacent tiles of
 * the same kind join up visually. Awake caches the root renderer, the sorter and a wall flag, so
 * it has to run before Recombine. On its first call, Recombine binds a sprite container from the
 * global graphics config to the tile's comma-separated type list. Each call then finds neighbours
 * at exact offsets in the world's tile list and matches them by name tokens. The result is either
 * one whole-tile sprite on the root renderer or four quarter renderers, with every sprite chosen
 * by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYETileCombine : MonoBehaviour
{
    /// <summary>
    /// Comma-separated list of type names; the first entry is the tile's own type, and the other
    /// entries only count as the same category.
    /// </summary>
    public string TileTypeName = string.Empty;
    /// <summary>
    /// Prepended to every sprite name looked up in the container, e.g. "Big", "Single", "FC", "FTL"
    /// or a quarter name.
    /// </summary>
    public string SpriteNamePrefix = string.Empty;

    /// <summary>
    /// Set once in Awake from the raw type list, so it does not follow later changes to
    /// TileTypeName.
    /// </summary>
    private bool IsWall = false;
    /// <summary>
    /// Public so that neighbouring tiles can read it during their own Recombine; a tile that is
    /// already big stops its neighbours from counting it toward their big check.
    /// </summary>
    [HideInInspector]
    public bool IsBig = false;

    private CYETileController MyTile;
    private SpriteRenderer MySpriteRenderer;
    private CYESpriteSorter MySpriteSorter;

    /// <summary>
    /// Sorter offset used while the tile shows its Big sprite; the value cached in Awake is put
    /// back when the tile shows Single.
    /// </summary>
    public float AddZToSortingForBig;
    private float DefaultAddZToSorting;

    /// <summary>
    /// The four quarter renderers; they are shown only while the root renderer is hidden, and each
    /// one's GameObject name is the stem of its sprite name.
    /// </summary>
    public SpriteRenderer SpriteRendererTL;
    public SpriteRenderer SpriteRendererTR;
    public SpriteRenderer SpriteRendererBL;
    public SpriteRenderer SpriteRendererBR;

    /// <summary>
    /// Filled on the first Recombine in the order TL, TR, BL, BR.
    /// </summary>
    List<SpriteRenderer> MySpriteRenderers = new List<SpriteRenderer>();
    List<CYESpriteSorter> AllSpriteSorters = new List<CYESpriteSorter>();

    public GameObject MainGameObject;

    private CYESpriteCombineContainer MySpriteContainer;

    /// <summary>
    /// Guards the one-time container lookup, so the container is not looked up again if
    /// TileTypeName changes afterwards.
    /// </summary>
    private bool WasIni = false;

    void Awake()
    {
        MySpriteRenderer = GetComponent<SpriteRenderer>();
        MySpriteSorter = GetComponent<CYESpriteSorter>();
        if (MySpriteSorter)
        {
            // Cached before any Big switch changes it, so a later Single sprite can restore the
            // original offset.
            DefaultAddZToSorting = MySpriteSorter.AddZToSorting;
        }        
        if(MainGameObject)
        {
            MyTile = MainGameObject.GetComponent<CYETileController>();
        }
        CYESpriteSorter[] Childs = GetComponentsInChildren<CYESpriteSorter>(true);
        AllSpriteSorters.AddRange(Childs);
        // Plain substring test on the unnormalised list, so a name such as "StoneWall" also counts
        // as a wall.
        IsWall = TileTypeName.Contains("Wall");
    }

	// Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Rebuilds the tile's look from its current neighbours; it can be called repeatedly, and
    /// because the big roll is random, repeated calls can give different results.
    /// </summary>
    public void Recombine()
    {
        // The left operand is read before the assignment, so the loop repeats only while a pass
        // still removes something. For example, "Wall,  Floor" becomes "Wall, Floor" and then
        // "Wall,Floor".
        while(TileTypeName.Length > 1 && TileTypeName != (TileTypeName = TileTypeName.Replace(", ", ",")))
        {
        }

        string[] TypeNames = TileTypeName.Split(',');
        // The first listed name is the tile's own type; neighbours that match only a later name
        // are the right category but not the same type.
        string CurrentTypeName = TileTypeName;
        string TileTypeName2 = TileTypeName;
        if(TypeNames.Length > 0)
        {
            CurrentTypeName = TypeNames[0];
            TileTypeName2 = TypeNames[0];
        }
           
        if(!WasIni)
        {
            MySpriteRenderers.Clear();
            MySpriteRenderers.Add(SpriteRendererTL);
            MySpriteRenderers.Add(SpriteRendererTR);
            MySpriteRenderers.Add(SpriteRendererBL);
            MySpriteRenderers.Add(SpriteRendererBR);
            // First pass looks for the container whose TypeName equals the tile's own type
            // exactly.
            foreach (CYESpriteCombineContainer SpritesContainer in CYEMainConfig.Get().GraphicsSettings.SpritesCombineContainers)
            {                
                if (TileTypeName2 == SpritesContainer.TypeName)
                {
                    MySpriteContainer = SpritesContainer;
                    break;
                }
            }
            // Fallback: the first container in config order that matches any listed name. Config
            // order, not list order, decides between several matches.
            if(MySpriteContainer == null && TypeNames.Length > 0)
            {
                foreach (CYESpriteCombineContainer SpritesContainer in CYEMainConfig.Get().GraphicsSettings.SpritesCombineContainers)
                {
                    bool Found = false;
                    foreach (string TheTypeName in TypeNames)
                    {
                        if(TheTypeName == SpritesContainer.TypeName)
                        {
                            Found = true;
                            break;
                        }
                    }
                    if(Found)
                    {
                        TileTypeName2 = SpritesContainer.TypeName;
                        MySpriteContainer = SpritesContainer;                    
                        break;
                    }                    
                }                
            }
            WasIni = true;
        }

        // Every renderer, the container with at least one sprite and a non-empty world tile list
        // must be present; otherwise the tile keeps whatever sprites it already had.
        if (MainGameObject &&
            TileTypeName != string.Empty &&
            MySpriteRenderer &&
            MySpriteRenderers.Count > 0 &&
            SpriteRendererTL &&
            SpriteRendererTR &&
            SpriteRendererBL &&
            SpriteRendererBR &&
            MySpriteContainer != null &&
            MySpriteContainer.SpritesContainer.Count > 0 &&
            CYEWorldController.Get().AllObjectsWithTileTag.Count > 0)
        {
            Vector3 offset = Vector3.zero;
            bool IsTopFilled = false,
                IsBottomFilled = false,
                IsLeftFilled = false,
                IsRightFilled = false,
                IsFreeTopLeft = true,
                IsFreeTopRight = true,
                IsFreeBottomLeft = true,
                IsFreeBottomRight = true;

            // Reset before counting, so a tile that was big on an earlier call may lose that
            // state.
            IsBig = false;

            // Starts with the tile itself, and each same-type neighbour that is not big adds one,
            // so only a full ring of eight such neighbours reaches nine.
            int BigCount = 0;

            // Visits the 3x3 block around MainGameObject with x and y from -1 to 1, skipping the
            // centre.
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        BigCount++;
                        continue;
                    }
                    offset = new Vector3(x, y, 0);

                    Vector3 FindPos = MainGameObject.transform.position + offset;

                    GameObject Found = null;
                    // Linear search that takes the first object whose x and y match exactly.
                    // Positions must sit on whole-unit offsets for float equality to find
                    // neighbours.
                    foreach (GameObject Obj in CYEWorldController.Get().AllObjectsWithTileTag)
                    {
                        if (Obj)
                        {
                            if (Obj.transform.position.x == FindPos.x)
                            {
                                if (Obj.transform.position.y == FindPos.y)
                                {
                                    Found = Obj;
                                    break;
                                }
                            }
                        }
                    }

                    // Excludes the tile's own root object in case it lies at the probed position.
                    if (Found && Found != MainGameObject)
                    {
                        if (Found.transform.position.x == FindPos.x)
                        {
                            if (Found.transform.position.y == FindPos.y)
                            {
                                bool IsRightCategory = false;
                                bool IsSameType = false;
                                // Turns the object name into space-separated tokens. "Wall(Clone)"
                                // gives "Wall" plus an empty token, and "Floor (3)" gives "Floor",
                                // empty tokens and "3". A token must equal a type name exactly.
                                string ObjName = Found.name.Replace("(Clone)", " ");
                                ObjName = ObjName.Replace("(", " ");
                                ObjName = ObjName.Replace(")", " ");
                                string[] ObjNames = ObjName.Split(' ');
                                if (TypeNames.Length > 0)
                                {
                                    // Listed names are tried in order, and the first one the
                                    // neighbour carries decides. Only a match on the first name
                                    // marks it as the same type.
                                    foreach (string TheTypeName in TypeNames)
                                    {
                                        bool Found2 = false;
                                        if (ObjNames.Length > 0)
                                        {
                                            foreach (string ON in ObjNames)
                                            {
                                                if (ON == TheTypeName)
                                                {
                                                    Found2 = true;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (Found.name.Contains(TheTypeName))
                                            {
                                                Found2 = true;
                                            }
                                        }
                                        if (Found2)
                                        {
                                            IsRightCategory = true;

                                            if (TheTypeName == CurrentTypeName)
                                            {
                                                IsSameType = true;
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    bool Found2 = false;
                                    if (ObjNames.Length > 0)
                                    {
                                        foreach (string ON in ObjNames)
                                        {
                                            if (ON == CurrentTypeName)
                                            {
                                                Found2 = true;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (Found.name.Contains(CurrentTypeName))
                                        {
                                            Found2 = true;
                                        }
                                    }
                                    if (Found2)
                                    {
                                        IsRightCategory = true;
                                        IsSameType = true;
                                    }
                                }
                                if (IsRightCategory)
                                {
                                    if (IsSameType)
                                    {
                                        // Only same-type neighbours can add to the big count, and
                                        // only while they are not big themselves.
                                        CYETileCombine Other = Found.GetComponentInChildren<CYETileCombine>();
                                        if (Other)
                                        {
                                            if (!Other.IsBig)
                                            {
                                                BigCount++;
                                            }
                                        }
                                    }
                                    // Diagonal neighbours of the right category mark that corner
                                    // as occupied; IsFree* therefore means "diagonal cell empty".
                                    if (x < 0 && y > 0) // TL
                                    {
                                        IsFreeTopLeft = false;
                                    }
                                    else if (x > 0 && y > 0) // TR
                                    {
                                        IsFreeTopRight = false;
                                    }
                                    else if (x < 0 && y < 0) // BL
                                    {
                                        IsFreeBottomLeft = false;
                                    }
                                    else if (x > 0 && y < 0) // BR
                                    {
                                        IsFreeBottomRight = false;
                                    }
                                    else if (x <= 1 && y <= 1)
                                    {
                                        if (y < 0) //Bottom
                                        {
                                            IsBottomFilled = true;
                                        }
                                        else if (y > 0) //Top
                                        {
                                            IsTopFilled = true;
                                        }
                                        else if (x < 0) // Left
                                        {
                                            IsLeftFilled = true;
                                        }
                                        else if (x > 0) // Right
                                        {
                                            IsRightFilled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (BigCount >= 9)
            {
                // Random roll, so only some tiles whose neighbourhood qualifies actually become
                // big.
                if (Random.value > 0.4123456f)
                {
                    IsBig = true;
                }
            }
           
            // Starts hidden; it is shown again only if a whole-tile sprite below is found,
            // otherwise the quarter renderers take over.
            MySpriteRenderer.enabled = false;
            // && binds tighter than ||, so this branch runs when the tile is big, or when all four
            // sides are empty while all four diagonals are occupied.
            if (!IsTopFilled && !IsBottomFilled && !IsLeftFilled && !IsRightFilled &&
                !IsFreeTopLeft && !IsFreeTopRight && !IsFreeBottomLeft && !IsFreeBottomRight ||
                IsBig)
            {
                MySpriteRenderer.enabled = false;
                foreach (Sprite TheSprite in MySpriteContainer.SpritesContainer)
                {
                    // Looks for prefix+"Big" or prefix+"Single"; if no sprite has that name, the
                    // root stays hidden.
                    if ((IsBig && TheSprite.name == SpriteNamePrefix + "Big") ||
                         (!IsBig && TheSprite.name == SpriteNamePrefix + "Single"))
                    {
                        MySpriteRenderer.sprite = TheSprite;
                        MySpriteRenderer.enabled = true;
                        if (MySpriteSorter)
                        {
                            if (IsBig)
                            {
                                MySpriteSorter.AddZToSorting = AddZToSortingForBig;
                            }
                            else
                            {
                                MySpriteSorter.AddZToSorting = DefaultAddZToSorting;
                            }
                            // The force flag is raised only around this UpdateSorter call and is
                            // then cleared.
                            MySpriteSorter.ForceUpdateForInvisible = true;
                            MySpriteSorter.UpdateSorter();
                            MySpriteSorter.ForceUpdateForInvisible = false;
                        }
                        break;
                    }
                }
            }
            // Walls never use a top inner-corner notch in the usual way. TL or TR becomes "free"
            // only when that side is empty, the bottom is filled and the lower diagonal is
            // occupied; BL or BR later renders "TL_FIX" or "TR_FIX" in that case.
            if (IsWall)
            {
                IsFreeTopLeft = false;
                if (!IsLeftFilled && IsBottomFilled && !IsFreeBottomLeft)
                {
                    IsFreeBottomLeft = false;
                    IsFreeTopLeft = true;                    
                }
                IsFreeTopRight = false;
                if (!IsRightFilled && IsBottomFilled && !IsFreeBottomRight)
                {
                    IsFreeBottomRight = false;
                    IsFreeTopRight = true;                    
                }
            }
            else
            {

                // After this step, a corner stays free only as an inner notch: both adjacent sides
                // filled and the diagonal between them empty.
                if (!IsTopFilled || !IsLeftFilled)
                {
                    IsFreeTopLeft = false;
                }
                if (!IsTopFilled || !IsRightFilled)
                {
                    IsFreeTopRight = false;
                }
            }
            // The bottom corners use the same notch rule for walls and non-walls.
            if (!IsBottomFilled || !IsLeftFilled)
            {
                IsFreeBottomLeft = false;
            }
            if (!IsBottomFilled || !IsRightFilled)
            {
                IsFreeBottomRight = false;
            }


            // With no notches and no big state, the tile uses one edge sprite. When the Single
            // branch above also ran, this lookup uses "FTLBR" and, if such a sprite exists,
            // replaces the one just set.
            if (!IsFreeTopLeft && !IsFreeTopRight && !IsFreeBottomLeft && !IsFreeBottomRight && !IsBig)
            {
                string SNS = "F";
                // Each letter marks a side with no matching neighbour. For example, top and left
                // empty with bottom and right filled gives "FTL".
                string T = !IsTopFilled ? "T" : string.Empty;
                string B = !IsBottomFilled ? "B" : string.Empty;
                string L = !IsLeftFilled ? "L" : string.Empty;
                string R = !IsRightFilled ? "R" : string.Empty;
                // All four sides filled gives "FC" instead of a bare "F".
                if(IsTopFilled && IsBottomFilled && IsLeftFilled && IsRightFilled)
                {
                    SNS = "FC";
                }
                else
                {
                    SNS += T + L + B + R;
                }
                SNS = SpriteNamePrefix + SNS;
                foreach (Sprite TheSprite in MySpriteContainer.SpritesContainer)
                {
                    if (TheSprite.name == SNS)
                    {
                        MySpriteRenderer.sprite = TheSprite;
                        MySpriteRenderer.enabled = true;
                        break;
                    }
                }

            }            


            foreach (SpriteRenderer TheRend in MySpriteRenderers)
            {
                // The quarters and the root are mutually exclusive; the quarters appear whenever
                // no whole-tile sprite was found.
                TheRend.enabled = !MySpriteRenderer.enabled;
                if (TheRend.enabled)
                {
                    // The sprite name is built around the renderer's own GameObject name, e.g. a
                    // renderer named "TL" with top and left filled looks up prefix+"TTLL".
                    string SNS = TheRend.name;
                    if (IsWall)
                    {
                        // For walls the FIX cases are checked first, in this order, and the first
                        // one that fits replaces the whole name. BL and BR take the top FIX
                        // sprites for the wall case set up earlier.
                        if (IsBottomFilled && !IsLeftFilled && IsFreeTopLeft && TheRend == SpriteRendererBL)
                        {
                            SNS = "TL_FIX";
                        }
                        else if (IsBottomFilled && !IsRightFilled && IsFreeTopRight && TheRend == SpriteRendererBR)
                        {
                            SNS = "TR_FIX";
                        }
                        else if (IsFreeTopLeft && IsTopFilled && IsLeftFilled && TheRend == SpriteRendererTL)
                        {
                            SNS = "TL_FIX";
                        }
                        else if (IsFreeTopRight && IsTopFilled && IsRightFilled && TheRend == SpriteRendererTR)
                        {
                            SNS = "TR_FIX";
                        }
                        else if (IsFreeBottomLeft && IsBottomFilled && IsLeftFilled && TheRend == SpriteRendererBL)
                        {
                            SNS = "BL_FIX";
                        }
                        else if (IsFreeBottomRight && IsBottomFilled && IsRightFilled && TheRend == SpriteRendererBR)
                        {
                            SNS = "BR_FIX";
                        }
                        else
                        {
                            // Each quarter is tagged only with the sides it touches: T or B is
                            // prepended and L or R is appended.
                            if (IsTopFilled)
                            {
                                if (TheRend == SpriteRendererTL || TheRend == SpriteRendererTR)
                                {
                                    SNS = "T" + SNS;
                                }
                            }
                            if (IsBottomFilled)
                            {
                                if (TheRend == SpriteRendererBL || TheRend == SpriteRendererBR)
                                {
                                    SNS = "B" + SNS;
                                }
                            }
                            if (IsLeftFilled)
                            {
                                if (TheRend == SpriteRendererTL || TheRend == SpriteRendererBL)
                                {
                                    SNS += "L";
                                }
                            }
                            if (IsRightFilled)
                            {
                                if (TheRend == SpriteRendererTR || TheRend == SpriteRendererBR)
                                {
                                    SNS += "R";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-walls build the side-tagged name first; a notch on this renderer's
                        // own corner then replaces it.
                        if(IsTopFilled)
                        {
                            if (TheRend == SpriteRendererTL || TheRend == SpriteRendererTR)
                            {
                                SNS = "T" + SNS;
                            }
                        }
                        if (IsBottomFilled)
                        {
                            if (TheRend == SpriteRendererBL || TheRend == SpriteRendererBR)
                            {
                                SNS = "B" + SNS;
                            }
                        }
                        if (IsLeftFilled)
                        {
                            if (TheRend == SpriteRendererTL || TheRend == SpriteRendererBL)
                            {
                                SNS += "L";
                            }
                        }
                        if (IsRightFilled)
                        {
                            if (TheRend == SpriteRendererTR || TheRend == SpriteRendererBR)
                            {
                                SNS += "R";
                            }
                        }
                        // Only the quarter that owns a free corner gets that corner's FIX sprite.
                        // For example, TL with top and left filled and the top-left diagonal empty
                        // becomes "TL_FIX".
                        if (IsFreeTopLeft && TheRend == SpriteRendererTL)
                        {
                            SNS = "TL_FIX";
                        }
                        else if (IsFreeTopRight && TheRend == SpriteRendererTR)
                        {
                            SNS = "TR_FIX";
                        }
                        else if(IsFreeBottomLeft && TheRend == SpriteRendererBL)
                        {
                            SNS = "BL_FIX";
                        }
                        else if(IsFreeBottomRight && TheRend == SpriteRendererBR)
                        {
                            SNS = "BR_FIX";
                        }
                    }
                    SNS = SpriteNamePrefix + SNS;
                    // If no sprite carries the built name, the renderer keeps its previous sprite
                    // but stays enabled.
                    foreach (Sprite TheSprite in MySpriteContainer.SpritesContainer)
                    {
                        if (TheSprite.name == SNS)
                        {
                            TheRend.sprite = TheSprite;
                            break;
                        }
                    }
                }
            }
        }
    }
}
