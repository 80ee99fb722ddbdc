/*
 * Blocks the tile under this object while it is active. Awake registers the locker in the world's
 * AllTileLockers and hides its sprite. On its first call, UpdateState finds the tile at the
 * locker's position and remembers that tile's Enterable value. An active locker then makes the
 * tile unenterable and darkens it, while an inactive locker, and OnDestroy, restore the remembered
 * value.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYETileLocker : MonoBehaviour {

    private CYETileController UnderTile;
    private bool PrevIsEnterable;

	private bool WasIni = false;

    // Use this for initialization
    void Awake () {
		CYEWorldController.Get().AllTileLockers.Add(this);
        GetComponent<SpriteRenderer>().enabled = false;
	}

    private void Ini() 
    {
        UnderTile = CYEWorldController.Get().GetTileControllerAt(transform.position);
        if (UnderTile!= null)
        {
            PrevIsEnterable = UnderTile.Enterable;
        }
        WasIni = true;
    }

    public void UpdateState()
    {
        if (!WasIni)
        {
            Ini();
        }
        if (isActiveAndEnabled && gameObject.activeInHierarchy)
        {
            UnderTile.Enterable = false;
            UnderTile.DestTileBlackout = CYETileSubsidenceController.Get().UnachievableTileDarkening;
        }
        else
        {
            UnderTile.Enterable = PrevIsEnterable;
        }
    }

    void OnDestroy()
    {
        if (UnderTile != null)
        {
            UnderTile.Enterable = PrevIsEnterable;
        }
        if (CYEWorldController.Get()!= null)
        {
            CYEWorldController.Get().AllTileLockers.Remove(this);
        }
    }

}
