/*
 * Animates several sprite renderers in lockstep. OnEnable sets the loop length, resets the
 * counters, shows frame 0 and registers with the manager, which then calls UpdateAnimation until
 * OnDisable removes it. The manager's list node is created once in Awake, so adding and removing
 * always use the same node.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sprite animation of an object made of several sprite renderers: each part has its own frames, all parts step
/// together over time. Driven by CYESpriteAnimatorManager (UpdateAnimation in its LateUpdate) while enabled.
/// </summary>
public class CYEComplexSpriteAnimator : MonoBehaviour
{
	[System.Serializable]
	public class SpritePart
	{
		public SpriteRenderer SpriteRendererToAnimate;
		public Sprite[] Sprites = new Sprite[0];
	}

	/// <summary>
	/// If empty at Awake, it gets one part for the object's own SpriteRenderer, whose Sprites array
	/// is empty until filled.
	/// </summary>
	public List<SpritePart> Parts = new List<SpritePart>();
	public float AnimationSpeed = 1.0f;
	public float DelayBetweenFrames = 0.1f;
	public float DelayBetweenLoops = 0.0f;
	public bool AnimateOnce = false;

	private int FrameCount = 0;
	private int FramesInLoop = 0;
	private float DelayBetweenFramesCounter = 0.0f;
	private float DelayBetweenLoopsCounter = 0.0f;
	private bool IsInManager = false;
	private bool IsFinished = false;
	private LinkedListNode<CYEComplexSpriteAnimator> MeInManager;

	void Awake()
	{
		MeInManager = new LinkedListNode<CYEComplexSpriteAnimator>(this);
		if (Parts.Count == 0)
		{
			SpriteRenderer ownRenderer = GetComponent<SpriteRenderer>();
			if (ownRenderer)
			{
				SpritePart part = new SpritePart();
				part.SpriteRendererToAnimate = ownRenderer;
				Parts.Add(part);
			}
		}
	}

	void OnEnable()
	{
		// The longest part sets the loop length: parts with 3 and 5 sprites give a 5-frame loop.
		FramesInLoop = 0;
		for (int i = 0; i < Parts.Count; i++)
		{
			if (Parts[i] != null && Parts[i].Sprites != null)
			{
				FramesInLoop = Mathf.Max(FramesInLoop, Parts[i].Sprites.Length);
			}
		}
		FrameCount = 0;
		DelayBetweenFramesCounter = 0.0f;
		DelayBetweenLoopsCounter = 0.0f;
		IsFinished = false;
		ShowFrame(0);

		if (!IsInManager && CYESpriteAnimatorManager.Get())
		{
			CYESpriteAnimatorManager.Get().AddComplexSpriteAnimator(MeInManager);
			IsInManager = true;
		}
	}

	void OnDisable()
	{
		if (IsInManager)
		{
			if (CYESpriteAnimatorManager.Get())
			{
				CYESpriteAnimatorManager.Get().RemoveComplexSpriteAnimator(MeInManager);
			}
			IsInManager = false;
		}
	}

	private void ShowFrame(int frame)
	{
		for (int i = 0; i < Parts.Count; i++)
		{
			SpritePart part = Parts[i];
			if (part == null || !part.SpriteRendererToAnimate || part.Sprites == null || part.Sprites.Length <= 0)
			{
				continue;
			}
			// A part shorter than the loop holds its last sprite, so the 3-sprite part shows its
			// third sprite for frames 2 to 4.
			Sprite sprite = part.Sprites[Mathf.Min(frame, part.Sprites.Length - 1)];
			if (sprite && part.SpriteRendererToAnimate.sprite != sprite)
			{
				part.SpriteRendererToAnimate.sprite = sprite;
			}
		}
	}

	public void UpdateAnimation()
	{
		if (IsFinished || FramesInLoop <= 0)
		{
			return;
		}

		// The pause between loops counts down at the scaled speed, and no frame advances until it
		// runs out.
		if (DelayBetweenLoopsCounter > 0.0f)
		{
			DelayBetweenLoopsCounter -= Time.deltaTime * AnimationSpeed;
			if (DelayBetweenLoopsCounter > 0.0f)
			{
				return;
			}
		}

		// without a delay between frames the animation steps one frame per update
		float frameTime = DelayBetweenFrames;
		DelayBetweenFramesCounter += Time.deltaTime * AnimationSpeed;
		if (frameTime <= 0.0f)
		{
			frameTime = DelayBetweenFramesCounter = 1.0f;
		}
		// Catches up after a long update: with a 0.1 delay and the counter at 0.35, three frames
		// advance and 0.05 carries over.
		while (DelayBetweenFramesCounter >= frameTime && !IsFinished)
		{
			DelayBetweenFramesCounter -= frameTime;
			FrameCount++;
			if (FrameCount >= FramesInLoop)
			{
				if (AnimateOnce)
				{
					// A one-shot animation stops on its last frame and stays there.
					FrameCount = FramesInLoop - 1;
					IsFinished = true;
				}
				else
				{
					FrameCount = 0;
					if (DelayBetweenLoops > 0.0f)
					{
						DelayBetweenLoopsCounter = DelayBetweenLoops;
						// Clears leftover time so the pause starts fresh, and frame 0 stays
						// visible during the pause.
						DelayBetweenFramesCounter = 0.0f;
						ShowFrame(FrameCount);
						return;
					}
				}
			}
		}
		ShowFrame(FrameCount);
	}
}
