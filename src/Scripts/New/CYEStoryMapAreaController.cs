/*
 * Tracks whether one story map area is unlocked and applies that state to each enterable tile in
 * TilesInArea: which side owns it, its exclamation mark, and whether bonus battles and villages on
 * it are shown. SetIsUnlockedState does all the work. Update calls it once, after the story map
 * controller reports it is initialized, and OnDrawGizmos calls it before Awake has run. Calls that
 * change the state set the story map controller's DoUpdateFadeTiles flag, and unlocked or won
 * tiles widen its MaxXVisiblePos.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class CYEStoryMapAreaController : MonoBehaviour
{
	public bool IsUnlocked;

	

    [HideInInspector]
    public bool IsJustUnlocked; //is unlocked while we are inside, i.e. going next battle!
	

	
	/// <summary>
	/// WasAwake is false until Awake runs, so OnDrawGizmos can preview ownership beforehand; WasIni
	/// stays false during the first pass from Update.
	/// </summary>
	private bool WasAwake = false;
	private bool WasIni = false;
	
	[HideInInspector]
	public List<CYETileController> TilesInArea = new List<CYETileController>();
	
	[HideInInspector]
	public List<CYEFadeOutTile> FadeTiles = new List<CYEFadeOutTile>();
	
	[HideInInspector]
	public int WorldMapAreaID = -1;
	
	// Use this for initialization
	void Awake () 
	{
        IsJustUnlocked = false;
		WasAwake = true;

        
		FadeTiles.Clear();



	
	}
	
	void Start () 
	{
	}
	
	public void SetIsUnlockedState(bool newUnlockedState, bool isJust = false)
	{

        // isJust latches IsJustUnlocked, which forces the area unlocked for this call only, since
        // it is cleared at the end.
        if (isJust)
        {
            IsJustUnlocked = true;
        }
        if (IsJustUnlocked)
        {
            newUnlockedState = true;
        }
		
		// A just-unlocked call always flags the fade tiles for refresh, even when IsUnlocked was
		// already true.
		if (IsUnlocked != newUnlockedState || isJust) 
		{
			CYEWorldController.Get ().StoryMapController.DoUpdateFadeTiles = true;
		}
		
		IsUnlocked = newUnlockedState;

        if (IsJustUnlocked)
            Debug.Log("SetIsUnlockedState " + newUnlockedState + " " + isJust +" "+ IsJustUnlocked);

		foreach(CYETileController tile in TilesInArea)
		{
			if (tile == null || !tile.Enterable) continue;
			// A tile counts as won only if its battle is active and enabled and has a won
			// BattleState, a won village, or respect points above zero.
			bool WasWon = false;
			if (tile.StoryBattleOnTile != null && tile.StoryBattleOnTile.isActiveAndEnabled)
			{
				if (tile.StoryBattleOnTile.BattleState != null && tile.StoryBattleOnTile.BattleState.WasWon)
				{
					WasWon = true;
				}

                if (tile.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>() && tile.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>().IsWon)
                {
                    WasWon = true;
                }

				if (tile.StoryBattleOnTile.ObtainedRespectPoints>0)
				{
					WasWon = true;
				}
				
			}

            // Only plain unvisited battles, not villages or bonus battles, get a marker; the null
            // check keeps repeated passes from adding a second one.
            if (tile.StoryBattleOnTile != null && !tile.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>() && !tile.StoryBattleOnTile.GetComponent<CYEStoryMapBonusBattleController>() && !tile.StoryBattleOnTile.WasVisited && tile.StoryBattleOnTile.ExclamationMarkObject == null)
            {
                tile.StoryBattleOnTile.ExclamationMarkObject = Instantiate(CYEWorldController.Get().StoryMapController.ExclamationMarkPrefab, tile.transform.position, Quaternion.identity) as GameObject;
                tile.StoryBattleOnTile.ExclamationMarkObject.transform.parent = tile.StoryBattleOnTile.transform;
            }

			
			// Example: a won battle claims its tile even in a locked area, while a tile with an
			// unwon battle goes to PLAYER2 even when the area is unlocked.
			if ((IsUnlocked && tile.StoryBattleOnTile==null) || WasWon)
			{
				if (tile.PlayerProperty != CYE_PLAYER.NONE)
					tile.IsUnlockedStoryMapArea = true; //should change the player property inside indeed
				// PLAYER1 is set only on the first pass or for won tiles, and never during a
				// just-unlocked pass.
				if (!WasIni || WasWon)
				{
                    if (!IsJustUnlocked)
                        tile.PlayerProperty = CYE_PLAYER.PLAYER1;
                    
				}
				// Example: a tile at x = 10 raises MaxXVisiblePos to at least 12.5.
				CYEWorldController.Get().StoryMapController.MaxXVisiblePos = Mathf.Max(	CYEWorldController.Get().StoryMapController.MaxXVisiblePos, 
					                                                                   	tile.transform.position.x+2.5f); //a little bit more than tile size to be fine
			}
			else
			{
				tile.PlayerProperty = CYE_PLAYER.PLAYER2;
			}
			
			// Objects are switched on or off only after Awake, never in the gizmo preview.
			if (WasAwake)
			{
				if (tile.StoryBattleOnTile != null)
				{
					//switch it off first then!
					if (tile.StoryBattleOnTile.GetComponent<CYEStoryMapBonusBattleController>()!=null ||
					    tile.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>()!=null)
					{
						tile.StoryBattleOnTile.gameObject.SetActive(IsUnlocked);
					}
				}
			}
		}



        IsJustUnlocked = false;

        
	}
	
	void OnDrawGizmos()
	{
		if (!WasAwake)
		{

			SetIsUnlockedState(IsUnlocked, false);

		}
		
	}

    void Update()
    {
        if (!WasIni && CYEWorldController.Get().StoryMapController.IsInitialized ())
		{
			SetIsUnlockedState(IsUnlocked, IsJustUnlocked);
			WasIni = true;
		}
    }
}
