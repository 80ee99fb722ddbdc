/*
 * Shows or hides a visual depending on which player owns the tile it sits on. Start looks for that
 * tile in order: the sprite sorter's tile, then the tile at the object's own position, then the
 * tile under the nearest ancestor whose name contains "Visual". It then passes that tile's player
 * to SetPlayer. SetPlayer turns renderers on only when that player equals EnableForPlayer, and
 * refreshes the sorter of any renderer that has just been turned on.
 */
using UnityEngine;

public class CYEEnableForSpecificPlayer : MonoBehaviour {

    [HideInInspector]
    public CYE_PLAYER Player = CYE_PLAYER.NONE;
    public CYE_PLAYER EnableForPlayer = CYE_PLAYER.NONE;

    CYESpriteSorter MySorter;

    void Awake () {
        MySorter = GetComponent<CYESpriteSorter>();
	}
	
	void Start () {
        CYETileController MyTile = null;
        if (!MyTile && MySorter)
            MyTile = MySorter.TileUnder;
        if (!MyTile)
            MyTile = CYEWorldController.Get().GetTileControllerAt(transform.position);
        if (!MyTile)
        {
            Vector3 WorldPos = transform.position;
            Transform VisualsObject = transform.parent;
            while (VisualsObject)
            {
                if (VisualsObject.name.Contains("Visual"))
                {
                    // The position used is that of the parent of the matching ancestor, not of the
                    // matching ancestor itself.
                    WorldPos = VisualsObject.parent.transform.position;
                    break;
                }
                else
                    VisualsObject = VisualsObject.parent;
            }
            MyTile = CYEWorldController.Get().GetTileControllerAt(WorldPos);

        }

        if (MyTile)
            SetPlayer(MyTile.Player);
	}

    public void SetPlayer (CYE_PLAYER Player)
    {
        this.Player = Player;
        if (GetComponent<Renderer>())
        {
            bool WasActive = GetComponent<Renderer>().enabled;
            GetComponent<Renderer>().enabled = this.Player == EnableForPlayer;
            if (!WasActive && GetComponent<Renderer>().enabled)
            {
                if (MySorter)
                    MySorter.UpdateSorter();
            }
        }

        // GetComponentsInChildren also returns this object's own renderer, so that renderer is set
        // a second time here, with the same result.
        Renderer[] AllRenderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer R in AllRenderers)
        {
            bool WasActive = R.enabled;
            R.enabled = this.Player == EnableForPlayer;
            if (R.enabled && !WasActive)
            {
                CYESpriteSorter Sorter = R.GetComponent<CYESpriteSorter>();
                if (Sorter)
                    Sorter.UpdateSorter();
            } 
        }
    }

}
