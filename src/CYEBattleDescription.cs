/*
 * Holds one battle's display data and debug identity. Awake replaces BattleName and Description
 * with their localized text, falling back to the object name when either is empty. It also picks a
 * random non-null music clip for the sound manager. GetLocalizedString translates each '+'-joined
 * key part under the Battles/ prefix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CYEBattleDescription : MonoBehaviour {

	[HideInInspector]
	public bool IsStoryBattle = false;

	[HideInInspector]
	public int BattleID = -1;

	[HideInInspector]
	public Vector2 BattlePosition = Vector2.zero;

	string DebugBattleName = string.Empty;

	public string BattleName = string.Empty;

	public string Description = string.Empty;

	public List<string> AvailableSquadTypesInBattle = new List<string>();

	public List<string> AvailableResourceTypesInBattle = new List<string>();

	// List of AudioClips assigned to this battle. (ATBC092cs)
	public List<AudioClip> Musics = new List<AudioClip>();

	public bool AvailableOnFreeAccountStatus = false;

	public void Awake()
	{
		// An empty name is logged as an error, unlike an empty description.
		if (BattleName.Length <= 0)
		{
			Debug.LogError("No Battle Name: " + this.name);
			BattleName = this.name;
		}
		else
		{
			BattleName = GetBattleName();
		}

		if (Description.Length <= 0)
		{
			Description = this.name;
		}
		else
		{
			Description = GetBattleDescription();
		}

		// ATBC093cs start
		while(Musics.Remove(null))
			;

		// The loop above strips every null clip first, so the random index, 0 to Count-1, always
		// lands on a real clip.
		if (Musics.Count > 0)
		{
			int random = UnityEngine.Random.Range(0, Musics.Count);
			CYESoundManager.Get().MyAudioSource.clip = Musics[random];
		}
		// ATBC093cs end
	}
	
	public virtual string GetLocalizedString(string source_string)
	{
		if (source_string == null || source_string == String.Empty) { return String.Empty; }
		
		String ret = String.Empty;
		string[] ss = source_string.Split('+');
		foreach(string s in ss)
		{	
			string tmp = s;		
			tmp = I2.Loc.ScriptLocalization.Get("Battles/" + tmp); // translate - 'read' from key/string pairs
		
			// Parts with no translation are kept as written; "A+B" with only A translated to "X"
			// yields "XB".
			if (tmp != String.Empty) 
			{
				ret += tmp;
			}
			else
			{ // translation failed but it is good...
				ret += s;
			}
		}
		return ret;
	}



	public string GetBattleName()
	{
		return GetLocalizedString(BattleName);
	}

	public string GetBattleDescription()
	{
		return GetLocalizedString(Description);
	}

	public string GetDebugBattleName()
	{
		// Rebuilt on every call. A non-story battle with ID 3 at (4,7) on an object named Foo
		// gives "B3 Foo at 4x7"; an ID below 0 is left out.
		DebugBattleName = string.Empty;

		if (IsStoryBattle)
		{
			DebugBattleName += "S";
		}
		else
		{
			DebugBattleName += "B";
		}

		if (BattleID >= 0)
		{
			DebugBattleName += BattleID;
		}

		DebugBattleName = DebugBattleName + " " + this.name;

		if (IsStoryBattle == false)
		{
			DebugBattleName = DebugBattleName + " at " + BattlePosition.x;
			DebugBattleName = DebugBattleName + "x" + BattlePosition.y;
		}

		return DebugBattleName;
	}

	public void SetIsStoryBattle(bool value)
	{
		IsStoryBattle = value;
	}

	public bool GetIsStoryBattle()
	{
		return IsStoryBattle;
	}

	public int GetBattleID()
	{
		return BattleID;
	}

	public void SetBattleID(int value)
	{
		BattleID = value;
	}

	public void SetBattlePosition(float x, float y)
	{
		BattlePosition.x = x;
		BattlePosition.y = y;
	}

}
