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
		float num = 0f;
		for (int num2 = Sparks.Count - 1; num2 >= 0; num2--)
		{
			CYECircularAnimation cYECircularAnimation = Sparks[num2];
			if (!cYECircularAnimation)
			{
				Sparks.RemoveAt(num2);
			}
			else if (Sparks[num2].TimeToBorn <= 0f)
			{
				num += 1f;
			}
		}
		if (num > 0f)
		{
			for (int num3 = Sparks.Count - 1; num3 >= 0; num3--)
			{
				CYECircularAnimation cYECircularAnimation2 = Sparks[num3];
				cYECircularAnimation2.CenterPosition = this.CenterPosition;
				float num4 = SparkWithAnimationPrefab.BeginPhase + (float)num3 / num;
				if (cYECircularAnimation2.BeginPhase < num4)
				{
					cYECircularAnimation2.BeginPhase += Time.deltaTime * 0.45f;
					if (cYECircularAnimation2.BeginPhase > num4)
					{
						cYECircularAnimation2.BeginPhase = num4;
					}
				}
				else if (cYECircularAnimation2.BeginPhase > num4)
				{
					cYECircularAnimation2.BeginPhase -= Time.deltaTime * 0.45f;
					if (cYECircularAnimation2.BeginPhase < num4)
					{
						cYECircularAnimation2.BeginPhase = num4;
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
					color.a = Mathf.Clamp(this.EnergyOpacity, 0f, 0.15f) / 0.15f;
					spriteRenderer.color = color;
				}
			}
		}
	}

	public void SetSparksCount(int newCount)
	{
		newCount = Mathf.Max(newCount, 0);
		for (int num2 = Sparks.Count - 1; num2 >= 0; num2--)
		{
			CYECircularAnimation cYECircularAnimation = Sparks[num2];
			if (!cYECircularAnimation)
			{
				Sparks.RemoveAt(num2);
				continue;
			}
		}
		int num3 = Sparks.Count - newCount;
		if (num3 > 0)
		{
			for (int i = 0; i < num3; i++)
			{
				if (Sparks.Count <= 0)
				{
					break;
				}
				CYECircularAnimation cYECircularAnimation2 = Sparks[0];
				cYECircularAnimation2.transform.parent = null;
				CYEEmoKid cYEEmoKid = cYECircularAnimation2.gameObject.AddComponent<CYEEmoKid>();
				cYEEmoKid.TimeToDie = 1f;
				Sparks.RemoveAt(0);
			}
		}
		if (SparkWithAnimationPrefab)
		{
			int num4 = newCount - Sparks.Count;
			for (int j = 0; j < num4; j++)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(SparkWithAnimationPrefab.gameObject);
				if (ParentForNewSparks)
				{
					gameObject.transform.parent = ParentForNewSparks.transform;
				}
				gameObject.transform.localPosition = Vector3.zero;
				CYECircularAnimation component = gameObject.GetComponent<CYECircularAnimation>();
				component.CenterPosition = CenterPosition;
				component.TimeToBorn = j;
				Sparks.Insert(0, component);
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
		for (int num = Sparks.Count - 1; num >= 0; num--)
		{
			CYECircularAnimation cYECircularAnimation = Sparks[num];
			if (cYECircularAnimation)
			{
				cYECircularAnimation.transform.parent = ParentForNewSparks ? ParentForNewSparks.transform : null;
			}
		}
	}

	private void OnDestroy()
	{
	}
}
