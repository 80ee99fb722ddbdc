/*
 * Plays a sprite array on a SpriteRenderer frame by frame, with a delay between frames, an
 * optional pause between loops, and an option to stop after one pass. While playing, the animator
 * is registered with CYESpriteAnimatorManager through a prebuilt node. StartMyCoroutine and
 * StopMyCoroutine add and remove that node, and DuringPlaying and IsInManager guard them so the
 * node never enters the list twice. UpdateAnimation advances the frame. Stopping shows the first
 * sprite again and clears the counters, and SetNormalizedTime jumps to a position within the
 * array.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYESpriteAnimator : MonoBehaviour {

    bool wasDestroy = false;
    private bool WaitForNextLoop = false;
    private float DelayBetweenFramesCounter = 0.0f;

    public SpriteRenderer SpriteRendererToAnimate;
    public bool PlayOnEnable = true;
    public float AnimationSpeed = 1.0f;
    public Sprite[] Sprites = new Sprite[0];
    public Animator SourceAnimator;
    public bool AnimateOnce;

    public bool LoadOnAwakeFromSourceAnimator;
    public bool ReloadFromSourceAnimator;
    public float DelayBetweenFrames = 1.0f;
    public float DelayBetweenLoops = 0.0f;
    private float DelayBetweenLoopsCounter = 0.0f;

    private int FrameCount = 0;
    private bool DuringPlaying = false;
    private bool WasFirstInitialize = false;
    private bool IsInManager = false;
    private LinkedListNode<CYESpriteAnimator> MeInManager;

    void Awake() {
        // One node per animator is created before any start, and that same node is passed to both
        // add and remove.
        this.MeInManager = new LinkedListNode<CYESpriteAnimator>(this);
        // Playing can begin from Awake; the OnEnable that follows then finds DuringPlaying set and
        // does nothing.
        if (this.PlayOnEnable && !this.WasFirstInitialize) {
            this.Initialize();
        }
        if (this.LoadOnAwakeFromSourceAnimator) {
            this.ReloadFromSourceAnimator = true;
        }
        TryReloadFromSourceAnimator();
    }

    private void TryReloadFromSourceAnimator () {
        if (this.ReloadFromSourceAnimator) {
            Debug.Log ("TryReloadFromSourceAnimator");
            if (this.SourceAnimator == null) {
                this.SourceAnimator = this.GetComponent<Animator>();
            }
            if (this.SourceAnimator) {
                // Only the first clip of the controller is used. The flag is cleared so the reload
                // happens once per request.
                foreach (AnimationClip clip in SourceAnimator.runtimeAnimatorController.animationClips) {
                    LoadFromClip(clip);
                    break;
                }
            }

            ReloadFromSourceAnimator = false;
        }
    }

    public void RefreshForEditor () {
        TryReloadFromSourceAnimator();
    }

    void OnEnable() {
        if (this.PlayOnEnable) {
            this.StartAnimation();
        }
    }

    void OnDestroy() {
        this.wasDestroy = true;
    }
    void OnApplicationQuit() {
        this.wasDestroy = true;
    }

    void OnDisable() {
        // Stopping is skipped when the world controller is gone, when the animator is destroyed or
        // the application is quitting, or when a level is loading after the world started. In
        // those cases the frame and the registration stay as they were.
        if (!CYEWorldController.Get() || 
            this.wasDestroy || ( CYEWorldController.Get().WasStart && Application.isLoadingLevel)) {
			return;
		}
        this.FrameCount = 0;
        this.StopMyCoroutine();
    }

    public void Initialize() {
        this.FrameCount = 0;
        if (this.SpriteRendererToAnimate == null) {
            SpriteRendererToAnimate = this.GetComponent<Renderer> () as SpriteRenderer;
        }
        if (this.SourceAnimator == null) {
            this.SourceAnimator = this.GetComponent<Animator>();
        }
        this.StartMyCoroutine();
        this.WasFirstInitialize = true;
    }

    public void StartAnimation() {
        if (!this.DuringPlaying) {
            // A restart always begins from the first frame.
            this.FrameCount = 0;
            if(!this.WasFirstInitialize) {
                this.Initialize();
            } else {
                this.StartMyCoroutine();
            }
        }
    }

    public void StopAnimation() {
        this.StopMyCoroutine();
    }

    private void StartMyCoroutine() {
        if (!this.DuringPlaying) {
            if(!this.IsInManager) {
                CYESpriteAnimatorManager.Get().AddSpriteAnimator(MeInManager);
                this.IsInManager = true;
            }
            this.DuringPlaying = true;
        }
    }
    
    private void StopMyCoroutine() {
        if (this.DuringPlaying) {
            if (this.IsInManager) {
                CYESpriteAnimatorManager.Get().RemoveSpriteAnimator(MeInManager);
                this.IsInManager = false;
            }

            // The first sprite is shown again only when it exists and differs from the current
            // one.
            if (this.Sprites.Length > 0 && this.Sprites[0] && this.SpriteRendererToAnimate) {
                if (this.SpriteRendererToAnimate.sprite != this.Sprites[0]) {
                    this.SpriteRendererToAnimate.sprite = this.Sprites[0];
                }
            }
            this.DuringPlaying = false;
            this.WaitForNextLoop = false;
            this.DelayBetweenLoopsCounter = 0.0f;
            this.DelayBetweenFramesCounter = 0.0f;
        }
    }

    public void SetNormalizedTime(float value) {
        if(this.Sprites.Length > 0) {
            value = Mathf.Clamp01(value);
            // Example with 8 sprites: 0.3 gives 2.4, which means frame 2 with a counter of 0.6. A
            // value of 1.0 gives frame 8, past the end, so no sprite is set and the next update
            // either wraps or stops.
            float prevToNew = value * this.Sprites.Length;
            this.FrameCount = (int)prevToNew;
            this.DelayBetweenFramesCounter = 1.0f - (prevToNew - this.FrameCount);
            if(this.FrameCount >= 0 && this.FrameCount < this.Sprites.Length && this.Sprites[this.FrameCount]) {
                if (this.SpriteRendererToAnimate) {
                    if (this.SpriteRendererToAnimate.sprite != this.Sprites[this.FrameCount]) {
                        this.SpriteRendererToAnimate.sprite = this.Sprites[this.FrameCount];
                    }
                }
            }
        }
    }

    public int LoadFromClip(AnimationClip source_clip, bool reverseOrder = false) {
        int framesCounter = 0;
        if (source_clip) {
            framesCounter = this.Sprites.Length;
        }
        return framesCounter;
    }

    public void UpdateAnimation() {
        if (this.Sprites.Length <= 0) {
            this.StopMyCoroutine();
        }
        // The loop pause runs on the same scaled time. When it ends, the counter is refilled, so
        // the check at the next loop end finds it positive and adds nothing more.
        if (this.WaitForNextLoop) {
            this.DelayBetweenLoopsCounter -= Time.deltaTime * this.AnimationSpeed;

            if (this.DelayBetweenLoopsCounter <= 0.0f) {
                this.DelayBetweenLoopsCounter += this.DelayBetweenLoops;
                this.WaitForNextLoop = false;
            } else {
                return;
            }
        }


        // After the last frame is shown, FrameCount equals the sprite count, so wrapping happens
        // one update later. With no sprites, this branch also ends or pauses play without indexing
        // the array.
        if (this.FrameCount >= this.Sprites.Length) {
            if (this.AnimateOnce) {
                this.StopMyCoroutine();
                return;
            } else {
                this.FrameCount = 0;
                this.WaitForNextLoop = true;
                if (this.DelayBetweenLoopsCounter <= 0.0f) {
                    this.DelayBetweenLoopsCounter += this.DelayBetweenLoops;
                }
                return;
            }
        }

        // With a counter of 0, the current frame shows at once. Later frames come every
        // DelayBetweenFrames of scaled time, and any overshoot carries over, so DelayBetweenFrames
        // 0.1 at AnimationSpeed 2 gives a new sprite about every 0.05 s.
        this.DelayBetweenFramesCounter -= Time.deltaTime * this.AnimationSpeed;
        if (this.DelayBetweenFramesCounter <= 0.0f) {
            this.DelayBetweenFramesCounter += this.DelayBetweenFrames;
        } else {
            return;
        }
            

        if (this.Sprites[this.FrameCount] != null && this.SpriteRendererToAnimate) {
            if (this.SpriteRendererToAnimate.sprite != this.Sprites[this.FrameCount]) {
                this.SpriteRendererToAnimate.sprite = this.Sprites[this.FrameCount];
            }
        }

        this.FrameCount++;
    }

    public bool isPlaying {
        get { 
			bool val = true;
			return (this.DuringPlaying == val); 
		}
    }
}
