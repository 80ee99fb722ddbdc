/*
 * Evaluates a goal that completes when MyPlayer has no living squad left. Each Update, until
 * completion or failure, CheckCanBeCompleted scans world squads, skipping those with no people HP,
 * killed ones and those whose CanMeleeWithHis is true. If the enemy runs out of squads while
 * MyPlayer still has some, the goal fails permanently. With RequiredSeizedAllMyTiles, every
 * enterable tile of MyPlayer must also be occupied; otherwise losing the last squad clears
 * CanBeAchieved instead of completing.
 */
using UnityEngine;

public class CYELetTheEnemiesCrushYouGoal : CYEMissionGoal {

	public bool RequiredSeizedAllMyTiles = false;

	/// <summary>
	/// Tiles of MyPlayer holding any squad at the previous unpaused, unfinished check; the current
	/// check compares against this older value.
	/// </summary>
	private int	PreviousSquadsOnMyTilesCount = 0;

	[HideInInspector]
	public bool	WasStart = false;
	
	static private int	MyHashType = "CYELetTheEnemiesCrushYouGoal".GetHashCode();

	static public	int GetMyHashType()
	{
		return MyHashType;
	}

	void	Awake() {
		
		base.Awake();
		
		this.TypeHash = MyHashType;
	}

	void	Start ()
	{
		base.Start();

		this.WasStart = true;
	}

	private bool CheckCanBeCompleted()
	{
		bool	result = true;
		
		bool	enemyPlayerWasFound = false;
		bool	myPlayerWasFound = false;

		if(this.RequiredSeizedAllMyTiles)
		{
			int	found_squads_on_my_tiles_count = 0;
			int	my_tiles_count = 0;
			
			foreach(CYETileController cur_tile in CYEWorldController.Get().AllTiles)
			{
				if(cur_tile.Enterable)
				{
					if(cur_tile.Player == this.MyPlayer)
					{
						// A tile counts as occupied only when a squad on it has CanMeleeWithHis
						// false; the break counts each tile once.
						if(cur_tile.SquadsList.Count > 0)
						{
							foreach(CYESquadController cur_squad in cur_tile.SquadsList)
							{
								if(!cur_squad.CanMeleeWithHis)
								{
						    		found_squads_on_my_tiles_count++;
						    		break;
								}
							}
						}
						my_tiles_count++;
					}
				}
			}
			
			// Example: 4 tiles of MyPlayer with 3 occupied makes result false; the stored previous
			// count counts tiles with any squad, including those with CanMeleeWithHis true.
			if(this.PreviousSquadsOnMyTilesCount < my_tiles_count || found_squads_on_my_tiles_count < my_tiles_count)
			{
				result = false;
			}
			
			if(Time.timeScale > 0f && !CYEWorldController.Get().FinishedGame)
			{
				this.PreviousSquadsOnMyTilesCount = 0;
				foreach(CYETileController cur_tile in CYEWorldController.Get().AllTiles)
				{
					if(cur_tile.Enterable)
					{
						if(cur_tile.Player == this.MyPlayer)
						{
							if(cur_tile.SquadsList.Count > 0)
							{
							    this.PreviousSquadsOnMyTilesCount++;
							}
						}
					}
				}
			}
		}
		
		foreach(CYESquadController cur_squad in CYEWorldController.Get().AllSquads)
		{
			if(cur_squad.PeopleHPSumValue + cur_squad.InactivePeopleHPSumValue <= 0f)
			{
				continue;
			}
			
			bool	killed = cur_squad.IsKilled;
			
			if(cur_squad && !killed)
			{
				bool	is_corpse_squad = cur_squad.CanMeleeWithHis;
				if(is_corpse_squad)
				{
					continue;
				}
				
				CYE_PLAYER	sq_player = cur_squad.Player;
				if(sq_player == this.MyPlayer)
				{
					myPlayerWasFound = true;
				}
				else if(sq_player == this.EnemyPlayer)
				{
					enemyPlayerWasFound = true;
				}
			}
		}
		
		// With no squads of MyPlayer, an unmet tile condition clears CanBeAchieved; with squads of
		// MyPlayer but none of the enemy, the goal fails permanently.
		if(!myPlayerWasFound)
		{
			if(!result)
			{
				this.CanBeAchieved = false;
			}
		}
		else if(!enemyPlayerWasFound)
		{
			this.SetPermanentlyCantBeAchieved();
			this.CanBeAchieved = false;
		}

		bool	ret = (!myPlayerWasFound) && this.CanBeAchieved;
		
		return ret;
	}
	
	void Update () {
		
		base.Update();
		
		if(this.IsCompleted || !this.CanBeAchieved || !this.PermanentlyCanBeAchieved)
		{
			return;
		}
		
		bool	isCompleted = CheckCanBeCompleted();
		
		if (isCompleted && !this.IsCompleted)
		{
			{
				if(this.SetIsCompleted())
				{
					CYEMissionController.Get().UpdateMissionGoalsState();
					
					CYEGameStateController.Get().SaveState();

                    this.CheckCanShowStuff();
				}
			}
		}
	}
}
