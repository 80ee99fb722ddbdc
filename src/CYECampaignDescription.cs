/*
 * Holds one campaign's display data, linked battles and music. Awake localizes CampaignName and
 * Description under the Campaigns/ prefix, falling back to the object name, and picks a random
 * non-null music clip. It then totals the respect available from the battles listed in a
 * CYEBattlesList on the same object.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CYECampaignDescription : MonoBehaviour {

	public CYEBattleDescription FirstBattleToPlay;
	public CYEBattleDescription RequiredWinBattleToUnlock;
	public CYEBattleDescription RequiredWinBattleToFinish;

	public int TotalRespectCount;

	public string CampaignName = string.Empty;

	public string Description = string.Empty;

	// List of AudioClips assigned to this campaign. (ATBC092cs)
	public List<AudioClip> Musics = new List<AudioClip>();

	public void Awake()
	{
		if (CampaignName.Length <= 0)
		{
			Debug.LogError("No Campaign Name: " + this.name);
			CampaignName = this.name;
		}
		else
		{
			CampaignName = GetCampaignName();
		}

		if (Description.Length <= 0)
		{
			Description = this.name;
		}
		else
		{
			Description = GetCampaignDescription();
		}

		// ATBC093cs start
		while(Musics.Remove(null))
			;

		if (Musics.Count > 0)
		{
			int random = UnityEngine.Random.Range(0, Musics.Count);
			CYESoundManager.Get().MyAudioSource.clip = Musics[random];
		}
		// ATBC093cs end

		TotalRespectCount = 0;
		UpdateTotalRespectCount();
	}

	public void UpdateTotalRespectCount()
	{
		Debug.Log("UpdateTotalRespectCount");

		// Without a CYEBattlesList on this object the total is left as it was, which is zero when
		// called from Awake.
		CYEBattlesList battlesList = GetComponent<CYEBattlesList>();
		if (battlesList)
		{
			TotalRespectCount = 0;

			foreach(CYEBattleDescription battle in battlesList.Battles)
			{
				if (battle)
				{
					CYEMissionGoal[] goalComp = battle.GetComponents<CYEMissionGoal>();
					foreach(CYEMissionGoal goal in goalComp)
					{
						// Each enabled CYEMissionGoal on a battle adds one, so battles with 3 and
						// 2 enabled goals give 5; null battles are skipped.
						if (goal.enabled)
						{
							TotalRespectCount++;
						}
					}
				}
			}
		}
	}

	public virtual string GetLocalizedString(string source_string)
	{
		if (source_string == null || source_string == String.Empty) { return String.Empty; }
		
		String ret = String.Empty;
		string[] ss = source_string.Split('+');
		foreach(string s in ss)
		{	
			string tmp = s;		
			tmp = I2.Loc.ScriptLocalization.Get("Campaigns/" + tmp); // translate - 'read' from key/string pairs
			
			if (tmp != String.Empty) 
			{
				ret += tmp;
			}
			else
			{ // translation failed but it is good...
				// Untranslated parts are appended as written.
				ret += s;
			}
		}
		return ret;
	}
	
	public string GetCampaignName()
	{
		return GetLocalizedString(CampaignName);
	}
	
	public string GetCampaignDescription()
	{
		return GetLocalizedString(Description);
	}


	public void StartCampaing()
	{
		// The menu receives the object's name, not CampaignName.
		CYEMainMenuUI.Get().OnCampaignClick(this.name);
	}
	
}
