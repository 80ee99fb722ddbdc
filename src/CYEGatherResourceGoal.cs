/*
 * Tracks a resource-gathering goal. Each Update, until completion or failure, it reads MyPlayer's
 * total extracted quantity for matching resource types from CYEMainResourcesController. The goal
 * completes once that quantity reaches RequiredTotalExtractedQuantity. With FailIfAllEnemiesDie
 * set, it fails permanently when no enemy squad has people HP left.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEGatherResourceGoal : CYEMissionGoal {

	public string ResourceType = string.Empty;

	public float RequiredTotalExtractedQuantity = 10f;
	[HideInInspector]
	public float TotalExtractedQuantity = 0f;

	public bool	FailIfAllEnemiesDie = false;

	[HideInInspector]
	public	bool	WasStart = false;
	
	static private int	MyHashType = "CYEGatherResourceGoal".GetHashCode();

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


	public override	string	GetCompiledString(string source_string)
	{
		if(source_string == null || source_string == string.Empty) return string.Empty;

		string	result_string = base.GetCompiledString(source_string);
		result_string = result_string.Replace("[ResourceType]", this.ResourceType);
		// A required quantity of 0 or below becomes an empty string.
		result_string = result_string.Replace("[RequiredTotalExtractedQuantity]", this.RequiredTotalExtractedQuantity > 0f ? this.RequiredTotalExtractedQuantity.ToString() : string.Empty);

		return result_string;
	}

	private bool CheckCanBeCompleted()
	{
		bool	result = false;

		// Enemy squads count while their active plus inactive people HP is above zero; with none
		// left the goal fails permanently.
		if(this.FailIfAllEnemiesDie)
		{
			int	squadsCount = 0;
			foreach(CYESquadController cur_squad in CYEWorldController.Get().AllSquads)
			{
				if(cur_squad.PeopleHPSumValue + cur_squad.InactivePeopleHPSumValue <= 0f)
				{
					continue;
				}

				if(cur_squad.Player == this.EnemyPlayer)
				{
					squadsCount++;
				}
			}

			if(squadsCount <= 0)
			{
				this.CanBeAchieved = false;
				this.SetPermanentlyCantBeAchieved();
			}
		}

		if(this.CanBeAchieved && this.ResourceType != string.Empty && this.RequiredTotalExtractedQuantity > 0f && CYEMainResourcesController.Get())
		{
			// Uses PLAYER1's list for PLAYER1 and PLAYER2's for any other MyPlayer; an entry
			// matches when its Type is a substring of ResourceType, e.g. "Wood;Stone" matches
			// both, and the first matching entry at or above the target ends the search.
			List<CYEResourcesInfoData> infoDataList = (this.MyPlayer == CYE_PLAYER.PLAYER1 ? CYEMainResourcesController.Get().ResourcesQuantityForPlayer1 : CYEMainResourcesController.Get().ResourcesQuantityForPlayer2);
			foreach(CYEResourcesInfoData cur_info_data in infoDataList)
			{
				if(this.ResourceType.Contains(cur_info_data.Type))
				{
					this.TotalExtractedQuantity = cur_info_data.TotalExtractedQuantity;

					// Progress text shows the quantity of the last matching entry checked against
					// the target.
					this.ChallengeText = this.TotalExtractedQuantity.ToString();
					this.ChallengeTotalText = this.RequiredTotalExtractedQuantity.ToString();

					if(this.TotalExtractedQuantity >= this.RequiredTotalExtractedQuantity)
					{
						result = true;
						break;
					}
				}
			}
		}

		return result;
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
			if(this.SetIsCompleted())
			{
				CYEMissionController.Get().UpdateMissionGoalsState();

				CYEGameStateController.Get().SaveState();

                this.CheckCanShowStuff();
			}
		}
	}
}
