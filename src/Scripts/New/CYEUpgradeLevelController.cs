/*
 * Serializable data holding each player's current upgrade level for each squad type, kept as two
 * sets indexed by the CYE_PLAYER value.
 */
using UnityEngine;

[System.Serializable]
public class CYEUpgradeLevel
{
	public string SquadType;
	public int CurrentLevel;
	
	[HideInInspector]
	public int SquadTypeHashCode = -1;
}

[System.Serializable]
public class CYEUpgradeLevelForPlayer
{
	public CYEUpgradeLevel[] CurrentLevels;
}

public class CYEUpgradeLevelController : MonoBehaviour 
{
	public CYEUpgradeLevelForPlayer[] CurrentLevelsForPlayer = new CYEUpgradeLevelForPlayer[2]{new CYEUpgradeLevelForPlayer(),new CYEUpgradeLevelForPlayer()};
	
	void Awake()
	{

	}
	
	void Update () 
	{
		
	}
}
