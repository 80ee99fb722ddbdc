/*
 * Shows a talk bubble sprite after a WaitToStart delay, picking the conversation or quarrel sprite
 * from CurrentType. It destroys its GameObject once a lifetime, drawn in Awake between
 * MinCloudLifeTime and MaxCloudLifeTime, runs out.
 */
using System;
using UnityEngine;

public class CYESquadTalkCloud : MonoBehaviour
{
	public CYE_TALK_TYPE CurrentType;

	[HideInInspector]
	public float WaitToStart;

	public Sprite SquadsConversationSprite;

	public Sprite SquadsQuarrelSprite;

	private SpriteRenderer MySpriteRenderer;

	[HideInInspector]
	public float CloudLifeTime = 2f;

	public float MinCloudLifeTime = 0.5f;

	public float MaxCloudLifeTime = 2f;

	public Vector3 CloudOffset = new Vector3(0f, 0.5f, 0f);

	private void Awake()
	{
		CloudLifeTime = UnityEngine.Random.Range(MinCloudLifeTime, MaxCloudLifeTime);
		MySpriteRenderer = GetComponent<SpriteRenderer>();
		MySpriteRenderer.enabled = false;
	}

	private void Start()
	{
	}

	private void Update()
	{
		if (WaitToStart > 0f)
		{
			WaitToStart -= Time.deltaTime;
		}
		// After the delay, the sprite is set again every frame, so changing CurrentType switches
		// the bubble while it is visible. The lifetime counts down only after the delay ends.
		if (!(WaitToStart > 0f))
		{
			MySpriteRenderer.enabled = true;
			switch (CurrentType)
			{
			case CYE_TALK_TYPE.CONVERSATION:
				MySpriteRenderer.sprite = SquadsConversationSprite;
				break;
			case CYE_TALK_TYPE.QUARREL:
				MySpriteRenderer.sprite = SquadsQuarrelSprite;
				break;
			}
			CloudLifeTime -= Time.deltaTime;
			if (CloudLifeTime <= 0f)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}
