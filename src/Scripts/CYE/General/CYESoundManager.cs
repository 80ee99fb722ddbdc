/*
 * Get finds or builds the single manager and keeps it across scene loads, and Awake removes any
 * later copy. Each frame Update keeps the music source at the saved music volume and restarts it
 * when its clip is swapped. The volume getters read the game state controller's state and give 1
 * when there is none; the setters clamp the value and save the state. SpawnSound builds an object
 * from the main config's prefab or a bare GameObject, varies pitch and volume from the audio
 * settings, and hands playback to CYESoundObject, which calls back into GetVolumeForGroup.
 */
using UnityEngine;

/// <summary>
/// Plays the game's sound effects, voices and music at the volumes kept in the saved game state.
/// Each effect or voice is a CYESoundObject on its own object; the music plays on MyAudioSource.
/// </summary>
public class CYESoundManager : MonoBehaviour
{
	private static CYESoundManager Instance;
	/// <summary>
	/// Set on quit so that Get returns null instead of building a new manager during shutdown;
	/// Awake clears it again.
	/// </summary>
	private static bool WasQuit = false;

	public const string VoiceGroup = "Voice";

	[HideInInspector]
	public AudioSource MyAudioSource;
	/// <summary>
	/// Multiplies the saved music volume, e.g. 0.8 × 0.5 saved gives a source volume of 0.4.
	/// </summary>
	public float DefaultMusicVolume = 1f;

	private CYESoundPlayer MySoundPlayer;
	/// <summary>
	/// The clip seen at the last Update; when the source's clip differs, new music has been
	/// assigned.
	/// </summary>
	private AudioClip LastMusicClip;

	// The single instance of this class.
	public static CYESoundManager Get()
	{
		// Lookup order: an existing object in the scene, then the Resources prefab, then a bare
		// object with an AudioSource and a manager.
		if (WasQuit == false && Instance == null)
		{
			Instance = (CYESoundManager)FindObjectOfType(typeof(CYESoundManager));
			if (Instance == null)
			{
				GameObject go = null;
				GameObject prefab = Resources.Load("CYESOUNDMANAGER") as GameObject;
				if (prefab)
				{
					go = (GameObject)Instantiate(prefab);
				}
				else
				{
					go = new GameObject();
					go.AddComponent<AudioSource>();
					go.AddComponent<CYESoundManager>();
				}
				go.name = "CYESOUNDMANAGER";
				Instance = go.GetComponent<CYESoundManager>();
			}
			if (Instance)
			{
				DontDestroyOnLoad(Instance.gameObject);
				// Awake of a newly made component may already have called Initialize; its null
				// checks make this second call harmless.
				Instance.Initialize();
			}
		}
		return Instance;
	}

	void Awake()
	{
		WasQuit = false;
		// Another manager is already registered, so this whole GameObject is destroyed rather than
		// replacing the kept one.
		if (Instance && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		Initialize();
	}

	void OnApplicationQuit()
	{
		WasQuit = true;
	}

	private void Initialize()
	{
		if (!MyAudioSource)
		{
			MyAudioSource = GetComponent<AudioSource>();
			if (!MyAudioSource)
			{
				MyAudioSource = gameObject.AddComponent<AudioSource>();
			}
			// Loop is forced only on a source found or added here; a source set in the inspector
			// keeps its own loop setting.
			MyAudioSource.loop = true;
		}
		if (!MySoundPlayer)
		{
			MySoundPlayer = GetComponent<CYESoundPlayer>();
		}
	}

	void Update()
	{
		if (!MyAudioSource)
		{
			return;
		}

		// Rewritten every frame, so a music volume changed directly in the game state is heard
		// without going through SetMusicVolume.
		MyAudioSource.volume = DefaultMusicVolume * GetMusicVolume();

		// A new clip stops the old one and plays the new one; a null clip just leaves the music
		// stopped.
		if (MyAudioSource.clip != LastMusicClip)
		{
			LastMusicClip = MyAudioSource.clip;
			MyAudioSource.Stop();
			if (LastMusicClip)
			{
				MyAudioSource.Play();
			}
		}
		else if (LastMusicClip && !MyAudioSource.isPlaying)
		{
			// Any stop that is not a clip change is undone on the next frame.
			MyAudioSource.Play();
		}
	}

	#region Volumes

	/// <summary>
	/// Returns null when there is no controller, and the getters then fall back to 1.
	/// </summary>
	private static CYEGameState GetGameState()
	{
		CYEGameStateController controller = CYEGameStateController.Get();
		if (controller != null)
		{
			return controller.GameState;
		}
		return null;
	}

	private static void SaveVolumes()
	{
		CYEGameStateController controller = CYEGameStateController.Get();
		if (controller != null)
		{
			controller.SaveState();
		}
	}

	public float GetSFXVolume()
	{
		CYEGameState state = GetGameState();
		return (state != null) ? state.SFXVolume : 1f;
	}

	public void SetSFXVolume(float volume)
	{
		// Without a game state the value is dropped and nothing is saved.
		CYEGameState state = GetGameState();
		if (state != null)
		{
			state.SFXVolume = Mathf.Clamp01(volume);
			SaveVolumes();
		}
	}

	public float GetMusicVolume()
	{
		CYEGameState state = GetGameState();
		return (state != null) ? state.MusicVolume : 1f;
	}

	public void SetMusicVolume(float volume)
	{
		CYEGameState state = GetGameState();
		if (state != null)
		{
			state.MusicVolume = Mathf.Clamp01(volume);
			SaveVolumes();
		}
		// Applied at once instead of waiting for the next Update.
		if (MyAudioSource)
		{
			MyAudioSource.volume = DefaultMusicVolume * GetMusicVolume();
		}
	}

	public float GetVoiceVolume()
	{
		CYEGameState state = GetGameState();
		return (state != null) ? state.VoiceVolume : 1f;
	}

	public void SetVoiceVolume(float volume)
	{
		CYEGameState state = GetGameState();
		if (state != null)
		{
			state.VoiceVolume = Mathf.Clamp01(volume);
			SaveVolumes();
		}
	}

	/// <summary>
	/// The saved volume a sound of the group is played at: voices at the voice volume, the rest at the effects volume.
	/// </summary>
	public float GetVolumeForGroup(string soundGroup)
	{
		// Exact, case-sensitive match; the empty default group and any other name use the effects
		// volume.
		if (soundGroup == VoiceGroup)
		{
			return GetVoiceVolume();
		}
		return GetSFXVolume();
	}

	#endregion Volumes

	#region Spawning

	/// <summary>
	/// Picks uniformly among the non-null clips: the first pass counts them, the second counts down
	/// over them. With {A, null, B}, count is 2; if chosen is 1, A lowers it to 0, null is skipped,
	/// and B is played.
	/// </summary>
	public GameObject SpawnRandomSound(AudioClip[] clips, Vector3 position, float volume = 1f, bool is3D = true, bool isLoop = false,
		float fadeInTime = 0f, float startDelayTime = 0f, string soundGroup = "", bool doPitch = true, bool keepOnLoad = false)
	{
		if (clips == null || clips.Length <= 0)
		{
			return null;
		}

		int count = 0;
		for (int i = 0; i < clips.Length; i++)
		{
			if (clips[i])
			{
				count++;
			}
		}
		if (count <= 0)
		{
			return null;
		}

		int chosen = Random.Range(0, count);
		for (int i = 0; i < clips.Length; i++)
		{
			if (clips[i])
			{
				if (chosen == 0)
				{
					return SpawnSound(clips[i], position, volume, is3D, isLoop, fadeInTime, startDelayTime, soundGroup, doPitch, keepOnLoad);
				}
				chosen--;
			}
		}
		return null;
	}

	public GameObject SpawnSound(AudioClip clip, Vector3 position, float volume = 1f, bool is3D = true, bool isLoop = false,
		float fadeInTime = 0f, float startDelayTime = 0f, string soundGroup = "", bool doPitch = true, bool keepOnLoad = false)
	{
		if (!clip)
		{
			return null;
		}

		// Null without a main config; the defaults below are then used.
		CYEAudioSettings settings = CYEMainConfig.Get() ? CYEMainConfig.Get().AudioSettings : null;

		GameObject soundObject = null;
		if (settings != null && settings.SpawnSoundObjectPrefab)
		{
			// If the prefab is not a GameObject the cast gives null, and a bare object is made
			// below.
			soundObject = Instantiate(settings.SpawnSoundObjectPrefab, position, Quaternion.identity) as GameObject;
		}
		if (!soundObject)
		{
			soundObject = new GameObject();
			soundObject.transform.position = position;
		}
		soundObject.name = "Sound_" + clip.name;

		AudioSource source = soundObject.GetComponent<AudioSource>();
		if (!source)
		{
			source = soundObject.AddComponent<AudioSource>();
		}
		CYESoundObject sound = soundObject.GetComponent<CYESoundObject>();
		if (!sound)
		{
			sound = soundObject.AddComponent<CYESoundObject>();
		}

		// Defaults when there are no audio settings: pitch 1 and minimum distance 10.
		float pitch = 1f;
		float minDistance = 10f;
		if (settings != null)
		{
			if (doPitch)
			{
				pitch = Random.Range(settings.MinSpawnSoundObjectPitch, settings.MaxSpawnSoundObjectPitch);
			}
			if (settings.SpawnSoundObjectVolumeVar > 0f)
			{
				// With a variation of 0.2, a volume of 1 becomes something between 0.8 and 1.2;
				// Max at the Play call keeps a variation above 1 from going negative.
				volume *= 1f + Random.Range(-settings.SpawnSoundObjectVolumeVar, settings.SpawnSoundObjectVolumeVar);
			}
			minDistance = settings.DefaultMinDistance;
		}

		sound.Play(clip, Mathf.Max(volume, 0f), is3D, isLoop, fadeInTime, startDelayTime, soundGroup, pitch, minDistance);

		if (keepOnLoad)
		{
			// Lets the sound outlive a scene load.
			DontDestroyOnLoad(soundObject);
		}
		return soundObject;
	}

	/// <summary>
	/// Plays a sound of the named type from the sound lists of the manager or, without them, of the main config.
	/// </summary>
	public void PlaySoundType(string soundType)
	{
		// The manager's own CYESoundPlayer wins; the main config is used only when there is none.
		if (MySoundPlayer)
		{
			MySoundPlayer.PlaySoundFromList(soundType);
		}
		else if (CYEMainConfig.Get())
		{
			CYEMainConfig.Get().PlaySound(soundType);
		}
	}

	#endregion Spawning
}
