/*
 * Maps squad types to per-level stat multipliers and returns the multipliers for a squad's current
 * level for a given player. Get finds or creates the shared instance, and Awake caches the
 * SquadType hash codes. Outside the main menu, Update finds or adds a CYEUpgradeLevelController
 * and fills any empty level list with level 0 for every configured squad. GetCurrentDataForSquad
 * matches the type by hash code in Squads and in the player's levels, then indexes Levels by the
 * current level. When nothing matches, it falls back to all-1 multipliers.
 */
using UnityEngine;

[System.Serializable]
public class CYEUpgradeData
{
	/// <summary>
	/// Every multiplier defaults to 1, so a default instance leaves stats unchanged.
	/// </summary>
	public float MovementSpeedMultiplier = 1f;
	public float SpawningSpeedMultiplier = 1f;
	public float AttackForceMultiplier = 1f;
	public float DistantAttackForceMultiplier = 1f;
	public float MorphingSpeedMultiplier = 1f;
}

[System.Serializable]
public class CYEUpgradeSquad
{
	public string 			SquadType;
	public CYEUpgradeData[] Levels;
	
	[HideInInspector]
	public int 				SquadTypeHashCode = -1;
}



public class CYEUpgradeSquadsController : MonoBehaviour 
{
	public 	CYEUpgradeSquad[]		Squads;
	
	private	CYEUpgradeLevelController UpgradeLevelsCtrl;
	
	private static CYEUpgradeSquadsController m_Instance = null;
	
	public static CYEUpgradeSquadsController Get()
	{
		if (m_Instance == null)
		{
			m_Instance = FindObjectOfType(typeof(CYEUpgradeSquadsController)) as CYEUpgradeSquadsController;
		}
		
		// The instance added here is disabled, so it fails the isActiveAndEnabled check and
		// GetCurrentDataForSquad returns defaults.
		if (m_Instance == null)
		{
			GameObject UpgradeContObj = GameObject.Find("Squads");
			m_Instance = UpgradeContObj.AddComponent<CYEUpgradeSquadsController>();
			m_Instance.enabled = false;
		}
		
		return m_Instance;
	}
	
	void Awake()
	{
		if (Squads != null)
		{
			for (int i1=0; i1<Squads.Length; i1++)
			{
				Squads[i1].SquadTypeHashCode = Squads[i1].SquadType.GetHashCode();
			}
		}
	}
	
	void Update () 
	{
		// Retries every frame until a level controller is found, and does nothing while the main
		// menu UI exists.
		if (UpgradeLevelsCtrl == null && CYEMainMenuUI.Get()==null)
		{
			UpgradeLevelsCtrl = FindObjectOfType(typeof(CYEUpgradeLevelController)) as CYEUpgradeLevelController;
			if (UpgradeLevelsCtrl == null && CYEWorldController.Get() != null && CYEWorldController.Get().SquadsContainerObject!=null)
			{
				UpgradeLevelsCtrl = CYEWorldController.Get().SquadsContainerObject.AddComponent<CYEUpgradeLevelController>();
			}
			
			if (UpgradeLevelsCtrl != null && Squads!=null && Squads.Length>0)
			{
				//fill in current levels data
				for (int iPl = 0; iPl<2; iPl++)
				{
					CYEUpgradeLevelForPlayer upgradeLevelsPl = UpgradeLevelsCtrl.CurrentLevelsForPlayer[iPl];
					bool AddLevelsFromScratch = false;
					// Only a missing or empty list is rebuilt; an existing list keeps its entries
					// and order even if it is shorter than Squads.
					if (upgradeLevelsPl.CurrentLevels == null || upgradeLevelsPl.CurrentLevels.Length<=0)
					{
						AddLevelsFromScratch = true;
						UpgradeLevelsCtrl.CurrentLevelsForPlayer[iPl].CurrentLevels = new CYEUpgradeLevel[Squads.Length];
					}
					
					for (int iSq=0; iSq<Squads.Length; iSq++)
					{
						if (AddLevelsFromScratch)
						{
							CYEUpgradeLevel upLevel = new CYEUpgradeLevel();
							upLevel.SquadType = Squads[iSq].SquadType;
							upLevel.CurrentLevel = 0;
							
							upgradeLevelsPl.CurrentLevels[iSq] = upLevel;
						}
						
						// Example: with 3 squads and 2 saved levels, only indices 0 and 1 get
						// hashed.
						if (iSq < upgradeLevelsPl.CurrentLevels.Length)
						{
							upgradeLevelsPl.CurrentLevels[iSq].SquadTypeHashCode = upgradeLevelsPl.CurrentLevels[iSq].SquadType.GetHashCode(); //just to optimize things a bit.
						}
					}
				}
			}
		}
	}
	
	public CYEUpgradeData GetCurrentDataForSquad(string squad_type, CYE_PLAYER player)
	{
		CYEUpgradeData Result = null;
		
		// Only PLAYER1 and PLAYER2 are looked up, cast to array index 0 or 1; any other value
		// returns defaults.
		switch (player)
		{
			case (CYE_PLAYER.PLAYER1):
			case (CYE_PLAYER.PLAYER2):
			{
				if (UpgradeLevelsCtrl != null)
				{
					CYEUpgradeLevelForPlayer upgradeLevelsPl = UpgradeLevelsCtrl.CurrentLevelsForPlayer[(int)player];
					
					if (isActiveAndEnabled && Squads != null && upgradeLevelsPl!=null && upgradeLevelsPl.CurrentLevels!=null)
					{
						int SquadTypeHashCode = squad_type.GetHashCode();
						
						//find corresponding squads Data (with current level via upgrade level controller)
						for (int iSq=0; iSq<Squads.Length; iSq++)
						{
							//just to be sure. in case we changed the data through inspector or rebuilt this component
							if (Squads[iSq].SquadTypeHashCode == -1)
							{
								Squads[iSq].SquadTypeHashCode = Squads[iSq].SquadType.GetHashCode();
							}
							
							if (Squads[iSq].SquadTypeHashCode == SquadTypeHashCode)
							{
								//this is our squad. find it's current level and return back level's data
								for (int iClvl=0; iClvl<upgradeLevelsPl.CurrentLevels.Length; iClvl++)
								{
									if (upgradeLevelsPl.CurrentLevels[iClvl].SquadTypeHashCode == -1)
									{
										upgradeLevelsPl.CurrentLevels[iClvl].SquadTypeHashCode = upgradeLevelsPl.CurrentLevels[iClvl].SquadType.GetHashCode();
									}
									if (upgradeLevelsPl.CurrentLevels[iClvl].SquadTypeHashCode == SquadTypeHashCode)
									{
										// Example: with 3 Levels, CurrentLevel 2 returns
										// Levels[2], while 3 logs and leaves Result null.
										if (upgradeLevelsPl.CurrentLevels[iClvl].CurrentLevel < Squads[iSq].Levels.Length)
										{
											Result = Squads[iSq].Levels[upgradeLevelsPl.CurrentLevels[iClvl].CurrentLevel];
										}
										else
										{
											Debug.Log("Wrong CurrentLevel ("+upgradeLevelsPl.CurrentLevels[iClvl].CurrentLevel+") for player "+player);
										}
										
										
										break;
									}
								}
								// Only the first matching squad and the first matching level entry
								// are used.
								break;
							}
						}
					}
				}
			}
			break;
		}
		
		if (Result == null)
		{
			Result = new CYEUpgradeData(); //just default
		}
		
		return Result;
	}
}
