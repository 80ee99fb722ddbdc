/*
 * Sets triggers and bools by parameter name on another Animator, and does nothing when no Animator
 * is assigned.
 */
using UnityEngine;

public class CYEAnimateOtherObject : MonoBehaviour {

    public Animator OtherObject;

    public void AnimateOther(string animName)
    {
        if(OtherObject)
        {
            OtherObject.SetTrigger(animName);
        }
    }

    public void AnimateOtherByBool(string animName)
    {
        if (OtherObject)
        {
            OtherObject.SetBool(animName, true);
        }
    }

    /// <summary>
    /// Clears the bool that AnimateOtherByBool sets.
    /// </summary>
    public void DisableAnimateOtherByBool(string animName)
    {
        if (OtherObject)
        {
            OtherObject.SetBool(animName, false);
        }
    }
    
}
