/*
 * Holds one persistent manager that keeps a list of sprite sorters and calls UpdateSorter on each
 * of them every frame. It also registers sorters marked ReflectInWater with the world's water
 * renderer. Get finds an existing manager, or, once a world controller exists, finds or
 * instantiates the object named CYESORTERMANAGER and keeps it across scene loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYESorterManager : MonoBehaviour {

    static CYESorterManager Instance;
    /// <summary>
    /// This flag is set on application quit so that Get stops creating a manager during shutdown.
    /// </summary>
    static bool WasQuit = false;
    bool WasFirstLateUpdate = false;
    static GameObject Prefab = null;
    CYEWaterRender WaterRenderer = null;

    //----Variables
    [HideInInspector]
    public LinkedList<CYESpriteSorter> AllSpriteSorters = new LinkedList<CYESpriteSorter>();

    public static CYESorterManager Get() {
        if(!WasQuit && Instance == null) {
            Instance = (CYESorterManager)FindObjectOfType(typeof(CYESorterManager));
            if(Instance) {
                DontDestroyOnLoad(Instance.gameObject);
                return Instance;
            }
            // Without a world controller, Get returns null and tries again on a later call.
            if (CYEWorldController.Get() && Instance == null) {
                GameObject objJD = GameObject.Find("CYESORTERMANAGER");
                if (!objJD) {
                    Prefab = Resources.Load("CYESORTERMANAGER") as GameObject;
                    if(Prefab) {
                        objJD = (GameObject) Instantiate(Prefab);
                        objJD.name = "CYESORTERMANAGER";
                    }                    
                }

                if (objJD) {
                    DontDestroyOnLoad(objJD);
                    Instance = objJD.GetComponent<CYESorterManager>();
                }
            }
        }

        return Instance;
    }

    void Awake () {
        WasQuit = false;
        // Awake reads the water renderer from the world controller, so the controller must already
        // exist.
        WaterRenderer = CYEWorldController.Get ().WaterRender;
    }

    void OnApplicationQuit() {
        WasQuit = true;
    }

    /// <summary>
    /// Takes the node itself so that it can later be removed in constant time. A node that already
    /// belongs to a list makes AddLast throw.
    /// </summary>
    public void AddSpriteSorter(LinkedListNode<CYESpriteSorter> sorter) {
        if(sorter == null) {
            return;
        }
        this.AllSpriteSorters.AddLast(sorter);
        if(WaterRenderer && sorter.Value.ReflectInWater) {
            WaterRenderer.AddSpriteToMirror(sorter.Value.Rend, sorter.Value);
        }
    }

    public void RemoveSpriteSorter(LinkedListNode<CYESpriteSorter> sorter) {
        if(sorter == null) {
            return;
        }
        this.AllSpriteSorters.Remove(sorter);
        if(WaterRenderer && sorter.Value.ReflectInWater) {
            WaterRenderer.RemoveSpriteToMirror(sorter.Value.Rend);
        }
    }

    void Update () {
        // The loop walks backwards and takes Previous before using the node. This lets destroyed
        // sorters, which compare equal to null, be removed in the middle of the loop.
        LinkedListNode<CYESpriteSorter> node = this.AllSpriteSorters.Last; 

        while(node != null) {
            LinkedListNode<CYESpriteSorter> current = node;
            node = node.Previous;
            CYESpriteSorter sorter = current.Value;
            if(sorter == null) {
                this.AllSpriteSorters.Remove(current);
                continue;
            }
            sorter.UpdateSorter ();
        }
    }

    void LateUpdate() {
        if(!this.WasFirstLateUpdate) {
            this.WasFirstLateUpdate = true;
        }
    }
}
