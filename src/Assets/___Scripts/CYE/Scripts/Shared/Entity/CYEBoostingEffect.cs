/*
 * Keeps a group of spark objects orbiting a center point and fades a set of sprites in after the
 * component is enabled. Callers must set SparksCount every frame. LateUpdate applies it through
 * SetSparksCount and then resets it to zero, so a frame in which nobody sets it removes every
 * spark. Sparks that are born have their BeginPhase eased toward evenly spaced targets.
 * SetNewParent moves the center point and reparents the sparks that already exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CYEBoostingEffect : MonoBehaviour
{
	[HideInInspector]
	public int SparksCount;

	public CYECircularAnimation SparkWithAnimationPrefab;

	public SpriteRenderer[] SpriteRenderers;

	[HideInInspector]
	public CYE_PLAYER Player;

	public GameObject ParentForNewSparks;

	[HideInInspector]
	public Vector3 CenterPosition = Vector3.zero;

	[HideInInspector]
	public List<CYECircularAnimation> Sparks = new List<CYECircularAnimation>();

	/// <summary>
	/// Starts below zero so that the sprite fade-in waits about 0.1 seconds. It is reset on both
	/// enable and disable.
	/// </summary>
	private float EnergyOpacity = -0.1f;

	private void Awake()
	{
		if (ParentForNewSparks)
		{
			this.CenterPosition = ParentForNewSparks.transform.position;
		}
		else
		{
			this.CenterPosition = base.transform.position;
		}
	}

	private void OnEnable()
	{
		this.EnergyOpacity = -0.1f;
	}

	private void OnDisable()
	{
		this.EnergyOpacity = -0.1f;
	}

	private void LateUpdate()
	{
		if (!SparkWithAnimationPrefab)
		{
			return;
		}
		this.SetSparksCount(SparksCount);
		SparksCount = 0;
		float bornSparksCount = 0f;
		for (int sparkIndex = Sparks.Count - 1; sparkIndex >= 0; sparkIndex--)
		{
			CYECircularAnimation spark = Sparks[sparkIndex];
			if (!spark)
			{
				Sparks.RemoveAt(sparkIndex);
			}
			else if (Sparks[sparkIndex].TimeToBorn <= 0f)
			{
				bornSparksCount += 1f;
			}
		}
		if (bornSparksCount > 0f)
		{
			for (int sparkIndex = Sparks.Count - 1; sparkIndex >= 0; sparkIndex--)
			{
				CYECircularAnimation spark = Sparks[sparkIndex];
				spark.CenterPosition = this.CenterPosition;
				// Example: with 4 born sparks, index 2 targets the prefab phase plus 0.5. The
				// phase moves at 0.45 per second and is clamped so it stops at the target instead
				// of overshooting.
				float targetPhase = SparkWithAnimationPrefab.BeginPhase + (float)sparkIndex / bornSparksCount;
				if (spark.BeginPhase < targetPhase)
				{
					spark.BeginPhase += Time.deltaTime * 0.45f;
					if (spark.BeginPhase > targetPhase)
					{
						spark.BeginPhase = targetPhase;
					}
				}
				else if (spark.BeginPhase > targetPhase)
				{
					spark.BeginPhase -= Time.deltaTime * 0.45f;
					if (spark.BeginPhase < targetPhase)
					{
						spark.BeginPhase = targetPhase;
					}
				}
			}
		}
		if (this.SpriteRenderers != null && this.EnergyOpacity < 0.15f)
		{
			this.EnergyOpacity += Time.deltaTime;
			for (int i = 0; i < this.SpriteRenderers.Length; i++)
			{
				SpriteRenderer spriteRenderer = this.SpriteRenderers[i];
				if (spriteRenderer)
				{
					Color color = spriteRenderer.color;
					// Maps opacity 0 to 0.15 onto alpha 0 to 1, so the sprites reach full alpha
					// about 0.25 seconds after enable.
					color.a = Mathf.Clamp(this.EnergyOpacity, 0f, 0.15f) / 0.15f;
					spriteRenderer.color = color;
				}
			}
		}
	}

	public void SetSparksCount(int newCount)
	{
		newCount = Mathf.Max(newCount, 0);
		for (int sparkIndex = Sparks.Count - 1; sparkIndex >= 0; sparkIndex--)
		{
			CYECircularAnimation spark = Sparks[sparkIndex];
			if (!spark)
			{
				Sparks.RemoveAt(sparkIndex);
				continue;
			}
		}
		// Surplus sparks are taken from the front of the list, unparented and given a CYEEmoKid
		// with TimeToDie set to 1. They are not destroyed here.
		int sparksToRemove = Sparks.Count - newCount;
		if (sparksToRemove > 0)
		{
			for (int i = 0; i < sparksToRemove; i++)
			{
				if (Sparks.Count <= 0)
				{
					break;
				}
				CYECircularAnimation spark = Sparks[0];
				spark.transform.parent = null;
				CYEEmoKid emoKid = spark.gameObject.AddComponent<CYEEmoKid>();
				emoKid.TimeToDie = 1f;
				Sparks.RemoveAt(0);
			}
		}
		if (SparkWithAnimationPrefab)
		{
			int sparksToAdd = newCount - Sparks.Count;
			for (int j = 0; j < sparksToAdd; j++)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(SparkWithAnimationPrefab.gameObject);
				if (ParentForNewSparks)
				{
					gameObject.transform.parent = ParentForNewSparks.transform;
				}
				gameObject.transform.localPosition = Vector3.zero;
				CYECircularAnimation component = gameObject.GetComponent<CYECircularAnimation>();
				component.CenterPosition = CenterPosition;
				// New sparks are inserted at the front with TimeToBorn 0, 1, 2 and so on.
				// LateUpdate counts a spark as born only once its TimeToBorn is zero or below.
				component.TimeToBorn = j;
				Sparks.Insert(0, component);
				// Passes Player to any component on the new spark that has a SetPlayer method. The
				// call does not fail if none exists.
				gameObject.BroadcastMessage("SetPlayer", Player, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public void SetNewParent(GameObject obj)
	{
		ParentForNewSparks = obj;
		if (ParentForNewSparks)
		{
			this.CenterPosition = ParentForNewSparks.transform.position;
		}
		else
		{
			this.CenterPosition = base.transform.position;
		}
		for (int sparkIndex = Sparks.Count - 1; sparkIndex >= 0; sparkIndex--)
		{
			CYECircularAnimation spark = Sparks[sparkIndex];
			if (spark)
			{
				spark.transform.parent = ParentForNewSparks ? ParentForNewSparks.transform : null;
			}
		}
	}

	private void OnDestroy()
	{
	}
}
