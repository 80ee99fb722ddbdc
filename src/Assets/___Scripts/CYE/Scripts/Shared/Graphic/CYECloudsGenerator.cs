/*
 * Spawns cloud sprites from a prefab at random intervals and moves them horizontally across the
 * world bounds taken from CYEWorldController, in the direction set by StartFromLeft. Start first
 * fills the scene with clouds at random positions. Each frame, Update counts down the spawn timer,
 * moves each cloud and fades its alpha over its lifetime. It destroys a cloud once the cloud
 * passes the far edge or its lifetime ends. Each cloud's renderer, speed, direction, base alpha
 * and timers are kept in a private CloudSet record stored in AllClouds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CYECloudsGenerator : MonoBehaviour
{
	private class CloudSet
	{
		public SpriteRenderer MySpriteRenderer;

		public float CurrentLifeTime;

		public float Speed = 1f;

		public bool WasStartFromLeft = true;

		/// <summary>
		/// Stays at -1 when MinLifeTime or MaxLifeTime is not positive, which turns off both fading
		/// and lifetime expiry.
		/// </summary>
		public float LifeTime = -1f;

		public float Alpha = 1f;
	}

	private float LastInterval;

	private List<CloudSet> AllClouds = new List<CloudSet>();

	public GameObject CloudPrefab;

	public List<Sprite> CloudSprites = new List<Sprite>();

	public bool StartFromLeft = true;

	public float MinSpeed = 0.5f;

	public float MaxSpeed = 1.5f;

	public float MinAlpha = 0.5f;

	public float MaxAlpha = 1f;

	public float MinSpawnInterval = 2f;

	public float MaxSpawnInterval = 5f;

	public float MinLifeTime = 25f;

	public float MaxLifeTime = 50f;

	private void Start()
	{
		LastInterval = UnityEngine.Random.Range(MinSpawnInterval, MaxSpawnInterval);
		// Adds extra start-up clouds when lifetimes are short. MinLifeTime 25 adds none, so 3
		// clouds spawn. MinLifeTime 10 adds 10, so 13 spawn. The extra count is capped at 60.
		int num = (int)Mathf.Clamp(20f - MinLifeTime, 0f, 60f);
		for (int i = 0; i < 3 + num; i++)
		{
			// Reseeds Unity's global random generator from the current time plus the loop index
			// before each spawn. Because the generator is global, this also changes every later
			// Random call.
			UnityEngine.Random.seed = (int)(100000f * Time.time) + i;
			this.Spawn(true);
		}
	}

	private void Update()
	{
		LastInterval -= Time.deltaTime;
		if (LastInterval <= 0f)
		{
			LastInterval = UnityEngine.Random.Range(MinSpawnInterval, MaxSpawnInterval);
			this.Spawn();
		}
		for (int num = AllClouds.Count - 1; num >= 0; num--)
		{
			if (!AllClouds[num].MySpriteRenderer)
			{
				AllClouds.RemoveAt(num);
				continue;
			}
			bool flag = false;
			if (AllClouds[num].WasStartFromLeft)
			{
				// A cloud counts as gone once its pivot is a full sprite width past the far bound.
				if (AllClouds[num].MySpriteRenderer.transform.position.x > CYEWorldController.Get().GlobalBounds.max.x + AllClouds[num].MySpriteRenderer.bounds.size.x)
				{
					flag = true;
				}
			}
			else if (AllClouds[num].MySpriteRenderer.transform.position.x < CYEWorldController.Get().GlobalBounds.min.x - AllClouds[num].MySpriteRenderer.bounds.size.x)
			{
				flag = true;
			}
			if (!flag && AllClouds[num].LifeTime > 0f && AllClouds[num].CurrentLifeTime < AllClouds[num].LifeTime)
			{
				AllClouds[num].CurrentLifeTime += Time.deltaTime;
				if (AllClouds[num].CurrentLifeTime >= AllClouds[num].LifeTime)
				{
					flag = true;
				}
				else
				{
					Color color = AllClouds[num].MySpriteRenderer.color;
					// Alpha falls linearly from the spawn alpha. Example: a cloud spawned with
					// alpha 0.8 shows 0.6 after 10 of its 40 seconds.
					float t = 1f - Mathf.Clamp(AllClouds[num].CurrentLifeTime / AllClouds[num].LifeTime, 0f, 1f);
					color.a = AllClouds[num].Alpha * t;
					AllClouds[num].MySpriteRenderer.color = color;
				}
			}
			if (flag)
			{
				UnityEngine.Object.Destroy(AllClouds[num].MySpriteRenderer.gameObject);
				AllClouds.RemoveAt(num);
				continue;
			}
			Vector3 zero = Vector3.zero;
			zero.x = Time.deltaTime * AllClouds[num].Speed;
			if (!AllClouds[num].WasStartFromLeft)
			{
				zero.x *= -1f;
			}
			AllClouds[num].MySpriteRenderer.transform.position += zero;
		}
	}

	private void Spawn(bool randomOnScene = false)
	{
		if (!CloudPrefab)
		{
			return;
		}
		int index = UnityEngine.Random.Range(0, CloudSprites.Count);
		Sprite sprite = CloudSprites[index];
		GameObject gameObject = UnityEngine.Object.Instantiate(CloudPrefab);
		CloudSet cloudSet = new CloudSet();
		cloudSet.MySpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		cloudSet.MySpriteRenderer.sprite = sprite;
		Color color = cloudSet.MySpriteRenderer.color;
		cloudSet.Alpha = (color.a = UnityEngine.Random.Range(MinAlpha, MaxAlpha));
		cloudSet.MySpriteRenderer.color = color;
		cloudSet.Speed = UnityEngine.Random.Range(MinSpeed, MaxSpeed);
		cloudSet.WasStartFromLeft = StartFromLeft;
		if (MinLifeTime > 0f && MaxLifeTime > 0f)
		{
			cloudSet.LifeTime = UnityEngine.Random.Range(MinLifeTime, MaxLifeTime);
		}
		Vector3 zero = Vector3.zero;
		if (randomOnScene)
		{
			// Start-up clouds are placed anywhere from half a sprite width left of the bounds to
			// half a width past the right edge.
			zero.x = CYEWorldController.Get().GlobalBounds.min.x - cloudSet.MySpriteRenderer.bounds.size.x * 0.5f + (CYEWorldController.Get().GlobalBounds.size.x + cloudSet.MySpriteRenderer.bounds.size.x) * UnityEngine.Random.value;
		}
		else if (StartFromLeft)
		{
			zero.x = CYEWorldController.Get().GlobalBounds.min.x - cloudSet.MySpriteRenderer.bounds.size.x;
		}
		else
		{
			zero.x = CYEWorldController.Get().GlobalBounds.max.x + cloudSet.MySpriteRenderer.bounds.size.x;
		}
		zero.y = CYEWorldController.Get().GlobalBounds.min.y + CYEWorldController.Get().GlobalBounds.size.y * UnityEngine.Random.value;
		cloudSet.MySpriteRenderer.transform.position = zero;
		AllClouds.Add(cloudSet);
	}
}
