using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Keeps the player's progress (CYEGameState) across scenes and runs: loads it at the first start,
/// saves it on request, picks the campaign being played and checks the account status (free / premium).
/// The state is saved as XML (the [Serializable] state classes) in PlayerPrefs under SaveKey.
/// </summary>
public class CYEGameStateController : MonoBehaviour
{
	public enum AccountStatuses
	{
		FREE,
		PREMIUM
	}

	//==========================================================================================================================================

	/// <summary>
	/// PlayerPrefs (and cloud) key of the saved game state
	/// </summary>
	public const string SaveKey = "CYEGameState";

	/// <summary>
	/// Achievements whose steps are the respect points and beers earned in all campaigns
	/// </summary>
	public const string TotalRespectAchievementID = "TOTAL_RESPECT";
	public const string TotalBeerAchievementID = "TOTAL_BEER";

	/// <summary>
	/// List of campaigns and multiplayer battles; when not set it is taken from the main menu
	/// </summary>
	public CYECampaignsList CampaignsListPrefab = null;

	/// <summary>
	/// Seconds between two checks of the premium status in the store
	/// </summary>
	public float PremiumCheckInterval = 10.0f;

	/// <summary>
	/// Seconds between two saves in the cloud (when not forced)
	/// </summary>
	public float CloudSaveInterval = 300.0f;

	[HideInInspector]
	public CYEGameState GameState = null;

	[HideInInspector]
	public CYECampaignState CurrentCampaign = null;

	[HideInInspector]
	public string LastActiveCampaignMapNameID = string.Empty;

	[HideInInspector]
	public bool WasMainMenuShown = false;

	[HideInInspector]
	public bool ForceSaveInCloud = false;

	[HideInInspector]
	public float TimeToNextCheckPremium = 0.0f;

	private AccountStatuses m_AccountStatus = AccountStatuses.FREE;
	private float TimeToPendingSave = -1.0f;
	private float NextCloudSaveTime = 0.0f;
	private bool IsInitialized = false;

	private static XmlSerializer m_Serializer = null;
	private static CYEGameStateController m_Instance = null;

	//==========================================================================================================================================

	public static CYEGameStateController Get()
	{
		if (m_Instance == null)
		{
			m_Instance = FindObjectOfType<CYEGameStateController>();
			if (m_Instance == null)
			{
				GameObject go = null;
				GameObject prefab = Resources.Load("CYEGAMESTATECONTROLLER") as GameObject;
				if (prefab)
				{
					go = Instantiate(prefab);
				}
				else
				{
					go = new GameObject();
				}
				go.name = "CYEGAMESTATECONTROLLER";

				m_Instance = go.GetComponent<CYEGameStateController>();
				if (m_Instance == null)
				{
					m_Instance = go.AddComponent<CYEGameStateController>();
				}
			}
		}

		if (m_Instance != null && !m_Instance.IsInitialized)
		{
			m_Instance.Init();
		}
		return m_Instance;
	}

	public CYECampaignsList CampaignsList
	{
		get
		{
			if (!CampaignsListPrefab && CYEMainMenuUI.Get())
			{
				CampaignsListPrefab = CYEMainMenuUI.Get().CampaignsListPrefab;
			}
			return CampaignsListPrefab;
		}
	}

	public AccountStatuses AccountStatus
	{
		get { return m_AccountStatus; }
	}

	public bool IsFreeAccount()
	{
		return m_AccountStatus == AccountStatuses.FREE;
	}

	public bool IsPremiumAccount()
	{
		return m_AccountStatus == AccountStatuses.PREMIUM;
	}

	//==========================================================================================================================================

	void Awake()
	{
		if (m_Instance != null && m_Instance != this)
		{
			Debug.Log("CYEGameStateController: " + m_Instance + " is already exist");
			Destroy(gameObject);
			return;
		}
		m_Instance = this;

		if (!IsInitialized)
		{
			Init();
		}
	}

	void Init()
	{
		IsInitialized = true;
		DontDestroyOnLoad(gameObject);

		LoadState();

		TimeToNextCheckPremium = PremiumCheckInterval;
		CheckAccountStatus();
	}

	void Update()
	{
		if (TimeToPendingSave >= 0.0f)
		{
			TimeToPendingSave -= Time.unscaledDeltaTime;
			if (TimeToPendingSave < 0.0f)
			{
				SaveState();
			}
		}

		TimeToNextCheckPremium -= Time.unscaledDeltaTime;
		if (TimeToNextCheckPremium <= 0.0f)
		{
			TimeToNextCheckPremium = PremiumCheckInterval;
			CheckAccountStatus();
		}
	}

	void OnApplicationQuit()
	{
		// Also keeps what was changed without a save request (the hints toggle of the menu)
		SaveState();
	}

	void OnDestroy()
	{
		if (m_Instance == this)
		{
			if (TimeToPendingSave >= 0.0f)
			{
				SaveState();
			}
			m_Instance = null;
		}
	}

	//==========================================================================================================================================
	#region Account

	/// <summary>
	/// Premium only when the store reports the premium item bought
	/// </summary>
	void CheckAccountStatus()
	{
		AccountStatuses status = AccountStatuses.FREE;

		if (Soomla.Store.SoomlaStore.Initialized && Soomla.Store.StoreInventory.GetItemBalance(CYESoomlaStoreAssets.PREMIUM_STATUS_ITEM_ID) > 0)
		{
			status = AccountStatuses.PREMIUM;
		}

		if (status != m_AccountStatus)
		{
			Debug.Log("CYEGameStateController: account status " + m_AccountStatus + " -> " + status);
			m_AccountStatus = status;

			if (CYEMainConfig.Get())
			{
				List<CYEToggleByAccountStatus> toggles = new List<CYEToggleByAccountStatus>(CYEMainConfig.Get().ToggleByAccountStatusControllers);
				foreach (CYEToggleByAccountStatus toggle in toggles)
				{
					if (toggle)
					{
						toggle.UpdateState();
					}
				}
			}
		}
	}

	#endregion
	//==========================================================================================================================================
	#region Campaigns

	/// <summary>
	/// Makes the campaign with the given name (the name of its story map; the loaded level when empty) the current one,
	/// after updating which campaigns are unlocked and finished
	/// </summary>
	public bool UpdateCurrentCampaign(string campaignNameID)
	{
		if (GameState == null)
		{
			LoadState();
		}

		if (campaignNameID == null || campaignNameID.Length <= 0)
		{
			campaignNameID = Application.loadedLevelName;
		}

		if (campaignNameID == null || campaignNameID.Length <= 0)
		{
			return false;
		}

		UpdateCampaignsStates();

		CurrentCampaign = GetCampaignState(campaignNameID, true);
		return CurrentCampaign != null;
	}

	/// <summary>
	/// Loads the story map of the campaign
	/// </summary>
	public void LoadCampaign(string campaignMapName)
	{
		if (!UpdateCurrentCampaign(campaignMapName))
		{
			Debug.LogError("CYEGameStateController: no campaign " + campaignMapName);
			return;
		}

		LastActiveCampaignMapNameID = CurrentCampaign.NameID;
		SaveState();

		if (CYELoadingScreenUI.Get())
		{
			CYELoadingScreenUI.Get().FateToScene(campaignMapName);
		}
		else
		{
			Application.LoadLevel(campaignMapName);
		}
	}

	CYECampaignState GetCampaignState(string campaignNameID, bool addIfNotExist)
	{
		foreach (CYECampaignState state in GameState.VisitedCampaigns)
		{
			if (state != null && state.NameID == campaignNameID)
			{
				return state;
			}
		}

		if (!addIfNotExist)
		{
			return null;
		}

		CYECampaignState newState = new CYECampaignState();
		newState.NameID = campaignNameID;
		newState.IsUnlocked = IsCampaignUnlocked(campaignNameID);
		GameState.VisitedCampaigns.Add(newState);
		return newState;
	}

	bool IsBattleWon(string battleNameID)
	{
		foreach (CYECampaignState campaign in GameState.VisitedCampaigns)
		{
			if (campaign == null || campaign.VisitedBattles == null)
			{
				continue;
			}
			foreach (CYEBattleState battle in campaign.VisitedBattles)
			{
				if (battle != null && battle.NameID == battleNameID && battle.WasWon)
				{
					return true;
				}
			}
		}
		return false;
	}

	bool IsCampaignUnlocked(string campaignNameID)
	{
		if (CampaignsList)
		{
			foreach (CYECampaignDescription desc in CampaignsList.Campaigns)
			{
				if (desc && desc.name == campaignNameID)
				{
					return !desc.RequiredWinBattleToUnlock || IsBattleWon(desc.RequiredWinBattleToUnlock.name);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A campaign is unlocked when it requires no battle or its required battle was won, finished when its last battle was won
	/// </summary>
	void UpdateCampaignsStates()
	{
		if (!CampaignsList)
		{
			return;
		}

		foreach (CYECampaignDescription desc in CampaignsList.Campaigns)
		{
			if (!desc)
			{
				continue;
			}

			CYECampaignState state = GetCampaignState(desc.name, true);

			if (!state.IsUnlocked && (!desc.RequiredWinBattleToUnlock || IsBattleWon(desc.RequiredWinBattleToUnlock.name)))
			{
				state.IsUnlocked = true;
				state.IsJustUnlocked = desc.RequiredWinBattleToUnlock != null;
			}

			if (!state.IsFinished && desc.RequiredWinBattleToFinish && IsBattleWon(desc.RequiredWinBattleToFinish.name))
			{
				state.IsFinished = true;
				state.IsJustFinished = true;
			}
		}
	}

	#endregion
	//==========================================================================================================================================
	#region Achievements

	/// <summary>
	/// Sets the steps of the respect achievement to the respect points earned in all campaigns
	/// </summary>
	public void UpdateTotalRespectPointsForAchievementSteps(bool saveState)
	{
		int total = 0;
		foreach (CYECampaignState campaign in GameState.VisitedCampaigns)
		{
			if (campaign != null)
			{
				total += Mathf.Max(campaign.RespectPoints, 0);
			}
		}
		UpdateAchievementSteps(TotalRespectAchievementID, total, saveState);
	}

	/// <summary>
	/// Sets the steps of the beer achievement to the beers earned in all campaigns
	/// </summary>
	public void UpdateTotalBeerForAchievementSteps(bool saveState)
	{
		int total = 0;
		foreach (CYECampaignState campaign in GameState.VisitedCampaigns)
		{
			if (campaign != null)
			{
				total += Mathf.Max(campaign.BeerCount, 0);
			}
		}
		UpdateAchievementSteps(TotalBeerAchievementID, total, saveState);
	}

	void UpdateAchievementSteps(string achievementID, int steps, bool saveState)
	{
		if (AchieveThat.Get() && AchieveThat.Get().Achievements != null)
		{
			AchieveThat.Get().Achievements.SetSteps(achievementID, steps);
		}

		if (saveState)
		{
			SaveState();
		}
	}

	#endregion
	//==========================================================================================================================================
	#region Save / Load

	/// <summary>
	/// Saves the game state now
	/// </summary>
	public void SaveState()
	{
		if (GameState == null)
		{
			LoadState();
		}

		TimeToPendingSave = -1.0f;
		GameState.ModifiedTime = System.DateTime.UtcNow.Ticks;

		string data = Serialize(GameState);
		if (data == null)
		{
			return;
		}

		PlayerPrefs.SetString(SaveKey, data);
		PlayerPrefs.Save();

		if (Trollpants.CloudOnce.Cloud.IsSignedIn && (ForceSaveInCloud || Time.realtimeSinceStartup >= NextCloudSaveTime))
		{
			Trollpants.CloudOnce.CloudPrefs.SetString(SaveKey, data);
			Trollpants.CloudOnce.Cloud.Storage.Save();
			ForceSaveInCloud = false;
			NextCloudSaveTime = Time.realtimeSinceStartup + CloudSaveInterval;
		}
	}

	/// <summary>
	/// Saves the game state in the given number of seconds (at the latest)
	/// </summary>
	public void NotifySaveState(float delay)
	{
		delay = Mathf.Max(delay, 0.0f);
		if (TimeToPendingSave < 0.0f || delay < TimeToPendingSave)
		{
			TimeToPendingSave = delay;
		}
	}

	/// <summary>
	/// Forgets the progress: campaigns, battles, items, statistics and almanach. Settings and achievements stay.
	/// </summary>
	public bool ResetGame()
	{
		CYEGameState oldState = GameState;
		GameState = new CYEGameState();

		if (oldState != null)
		{
			GameState.ShowHints = oldState.ShowHints;
			GameState.SFXVolume = oldState.SFXVolume;
			GameState.MusicVolume = oldState.MusicVolume;
			GameState.VoiceVolume = oldState.VoiceVolume;
			if (oldState.Achievements != null)
			{
				GameState.Achievements = oldState.Achievements;
			}
		}

		CurrentCampaign = null;
		LastActiveCampaignMapNameID = string.Empty;

		SaveState();
		return true;
	}

	void LoadState()
	{
		CYEGameState state = null;

		if (PlayerPrefs.HasKey(SaveKey))
		{
			state = Deserialize(PlayerPrefs.GetString(SaveKey, string.Empty));
		}

		if (state == null)
		{
			state = new CYEGameState();
		}

		if (Trollpants.CloudOnce.Cloud.IsSignedIn)
		{
			CYEGameState cloudState = Deserialize(Trollpants.CloudOnce.CloudPrefs.GetString(SaveKey));
			if (cloudState != null)
			{
				state.Merge(cloudState);
			}
		}

		GameState = state;
		CurrentCampaign = null;
	}

	static XmlSerializer Serializer
	{
		get
		{
			if (m_Serializer == null)
			{
				m_Serializer = new XmlSerializer(typeof(CYEGameState));
			}
			return m_Serializer;
		}
	}

	static string Serialize(CYEGameState state)
	{
		try
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = false;
			settings.OmitXmlDeclaration = true;
			settings.NewLineHandling = NewLineHandling.Entitize;

			StringBuilder builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder, settings))
			{
				Serializer.Serialize(writer, state);
			}
			return builder.ToString();
		}
		catch (System.Exception e)
		{
			Debug.LogError("CYEGameStateController: can't save the game state: " + e.Message);
			return null;
		}
	}

	static CYEGameState Deserialize(string data)
	{
		if (data == null || data.Length <= 0)
		{
			return null;
		}

		try
		{
			using (StringReader reader = new StringReader(data))
			{
				return Serializer.Deserialize(reader) as CYEGameState;
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError("CYEGameStateController: can't read the saved game state: " + e.Message);
			return null;
		}
	}

	#endregion
}
