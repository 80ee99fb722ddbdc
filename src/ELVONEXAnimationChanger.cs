/*
 * At Awake, replaces one clip of this object's Animator controller through an override controller,
 * using either DefaultAnimation or a clip from the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class CYEAnimationChanger : MonoBehaviour
{
    public List<AnimationClip> AnimationClips = new List<AnimationClip>();
    private Animator MyAnimator;
    public AnimationClip DefaultAnimation;
    [HideInInspector]
    public int CurrentAnimationID;
    public bool RandomAnimationID;
    
    void Awake()
    {
        CurrentAnimationID = 0;
        // The name of the originally assigned default clip is the override key, so a clip from the
        // list takes that clip's slot.
        string thisDefAnim = "null";
        if (DefaultAnimation)
        {
            thisDefAnim = DefaultAnimation.name;
        }

        if (RandomAnimationID)
        {
            // An int Random.Range excludes its upper bound, giving 0 to Count-1. An empty list
            // gives 0.
            CurrentAnimationID = Random.Range(0, AnimationClips.Count);
        }

        MyAnimator = GetComponent<Animator>();
        // Index 0 never replaces DefaultAnimation; only IDs of 1 or more do.
        if (MyAnimator && AnimationClips.Count > 0 && CurrentAnimationID > 0 && CurrentAnimationID < AnimationClips.Count)
        {
            DefaultAnimation = AnimationClips[CurrentAnimationID];
        }

        if (DefaultAnimation)
        {
            RuntimeAnimatorController ac = MyAnimator.runtimeAnimatorController;    //Get Animator controller
            AnimatorOverrideController aoc = new AnimatorOverrideController();
            aoc.runtimeAnimatorController = ac;
            aoc[thisDefAnim] = DefaultAnimation;
            MyAnimator.runtimeAnimatorController = aoc;
        }
    }
}
