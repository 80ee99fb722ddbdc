/*
 * Sets up the platform at startup. Awake sets the localization language from the system language,
 * keeps the screen awake, reads whether the SteamManager component is enabled and keeps this
 * object across scene loads. Mac App Store builds also show achievement banners and authenticate
 * the local Game Center user. The Windows player in fullscreen switches to the last entry of
 * Screen.resolutions. Start initializes the store once when enabled, and LateUpdate shows or hides
 * a shared input-blocking overlay according to IsAdShowing. Get caches the first instance found in
 * the scene.
 */
using UnityEngine;

public class CYEPlatformController : MonoBehaviour {
	public bool MacAppStore = false;
	[HideInInspector]
	public bool SteamEnabled = false;
	public bool SoomlaEnabled = false;
	public bool AdsEnabled = false;
	
	public static CYEGenericUILocker UILockerDuringAds = null;
	public GameObject UILockerPrefab = null;
	
	private Soomla.Store.CYEStore.CYESoomlaEventHandler StoreEventHandler = null;
	private bool WasDestroy = false;

	private string CurrentLangCode = string.Empty;

	void Awake()
	{
		// Languages not listed keep the en-US default, and the localization manager is written
		// only when its code differs.
		CurrentLangCode = "en-US";
		switch(Application.systemLanguage)
		{
		case SystemLanguage.English: 	CurrentLangCode = "en-US"; break;
		case SystemLanguage.Polish: 	CurrentLangCode = "pl"; break;
		case SystemLanguage.French: 	CurrentLangCode = "fr"; break;
		case SystemLanguage.German: 	CurrentLangCode = "de"; break;
		case SystemLanguage.Russian: 	CurrentLangCode = "ru"; break;
		}
		if(CurrentLangCode.Length > 0 && I2.Loc.LocalizationManager.CurrentLanguageCode != CurrentLangCode) {
			I2.Loc.LocalizationManager.CurrentLanguageCode = CurrentLangCode;
		}

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// Expects a SteamManager component on this same GameObject.
		SteamEnabled = this.gameObject.GetComponent<SteamManager>().enabled;
		
		DontDestroyOnLoad(this.gameObject);
		
		if(MacAppStore)
			UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
		
		if(MacAppStore)
		{
			Social.localUser.Authenticate( (bool success) => {
				if( success )
				{
					Debug.Log( "Authentication successful" );
					string userInfo = "Username: " + Social.localUser.userName +
						"\nUser ID: " + Social.localUser.id +
							"\nIsUnderage: " + Social.localUser.underage;
					Debug.Log( userInfo );
				}
				else
				{
					Debug.Log("Authentication failed");
				}
			});
		}
		
		if(Application.platform == RuntimePlatform.WindowsPlayer && Screen.fullScreen)
		{
			Resolution[] Res = Screen.resolutions;
			// Uses the last entry in the list and keeps fullscreen on.
			if(Res != null && Res.Length > 0) {
				Screen.SetResolution(Res[Res.Length-1].width, Res[Res.Length-1].height, true);
			}
		}
	}

	void Start () 
	{
		if(SoomlaEnabled)
		{
			// The Initialized check stops a second controller from initializing the store again
			// after a scene reload.
			if(!Soomla.Store.SoomlaStore.Initialized)
			{
				StoreEventHandler = new Soomla.Store.CYEStore.CYESoomlaEventHandler();
				Soomla.Store.SoomlaStore.Initialize(new CYESoomlaStoreAssets());
			}
		}
	}

	// Update is called once per frame
	void LateUpdate () {
		if(IsAdShowing())
		{
			if(UILockerPrefab && UILockerPrefab.GetComponent<CYEGenericUILocker>())
			{
				// The overlay is static, so all instances share one and create it only once. It is
				// placed and stretched the same way as the defocus overlay in CYEMainConfig.
				if(UILockerDuringAds == null)
				{
					GameObject go = Instantiate(UILockerPrefab);
					if(CYEIngameUI.Get ()) {
						go.transform.SetParent(CYEIngameUI.Get ().transform, false);
					} else if(CYEStoryMapUI.Get ()) {
						go.transform.SetParent(CYEStoryMapUI.Get ().transform, false);
					} else if(CYEMainMenuUI.Get ()) {
						go.transform.SetParent(CYEMainMenuUI.Get ().transform, false);
					}

					(go.transform as RectTransform).sizeDelta = Vector3.one;
					(go.transform as RectTransform).anchorMin = Vector2.zero;
					(go.transform as RectTransform).anchorMax = Vector2.one;
					go.transform.localPosition = Vector3.zero;
					
					go.transform.SetAsLastSibling();

					UILockerDuringAds = go.GetComponent <CYEGenericUILocker> ();
				}
				if(UILockerDuringAds && !UILockerDuringAds.gameObject.GetActive()) {
					UILockerDuringAds.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			if(UILockerDuringAds && UILockerDuringAds.gameObject.GetActive()) {
				UILockerDuringAds.gameObject.SetActive(false);
			}
		}
	}
	
	void OnDestroy()
	{
		Debug.Log("CYEPlatformController - OnDestroy");
		// After destruction or application quit, IsInitialized reports false.
		WasDestroy = true;
	}
	
	void OnApplicationQuit()
	{
		Debug.Log("CYEPlatformController - OnApplicationQuit");
		WasDestroy = true;
	}
	

	//Ads
	[HideInInspector]
	public static int LastSceneWhereAdsWasDisplayed = -1;
	public static bool CanShowAd()
	{
		return false;
	}

	public static void ShowAd()
	{
	}
	
	public static bool IsAdShowing()
	{
		bool IsShown = false;
		return IsShown;
	}

	
	public bool IsInitialized()
	{
		return !WasDestroy;
	}

	private static CYEPlatformController m_Instance;
	
	/// <summary>
	/// Caches the first active instance found, and searches again once the cached object has been
	/// destroyed, because Unity's null check treats destroyed objects as null.
	/// </summary>
	public static CYEPlatformController Get()
	{
		if(m_Instance == null)
		{
			m_Instance = (CYEPlatformController)FindObjectOfType(typeof(CYEPlatformController));
		}
		return m_Instance;
	}
}
