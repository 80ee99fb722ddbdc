/*
 * Adjusts one margin tile against the tile one unit below it. Its side sprite shows only when it
 * stands more than a unit above that neighbour, and over water a flipped child sprite is placed as
 * a reflection below the water line. Awake caches renderers and registers the object with the
 * world controller, Start finds the lower tile, and LateUpdate applies the rules every frame.
 * UpdateTileSprite restores the sprite seen at Awake.
 */
using UnityEngine;

public class CYEMarginTile : MonoBehaviour
{
    CYETileController LowerTile = null;

    [HideInInspector]
    public CYESpriteSorter[] AllSorters;

    [HideInInspector]
    public SpriteRenderer SpriteToMirror;

    [HideInInspector]
    public SpriteRenderer TileSpriteRender;

    [HideInInspector]
    public SpriteRenderer TileSideSprite;


    Sprite DefaultSprite;
    float DefaultSpriteToMirrorYPos;

    int WasFirstIni = 2;
    void Awake()
    {
        TileSpriteRender = GetComponent<SpriteRenderer>();

        if(TileSpriteRender)
        {
            DefaultSprite = TileSpriteRender.sprite;
        }

        CYEWorldController.Get().AllObjectsWithTileTag.Add(gameObject);

        // Children are found by exact name; without a "Side" or "SpriteToMirror" child, that
        // feature stays off.
        Transform SideSpriteObject = transform.Find("Side");

        if (SideSpriteObject)
        {
            TileSideSprite = SideSpriteObject.GetComponent<SpriteRenderer>();
        }

        Transform SpriteToMirrorObject = transform.Find("SpriteToMirror");
        if (SpriteToMirrorObject)
        {
            SpriteToMirror = SpriteToMirrorObject.gameObject.GetComponent<SpriteRenderer>();
            SpriteToMirror.enabled = false;

            DefaultSpriteToMirrorYPos = SpriteToMirror.transform.localPosition.y;

            

            // Negating the Y scale turns the mirror sprite upside down so it reads as a
            // reflection.
            SpriteToMirror.transform.localScale = new Vector3(SpriteToMirror.transform.localScale.x, -SpriteToMirror.transform.localScale.y, SpriteToMirror.transform.localScale.z);
        }

        AllSorters = GetComponentsInChildren<CYESpriteSorter>();
    }

	void Start () 
	{
        // LateUpdate depends on this neighbour; if there is none, the side sprite is destroyed.
        LowerTile = CYEWorldController.Get().GetTileControllerAt(transform.position + new Vector3(0, -1, 0));
	}

    void LateUpdate()
    {
        if (LowerTile)
        {
            if (TileSideSprite && TileSpriteRender && LowerTile.TileSpriteRender)
            {
                // A drop of one unit or less hides the side face and a larger drop shows it; the
                // GetActive checks avoid calling SetActive every frame.
                if ((TileSpriteRender.transform.position.y - LowerTile.TileSpriteRender.transform.position.y) <= 1)
                {
                    if (TileSideSprite.gameObject.GetActive())
                    {
                        TileSideSprite.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (!TileSideSprite.gameObject.GetActive())
                    {
                        TileSideSprite.gameObject.SetActive(true);
                    }
                }
            }

            if (LowerTile.IsWater && SpriteToMirror)
            {
                // The water line is taken as half a unit above the lower tile's sprite object.
                float FakeLowerTileHeight = LowerTile.TileSpriteObject.transform.position.y + 0.5f;

                float TileYOffsetToPlaceSpriteMirror = TileSpriteRender.transform.position.y + DefaultSpriteToMirrorYPos - FakeLowerTileHeight;


                float LowerTileYOffsetFix = 0 - LowerTile.TileSpriteObject.transform.localPosition.y;

                // Places the sprite as far below the water line as it sits above it. Example: tile
                // at y 5, mirror offset 0.3 and lower sprite object at y 4 with local y 0 give a
                // line at 4.5, a height of 0.8 and a mirror at y 3.7. A negative local y on the
                // lower sprite raises the mirror by that amount.
                SpriteToMirror.transform.position = new Vector3(SpriteToMirror.transform.position.x, FakeLowerTileHeight - (TileYOffsetToPlaceSpriteMirror - LowerTileYOffsetFix), SpriteToMirror.transform.position.z);


                //Fix MarginTile sideSpriteRender
                if (TileSideSprite)
                {
                    if (TileSpriteRender && LowerTile.TileSpriteRender)
                    {
                        // Draws the side just behind the lower tile, and the reflection 150 orders
                        // behind the side.
                        TileSideSprite.sortingOrder = LowerTile.TileSpriteRender.sortingOrder - 1;
                    }
                    SpriteToMirror.sortingOrder = TileSideSprite.sortingOrder - 150;
                }
            }
        }
        else
        {
            //Fix MarginTile sideSpriteRender
            if (TileSideSprite)
            {
                Destroy(TileSideSprite.gameObject);
            }
        }

        if (WasFirstIni == 1)
        {
            foreach (Transform MarginSpriteObject in transform)
            {
                CYESpriteSorter Sorter = MarginSpriteObject.GetComponent<CYESpriteSorter>();
                if (Sorter)
                {
                    Sorter.enabled = false;
                }
            }
        }

        WasFirstIni = 0;

        if (WasFirstIni != 0)
        {
            WasFirstIni--;
        }
    }

    public void UpdateTileSprite()
    {
        if (TileSpriteRender)
        {
            TileSpriteRender.sprite = DefaultSprite;
        }
    }
}
