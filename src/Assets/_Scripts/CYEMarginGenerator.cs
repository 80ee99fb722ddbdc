/*
 * Surrounds the world bounds with margin tiles, built once. On the first Update with a prefab set,
 * it spans the camera view, widened to cover the world horizontally plus six units on each side.
 * It then places a prefab copy at every grid step that lies outside GlobalBounds. Copies go under
 * a "MarginsContainer" object and are recorded in AllMarginTiles and MarginBounds, and the row
 * just above the world is also added to the world's TopMarginTiles. A later Update disables the
 * sprite sorters on every recorded tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEMarginGenerator : MonoBehaviour 
{
    public GameObject MarginPrefabObject = null;
    [HideInInspector]
    public bool WasBuild = false;
    [HideInInspector]
    public Bounds MarginBounds = new Bounds();

    [HideInInspector]
    public List<CYEMarginTile> AllMarginTiles = new List<CYEMarginTile>();

    bool WasDisableSorters = false;
    // Use this for initialization
    void Awake()
    {
        AllMarginTiles.Clear();
    }

	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        // This check precedes the build block, so sorters are disabled on an Update after the
        // build frame, never within it.
        if (!WasDisableSorters && WasBuild)
        {
            foreach(CYEMarginTile MarginTile in AllMarginTiles)
            {
                if (MarginTile && MarginTile.AllSorters.Length > 0)
                {
                    foreach(CYESpriteSorter Sorter in MarginTile.AllSorters)
                    {
                        Sorter.enabled = false;
                    }
                }
            }

            WasDisableSorters = true;
        }

        if (!WasBuild && MarginPrefabObject)
        {
            Vector3 LeftBound = CYEWorldController.Get().GlobalBounds.min;
            Vector3 RightBound = CYEWorldController.Get().GlobalBounds.max;

            Vector3 ScreenMin = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
            Vector3 ScreenMax = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));


            // Example: a world X range of 0 to 10 and a view of -3 to 7 give -3 to 10, then -9 to
            // 16 after the six-unit padding.
            if(ScreenMin.x > LeftBound.x)
            {
                ScreenMin.x = LeftBound.x;
            }

            if(ScreenMax.x < RightBound.x)
            {
                ScreenMax.x = RightBound.x;
            }

            ScreenMin.x -= 6;
            ScreenMax.x += 6;

            ScreenMin.y -= 0.25f;
            ScreenMax.y += 0.25f;


            ScreenMin = CYEWorldController.Get().SnapToTileGrid(ScreenMin);
            ScreenMax = CYEWorldController.Get().SnapToTileGrid(ScreenMax);

            GameObject CreatedObject = new GameObject("MarginsContainer");
            CreatedObject.transform.parent = CYEWorldController.Get().transform;

            // Steps one unit at a time from the snapped minimum, treating the span as a grid of
            // unit cells.
            for (float i = ScreenMin.x; i <= ScreenMax.x; i++)
            {
                for (float j = ScreenMin.y; j <= ScreenMax.y; j++)
                {
                    Vector3 TilePosition = new Vector3(i, j, 0);

                    if (TilePosition.x < LeftBound.x || TilePosition.x > RightBound.x || TilePosition.y < LeftBound.y || TilePosition.y > RightBound.y)
                    {
                        GameObject Obj = Instantiate(MarginPrefabObject, TilePosition, Quaternion.identity) as GameObject;

                        CYEMarginTile MarginTile = Obj.GetComponent<CYEMarginTile>();

                        AllMarginTiles.Add(MarginTile);

                        Bounds TileColliderBounds = new Bounds(TilePosition, new Vector3(1,1,1));

                        MarginBounds.Encapsulate(TileColliderBounds);
                        Obj.transform.parent = CreatedObject.transform;

                        // Picks out, within the world's X range, the row lying strictly between
                        // the top edge and one unit above it.
                        if (TilePosition.x >= LeftBound.x && TilePosition.x <= RightBound.x && TilePosition.y > RightBound.y && TilePosition.y < RightBound.y + 1)
                        {
                            if (Obj.GetComponent<CYEMarginTile>())
                            {
                                CYEWorldController.Get().TopMarginTiles.Add(Obj.GetComponent<CYEMarginTile>());
                            }
                        }
                    }
                }
            }

            WasBuild = true;
        }
	}
}
