/*
 * Play configures the AudioSource and resets the fade, delay and timer state. Update runs on
 * unscaled time: it counts down the start delay, then advances PlayTime, decides whether to fade
 * out, moves Fade and recomputes the volume as base × multiplier × fade × group volume. It
 * destroys its GameObject when the fade reaches zero, when a non-looping clip's pitch-adjusted
 * length has passed, or when the source or clip is missing.
 */
using UnityEngine;

/// <summary>
/// One sound being played (spawned by CYESoundManager): waits its start delay, fades in, follows the saved volume of
/// its group, fades out on request (or after a time, or when the object it belongs to is gone) and removes itself
/// when it is over.
/// </summary>
public class CYESoundObject : MonoBehaviour
{
	[HideInInspector]
	public bool doFadeOut = false;
	/// <summary>
	/// Fade units lost per second; at 1, full volume reaches silence in one second.
	/// </summary>
	public float FadeOutSpeed = 1f;
	[HideInInspector]
	public float FadeOutAfterTime = 0f;
	[HideInInspector]
	public float TargetMinDistance = -1f;
	[HideInInspector]
	public bool Is3D = true;

	private AudioSource MyAudioSource;
	private string SoundGroup = string.Empty;
	private float BaseVolume = 1f;
	private float VolumeMultiplier = 1f;
	private float Fade = 1f;
	private float FadeInTime = 0f;
	private float StartDelay = 0f;
	private float PlayTime = 0f;
	private bool WasStarted = false;
	private GameObject FadeOutWhenGoneObject;
	/// <summary>
	/// Needed because a destroyed owner compares equal to null, so the flag tells "never set" apart
	/// from "set and since destroyed".
	/// </summary>
	private bool HasFadeOutWhenGoneObject = false;

	public AudioSource GetAudioSource()
	{
		if (!MyAudioSource)
		{
			MyAudioSource = GetComponent<AudioSource>();
		}
		return MyAudioSource;
	}

	public void Play(AudioClip clip, float volume, bool is3D, bool isLoop, float fadeInTime, float startDelayTime, string soundGroup, float pitch, float minDistance)
	{
		AudioSource source = GetAudioSource();
		if (!source)
		{
			source = gameObject.AddComponent<AudioSource>();
			MyAudioSource = source;
		}

		source.clip = clip;
		source.loop = isLoop;
		source.pitch = pitch;
		source.minDistance = minDistance;
		source.spatialBlend = is3D ? 1f : 0f;

		Is3D = is3D;
		BaseVolume = volume;
		VolumeMultiplier = 1f;
		SoundGroup = soundGroup;
		FadeInTime = fadeInTime;
		// A fade-in starts from silence; without one the sound starts at full volume.
		Fade = (fadeInTime > 0f) ? 0f : 1f;
		StartDelay = startDelayTime;
		PlayTime = 0f;
		WasStarted = false;
		doFadeOut = false;

		// Volume is set before Play so that the first audible frame is already at the right level.
		ApplyVolume();
		if (StartDelay <= 0f)
		{
			StartPlaying();
		}
	}

	public void SetVolume(float volume)
	{
		VolumeMultiplier = volume;
		ApplyVolume();
	}

	public void SetPitch(float pitch)
	{
		if (GetAudioSource())
		{
			MyAudioSource.pitch = pitch;
		}
	}

	public float GetPitch()
	{
		return GetAudioSource() ? MyAudioSource.pitch : 1f;
	}

	public void SetFadeOutWhenObjectGone(GameObject owner)
	{
		FadeOutWhenGoneObject = owner;
		HasFadeOutWhenGoneObject = owner != null;
	}

	private void StartPlaying()
	{
		WasStarted = true;
		if (MyAudioSource)
		{
			MyAudioSource.Play();
		}
	}

	private void ApplyVolume()
	{
		if (!MyAudioSource)
		{
			return;
		}
		float groupVolume = CYESoundManager.Get() ? CYESoundManager.Get().GetVolumeForGroup(SoundGroup) : 1f;
		// E.g. base 0.5, multiplier 1, fade 0.5 and group 0.8 give 0.2.
		MyAudioSource.volume = BaseVolume * VolumeMultiplier * Fade * groupVolume;
	}

	void Update()
	{
		if (!GetAudioSource() || !MyAudioSource.clip)
		{
			Destroy(gameObject);
			return;
		}

		// Unscaled, so delays and fades keep running while the time scale is 0.
		float dt = Time.unscaledDeltaTime;

		if (!WasStarted)
		{
			StartDelay -= dt;
			if (StartDelay > 0f)
			{
				return;
			}
			StartPlaying();
		}

		PlayTime += dt;

		if (HasFadeOutWhenGoneObject && !FadeOutWhenGoneObject)
		{
			doFadeOut = true;
		}
		if (FadeOutAfterTime > 0f && PlayTime >= FadeOutAfterTime)
		{
			doFadeOut = true;
		}

		if (doFadeOut)
		{
			Fade -= dt * FadeOutSpeed;
			if (Fade <= 0f)
			{
				Fade = 0f;
				MyAudioSource.Stop();
				Destroy(gameObject);
				return;
			}
		}
		else if (Fade < 1f)
		{
			// A FadeInTime of 2 raises Fade by 0.5 per second, reaching 1 after two seconds.
			Fade = (FadeInTime > 0f) ? Mathf.Min(1f, Fade + dt / FadeInTime) : 1f;
		}

		ApplyVolume();

		if (TargetMinDistance > 0f)
		{
			MyAudioSource.minDistance = Mathf.Lerp(MyAudioSource.minDistance, TargetMinDistance, Mathf.Clamp01(dt * 5f));
		}

		if (!MyAudioSource.loop)
		{
			// Pitch changes playback speed, so a 4 s clip at pitch 2 ends after 2 s; the 0.01
			// floor prevents division by zero.
			float length = MyAudioSource.clip.length / Mathf.Max(Mathf.Abs(MyAudioSource.pitch), 0.01f);
			if (PlayTime >= length)
			{
				MyAudioSource.Stop();
				Destroy(gameObject);
			}
		}
	}
}
