/*
 * Blocks dragging squads in battle while this object is enabled, saving the world controller's
 * earlier setting in Awake and putting it back on disable or destroy. Awake saves before it
 * overwrites, so the restored value is the one from before the lock.
 */
using UnityEngine;
using UnityEngine.UI;

public class CYEDragLocker : MonoBehaviour { 
    private bool DefaultCanDragSquadInBattle = true;
    void Awake()
    {
        DefaultCanDragSquadInBattle = CYEWorldController.Get().CanDragSquadInBattle;
        CYEWorldController.Get().CanDragSquadInBattle = false;
    }

    private void OnEnable()
    {
        CYEWorldController.Get().CanDragSquadInBattle = false;
    }
    private void OnDisable()
    {
        if (CYEWorldController.Get())
        {
            CYEWorldController.Get().CanDragSquadInBattle = DefaultCanDragSquadInBattle;
        }
    }

    void OnDestroy()
    {
        if (CYEWorldController.Get())
        {
            CYEWorldController.Get().CanDragSquadInBattle = DefaultCanDragSquadInBattle;
        }
    }
}
