/*
 * Registers with the world controller so that UpdateLock can restrict every active squad count
 * controller: it turns off precise counting and the finger, and it makes chosen preset buttons
 * ignore raycasts. The locker leaves the world controller's list in OnDestroy, guarded in case the
 * world controller is already gone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CYECountLocker : MonoBehaviour { 

    public bool LockMinimum = false;
    public bool LockMedium = false;
    public bool LockMaximum = false;
    public bool LockBigMax = false;
    public bool LockPrecision = false;

    void Awake()
    {
        CYEWorldController.Get().AllCountLockers.Add(this);
    }

    public void UpdateLock(){

        if (!gameObject.activeInHierarchy) //for certainty
            return;

        foreach (CYESquadSmoothCountController count_controller in CYEWorldController.Get().AllSquadSmoothCountControllers){
            if (!count_controller.isActiveAndEnabled) {
                continue;
            }
            if (LockPrecision){
                count_controller.CanPrecise = false;
                count_controller.DisableFinger();
            }
            // Button index 0 is BigMax, 1 is Maximum, 2 is Medium and 3 is Minimum; the component
            // is added only if missing, so repeated calls add no duplicates.
            for (int i = 0;i<count_controller.PredefinedListOfButtons.Count;i++){
                CYESquadCountButtonController w = count_controller.PredefinedListOfButtons[i];

                if ( (LockBigMax && i==0) || (LockMaximum &&i==1) || (LockMedium&&i==2) || (LockMinimum &&i==3) ){

                    CYEGraphicIgnoreRaycast G = w.GetComponent<CYEGraphicIgnoreRaycast>();
                    if (!G){
                        w.gameObject.AddComponent<CYEGraphicIgnoreRaycast>();
                    }
                }
            }
        }

    }

    void OnDestroy()
    {
        if (CYEWorldController.Get())
        {
            CYEWorldController.Get().AllCountLockers.Remove(this);
        }
    }
}
