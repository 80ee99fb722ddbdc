/*
 * Animates the alpha of one or more sprite renderers with a mix of a sine wave and per-frame
 * random noise, smoothed by lerping. With DisableDuringDay set, the opacity fades to zero and the
 * renderers are disabled unless a day-night controller reports NIGHT. FadeOutAfterTime makes the
 * opacity fade out after a delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CYEOpacityAnimation : MonoBehaviour
{
	private bool WasFirstUpdate;

	public bool DisableDuringDay;

	private float timeOffset;

	public List<SpriteRenderer> MySpriteRenderers = new List<SpriteRenderer>();

	public float CurrentOpacity = 0.5f;

	public float LerpSpeed = 4f;

	public float MinOpacity = 0.5f;

	public float MaxOpacity = 1f;

	public float SinusEffect = 0.25f;

	public float SinusSpeed = 0.25f;

	public float RandomEffect = 0.25f;

	public float FadeOutAfterTime;

	private float FadeOutAfterTimer;

	private void Awake()
	{
		if (MySpriteRenderers.Count <= 0 && GetComponent<SpriteRenderer>())
		{
			MySpriteRenderers.Add(GetComponent<SpriteRenderer>());
		}
		// Seeding from the object's hash gives each object its own sine phase offset, so instances
		// do not pulse in step. It also reseeds the global generator.
		UnityEngine.Random.seed = base.gameObject.GetHashCode();
		timeOffset = UnityEngine.Random.value * 10000f;
		LateUpdate();
	}

	private void LateUpdate()
	{
		bool isDay = true;
		if (CYEWorldController.Get().DayNightController && CYEWorldController.Get().DayNightController.CurrentState == CYEDayNightController.DayNightState.NIGHT)
		{
			isDay = false;
		}
		float targetOpacity = 0f;
		if (isDay && DisableDuringDay)
		{
			targetOpacity = 0f;
		}
		else
		{
			float sinusValue = Mathf.Lerp(1f, Mathf.Sin((Time.time + timeOffset) * SinusSpeed * 2f * (float)Math.PI), SinusEffect);
			float randomValue = Mathf.Lerp(1f, UnityEngine.Random.value, RandomEffect);
			// Example: with the default settings, the sine term spans 0.5 to 1 and the random term
			// 0.75 to 1. The factor therefore spans 0.625 to 1 and the target opacity 0.8125 to 1.
			float opacityFactor = (sinusValue + randomValue) * 0.5f;
			targetOpacity = (MaxOpacity - MinOpacity) * opacityFactor + MinOpacity;
			if (FadeOutAfterTime > 0f)
			{
				// The timer advances at LerpSpeed times real time. FadeOutAfterTime 8 with
				// LerpSpeed 4 starts the fade after 2 seconds.
				FadeOutAfterTimer += Time.deltaTime * LerpSpeed;
				if (FadeOutAfterTimer > FadeOutAfterTime)
				{
					FadeOutAfterTimer = FadeOutAfterTime;
					targetOpacity = Mathf.Lerp(CurrentOpacity, 0f, Time.deltaTime * LerpSpeed);
				}
			}
		}
		CurrentOpacity = Mathf.Lerp(CurrentOpacity, targetOpacity, Time.deltaTime * LerpSpeed);
		using (List<SpriteRenderer>.Enumerator enumerator = MySpriteRenderers.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				SpriteRenderer current = enumerator.Current;
				if (!current)
				{
					continue;
				}
				if (DisableDuringDay && ((!WasFirstUpdate && isDay) || CurrentOpacity <= 0f))
				{
					if (current.enabled)
					{
						current.enabled = false;
					}
					CurrentOpacity = 0f;
					continue;
				}
				if (!current.enabled)
				{
					current.enabled = true;
				}
				Color color = current.color;
				color.a = CurrentOpacity;
				current.color = color;
			}
		}
		WasFirstUpdate = true;
	}
}
