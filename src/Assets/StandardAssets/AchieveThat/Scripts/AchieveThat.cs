using UnityEngine;

/// <summary>
/// Holds the achievement data and chooses one ATMethods backend at Awake from FakeMode and the
/// running platform.
/// </summary>
public class AchieveThat : MonoBehaviour
{
	#region Variables

	// Is a static reference to this component.
	private static AchieveThat m_Instance = null;

	// Is whether we are in test mode for the asset. This overrides the standard mode to the fake service.
	public bool FakeMode = true;

	// Displays an achievements button on the screen.
	public bool ShowAchievementsButton = true;

	// Determines if we are showing debug messages.
	public bool DebugMode = true;

	// Is the prefab to load for the fake service.
	public GameObject FakeSarverPrefab;

	// Is a reference to our methods component.
	[HideInInspector]
	public ATMethods Methods;

	// Is a reference to our achievements component.
	[HideInInspector]
	public ATAchievements Achievements;

	// Are we booted?
	private bool WasFirstLateUpdate = false;
	#endregion

	// Use this function to get a reference to the achievethat. More advanced version to make sure one is always returned.
	public static AchieveThat Get()
	{
		// When nothing is cached, a scene object named ACHIEVETHAT is destroyed and a fresh copy
		// is loaded from Resources. Destroy is deferred to the end of the frame, so both copies
		// exist briefly.
		if(m_Instance == null)
		{
			GameObject go = GameObject.Find("ACHIEVETHAT");
			if(go) { Destroy(go); go = null; }
			if(!go) { go = Instantiate(Resources.Load("ACHIEVETHAT")) as GameObject; go.name = "ACHIEVETHAT"; DontDestroyOnLoad(go); }
			// If the prefab has no AchieveThat component, m_Instance stays null and the next Get()
			// loads again.
			m_Instance = go.GetComponent<AchieveThat>();
			if(m_Instance) { DontDestroyOnLoad(m_Instance); }
		}
		return m_Instance;
	}

	// This resets the instance of our manager. Useful for if switching between scenes.
	public static void ResetInstance()
	{
		// Only clears the cache. The next Get() destroys the object found by name and loads a new
		// one.
		m_Instance = null;
	}

	private void OnDestroy()
	{
	}

	private void OnApplicationQuit()
	{
	}

	// Setup this component.
	void Awake()
	{
		// The achievement data is set up before any backend exists, whichever branch runs below.
		Achievements = new ATAchievements();															// Create our achievements class.
		Achievements.Ini (this);																		// Setup our achievements class with database.
		// FakeMode, or running in the Windows editor, always selects the fake backend over any
		// platform service.
		if (FakeMode || Application.platform == RuntimePlatform.WindowsEditor)
		{
			Methods = gameObject.AddComponent<ATFakeMethods>();											// Setup our fake methods class.
			Methods.MyAchieveThat = this;																// Setup our reference to this component on the methods class.
			DebugLog ("Create Fake Methods.");															// Display debug text.
			if (FakeSarverPrefab)																		// If we do have a prefab assigned.
			{
				((ATFakeMethods)Methods).FakeServer = (Instantiate (FakeSarverPrefab) as GameObject).GetComponent<ATFakeSarver>(); // Setup our fake server.
				((ATFakeMethods)Methods).FakeServer.transform.parent = transform;						// Set our fake sarvers parent
				((ATFakeMethods)Methods).FakeServer.MyAchieveThat = this;								// Setup our reference to this component on the fake sarver.
			}
			// In every branch the fake server is attached before Methods.Ini() and is only
			// initialised after it.
			Methods.Ini ();																				// Ini the methods.
			// The cast holds because Methods was just assigned an ATFakeMethods.
			if (((ATFakeMethods)Methods).FakeServer)													// If we do have a fake sarver.
			{
				((ATFakeMethods)Methods).FakeServer.Ini ();												// Ini the fake sarver.
			}
		}
		else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.LinuxPlayer)
		{
			// The Mac App Store backend needs the OS X player and a present CYEPlatformController
			// with MacAppStore set. Every other desktop case gets Steam.
			if (Application.platform == RuntimePlatform.OSXPlayer && CYEPlatformController.Get() && CYEPlatformController.Get().MacAppStore) {
				Methods = gameObject.AddComponent<ATMacAppStoreMethods>();									// Setup our mac app store methods class.
				Methods.MyAchieveThat = this;																// Setup our reference to this component on the methods class.
				DebugLog ("Create Fake Methods.");															// Display debug text.
				if (FakeSarverPrefab)																		// If we do have a prefab assigned.
				{
					((ATMacAppStoreMethods)Methods).FakeServer = (Instantiate (FakeSarverPrefab) as GameObject).GetComponent<ATFakeSarver>(); // Setup our fake server.
					((ATMacAppStoreMethods)Methods).FakeServer.transform.parent = transform;								// Set our fake sarvers parent
					((ATMacAppStoreMethods)Methods).FakeServer.MyAchieveThat = this;								// Setup our reference to this component on the fake sarver.
				}
				Methods.Ini ();																				// Ini the methods.
				if (((ATMacAppStoreMethods)Methods).FakeServer)													// If we do have a fake sarver.
				{
					((ATMacAppStoreMethods)Methods).FakeServer.Ini ();												// Ini the fake sarver.
				}
			} else {
				DebugLog ("Create Steam Methods.");															// Display debug text.
				Methods = gameObject.AddComponent<ATSteamMethods>();										// Setup our steam methods class.
				Methods.MyAchieveThat = this;																// Setup our reference to this component on the methods class.
				DebugLog ("Create Fake Methods.");															// Display debug text.
				if (FakeSarverPrefab)																		// If we do have a prefab assigned.
				{
					((ATSteamMethods)Methods).FakeServer = (Instantiate (FakeSarverPrefab) as GameObject).GetComponent<ATFakeSarver>(); // Setup our fake server.
					((ATSteamMethods)Methods).FakeServer.transform.parent = transform;						// Set our fake sarvers parent
					((ATSteamMethods)Methods).FakeServer.MyAchieveThat = this;								// Setup our reference to this component on the fake sarver.
				}
				Methods.Ini ();																				// Ini the methods.
				if (((ATSteamMethods)Methods).FakeServer)													// If we do have a fake sarver.
				{
					((ATSteamMethods)Methods).FakeServer.Ini ();											// Ini the fake sarver.
				}
			}
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			// Without FakeSarverPrefab, FakeServer stays null and ATMobileMethods' increment, set,
			// reveal and unlock calls throw on it.
			Methods = gameObject.AddComponent<ATMobileMethods>();											// Setup our mobile methods class.
			Methods.MyAchieveThat = this;																	// Setup our reference to this component on the methods class.
			DebugLog ("Create Fake Methods.");																// Display debug text.
			if (FakeSarverPrefab)																			// If we do have a prefab assigned.
			{
				((ATMobileMethods)Methods).FakeServer = (Instantiate (FakeSarverPrefab) as GameObject).GetComponent<ATFakeSarver>(); // Setup our fake server.
				((ATMobileMethods)Methods).FakeServer.transform.parent = transform;							// Set our fake sarvers parent
				((ATMobileMethods)Methods).FakeServer.MyAchieveThat = this;									// Setup our reference to this component on the fake sarver.
			}
			Methods.Ini ();																					// Ini the methods.
			if (((ATMobileMethods)Methods).FakeServer)														// If we do have a fake sarver.
			{
				((ATMobileMethods)Methods).FakeServer.Ini ();												// Ini the fake sarver.
			}
		}
		else
		{
			DebugLog ("Create Blank Methods.");																// Display debug text.
			// The base class returns null for every query and ignores every update.
			Methods = gameObject.AddComponent<ATMethods>();													// Add a method that will do nothing.
			Methods.MyAchieveThat = this;																	// Setup our reference to this component on the methods class.
			Methods.Ini ();																					// Ini the methods.
		}
	}

	// Late update is only called once per frame.
	void LateUpdate()
	{
		// Flips once on the first frame and stays true.
		if (!WasFirstLateUpdate)																			// If we didn't do the first late update yet.
		{
			WasFirstLateUpdate = true;																		// Say we done the first late update.
		}
	}

	// Log a message into the Unity Debug Console.
	public void DebugLog(string logText)
	{
		// With DebugMode off, errors are silenced too.
		if (!DebugMode) return;																				// If we are NOT in Debug Mode exit.
		Debug.Log ("AchieveThat: " + logText);																// Log out the text.
	}

	// Log errors into the Unity Debug Console.
	public void DebugError(string logText)
	{
		if (!DebugMode) return;																				// If we are NOT in Debug Mode exit.
		Debug.LogError ("AchieveThat: " + logText);															// Log out the text.
	}
}
