/*
 * Activates a list of other objects at chosen points in this object's lifecycle (Awake, enable or
 * disable), with an option to skip the first activation.
 */
using System.Collections.Generic;
using UnityEngine;

public class CYEActivateOtherObjects : MonoBehaviour {

	public List<GameObject> ObjectsToActivate = new List<GameObject>();
	public bool AlwaysOnEnable = true;
    public bool NeverOnAwake;
    public bool AlwaysOnDisable;
    public bool AvoidFirst;

    /// <summary>
    /// Set on destroy and on application quit, so the OnDisable calls that come with teardown
    /// activate nothing.
    /// </summary>
    bool wasDestroy;
    bool WasFirst;

    void Awake()
    {
        if (NeverOnAwake)
        {

        }
        else
        {
            // Awake activates only when NeverOnAwake and AlwaysOnEnable are both false, so it
            // never runs alongside the OnEnable path.
            if (!AlwaysOnEnable)
            {
                Activate();
            }
        }
    }

    void OnEnable()
    {
        if (AlwaysOnEnable)
        {
            Activate();
        }
    }

    void OnDestroy()
    {
        wasDestroy = true;
    }

    void OnApplicationQuit()
    {
        OnDestroy();
    }

    void OnDisable()
    {
        // The disable path is also skipped while a level loads after the world controller has
        // started.
        if (!CYEWorldController.Get() || wasDestroy || (Application.isLoadingLevel && CYEWorldController.Get().WasStart))
        {
            return;
        }

        if (AlwaysOnDisable)
        {
            Activate();
        }
    }

    void Activate()
    {
        // With AvoidFirst, the first call only sets WasFirst and returns, so objects are activated
        // from the second call onward.
        if (AvoidFirst)
        {
            if (!WasFirst)
            {
                WasFirst = true;
                return;
            }
        }

        WasFirst = true;

        // The loop runs backwards so that RemoveAt on destroyed entries does not skip the next
        // item.
        for (int i = ObjectsToActivate.Count - 1; i >= 0; i--)
        {
            GameObject go = ObjectsToActivate[i];
            if (!go)
            {
                ObjectsToActivate.RemoveAt(i);
            }
            else if(go && !go.GetActive())
            {
                go.SetActive(true);
            }
        }
    }


}
