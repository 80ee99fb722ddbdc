/*
 * Plays sounds from named clip lists through the sound manager singleton. Every entry point
 * funnels into PlaySoundFromListWithRandomOption, which applies the gating checks, selects a list,
 * randomizes volume, delay and pitch, and configures the spawned sound object. Names not found
 * locally are forwarded to the sound player on the main config object. The last successful sound
 * is kept so Update can replay the enable sound.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CYESoundPlayer : MonoBehaviour
{
	/// <summary>
	/// Set only when a play succeeds; Update treats this being null as the cue to replay.
	/// </summary>
	private CYESoundObject LastPlayedSoundObject;
	public bool PlayAgainIfLastWasFinished;
	/// <summary>
	/// When assigned and inactive, every playback request returns null.
	/// </summary>
	public GameObject RequiredActiveObjectToPlaySounds;
	public string PlayOnEnable = string.Empty;
	private UnityEngine.UI.Button MyButton;
	private CYEActivationAnimation MyActivationAnimation;

	[System.Serializable]
	public class SoundsListData
	{
		public string Type;
		public bool Do3D;
		public float Volume = 1.0f;
		public float VolumeRandomSpread = 0.0f;
		public bool DoPitch;
		public float PitchRandomSpread = 0.0f;
		public bool Loop = false;
		public bool FadeOutWhenPlayerGone = false;
		public float FadeOutSpeed = 1.0f;
		public float FadeOutAfterTime = 0.0f;
		public float FadeInTime = 0.0f;
		public float StartDelayTime = 0.0f;
		public float StartDelayRandomSpread = 0.0f;
		public string SoundGroup = string.Empty;
		public AudioClip[] SoundsList;
	}

	//---------------------------------------------------------------------------------------
	public List<SoundsListData> SoundsLists = new List<SoundsListData>();

	//---------------------------------------------------------------------------------------
	void Awake()
	{
		// Components are looked up only if not already assigned, and stay null when absent, which
		// turns off the related checks.
		if(MyActivationAnimation == null)
			MyActivationAnimation = GetComponent<CYEActivationAnimation>();
		if(MyButton == null)
			MyButton = GetComponent<UnityEngine.UI.Button>();
	}
	//---------------------------------------------------------------------------------------
	void OnEnable()
	{
		if(PlayOnEnable != string.Empty)
			PlaySoundFromListWithRandomOption(PlayOnEnable);
	}
	//---------------------------------------------------------------------------------------
	public void PlayRandomSoundFromList()
	{
		PlaySoundFromListWithRandomOption(string.Empty, true);
	}
	//---------------------------------------------------------------------------------------
	public void PlaySoundFromList(string listType)
	{
		PlaySoundFromListWithRandomOption(listType);
	}
	//---------------------------------------------------------------------------------------
	public void PlaySoundFromListWhenOnActive(string listType)
	{
		// Without an activation animation the sound always plays; otherwise it plays only in the
		// ON_ACTIVE or IDLE states.
		if(MyActivationAnimation == false || MyActivationAnimation.LastState == CYEActivationAnimation.ACTIVE_STATE.ON_ACTIVE
		 || MyActivationAnimation.LastState == CYEActivationAnimation.ACTIVE_STATE.IDLE)
			PlaySoundFromList(listType);
	}
	//---------------------------------------------------------------------------------------
	public void PlaySoundFromListWhenOnDeactive(string listType)
	{
		if(MyActivationAnimation == false || MyActivationAnimation.LastState == CYEActivationAnimation.ACTIVE_STATE.ON_DEACTIVE)
			PlaySoundFromList(listType);
	}
	//---------------------------------------------------------------------------------------
	public CYESoundObject PlaySoundFromListWithRandomOption(string listType, bool play_random = false)
	{
		if(RequiredActiveObjectToPlaySounds && RequiredActiveObjectToPlaySounds.GetActive() == false)
			return null;
		if(MyButton && MyButton.interactable == false)
			return null;
		// Reseeds Unity's global generator from real time, so 2.5 s gives seed 250000.
		UnityEngine.Random.seed = Mathf.CeilToInt(100000.0f * Time.realtimeSinceStartup);
		CYESoundObject soundObject = null;
		// An empty name outside random mode plays nothing and returns null.
		if(listType != string.Empty || play_random)
		{
			SoundsListData soundData = null;
			int randomIndex = -1;
			if(play_random)
				randomIndex = UnityEngine.Random.Range(0, SoundsLists.Count);
			if(SoundsLists.Count > 0)
			{
				int i = 0;
				foreach(SoundsListData aSoundData in SoundsLists)
				{
					if(i == randomIndex)
						listType = aSoundData.Type;
					// The match uses Contains, so "Hit" also selects a list typed "HitHard", and
					// the first match in list order wins.
					if((!play_random || i == randomIndex) && aSoundData.Type.Contains(listType))
					{
						soundData = aSoundData;
						break;
					}
					++ i;
				}
			}
			if(listType != string.Empty)
			{
				if(soundData != null)
				{
					if(CYESoundManager.Get())
					{
						float volume = 0.0f;
						if(soundData.VolumeRandomSpread > 0.0f)
							volume = UnityEngine.Random.Range(-soundData.VolumeRandomSpread, soundData.VolumeRandomSpread);
						float delay = 0.0f;
						if(soundData.StartDelayRandomSpread > 0.0f)
							delay = UnityEngine.Random.Range(-soundData.StartDelayRandomSpread, soundData.StartDelayRandomSpread);
						GameObject SoundObject = CYESoundManager.Get().SpawnRandomSound(soundData.SoundsList, soundData.Do3D ? transform.position : Vector3.zero,
											 soundData.Volume + volume, soundData.Do3D, soundData.Loop, soundData.FadeInTime, soundData.StartDelayTime + delay, soundData.SoundGroup, soundData.DoPitch, false);
						if(SoundObject)
						{
							soundObject = SoundObject.GetComponent<CYESoundObject>();
							if(soundObject)
							{
								if(soundData.PitchRandomSpread > 0.0f)
									soundObject.SetPitch(soundObject.GetPitch() + UnityEngine.Random.Range(-soundData.PitchRandomSpread, soundData.PitchRandomSpread));
								if(soundData.FadeOutWhenPlayerGone)
									soundObject.SetFadeOutWhenObjectGone(gameObject);
								soundObject.FadeOutSpeed = soundData.FadeOutSpeed;
								soundObject.FadeOutAfterTime = soundData.FadeOutAfterTime;

								soundObject.Is3D = soundData.Do3D;
							}
						}
					}
				}
				else if(CYEMainConfig.Get() && CYEMainConfig.Get().gameObject != gameObject)
				{
					// No local list matched, so the request goes to the main config's sound
					// player; both checks keep a player from forwarding to itself.
					CYESoundPlayer mainSoundPlayer = CYEMainConfig.Get().GetComponent<CYESoundPlayer>();
					if(mainSoundPlayer && mainSoundPlayer != this)
						soundObject = mainSoundPlayer.PlaySoundFromListWithRandomOption(listType);
				}
			}
		}
		if(soundObject)
			LastPlayedSoundObject = soundObject;
		return soundObject;
	}
	//---------------------------------------------------------------------------------------
	void Update()
	{
		// Replays the enable sound whenever no last sound is held, including before any play has
		// succeeded; an empty PlayOnEnable plays nothing.
		if(PlayAgainIfLastWasFinished && PlayOnEnable != null && LastPlayedSoundObject == null)
			PlaySoundFromListWithRandomOption(PlayOnEnable);
	}
}
