/*
 * Start snaps the object's position to the world tile grid and caches the tile controller at that
 * spot. ForceStart re-reads the tile at the current position without snapping.
 */
using UnityEngine;

public class CYEStaticObjectController : MonoBehaviour {

    protected CYETileController MyTile;

	// Use this for initialization
	public void Start () {
        this.transform.position = CYEWorldController.Get().SnapToTileGrid(this.gameObject.transform.position);
        MyTile = CYEWorldController.Get().GetTileControllerAt(this.transform.position);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void ForceStart()
    {
        MyTile = CYEWorldController.Get().GetTileControllerAt(this.transform.position);
    }

    public CYETileController Tile { get { return MyTile; } }

}
