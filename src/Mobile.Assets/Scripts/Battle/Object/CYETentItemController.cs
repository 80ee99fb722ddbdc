/*
 * Runs a timed tent item that speeds up recruitment at the spawn building it is attached to, and
 * can freeze a lone squad on its tile. A tent with BuildingObjectPrefab creates its own building
 * on an empty tile and becomes that building's visual. A tent without it attaches to a cottage
 * building on its tile. Each frame, Update folds duplicate tents on the same spot into one, ticks
 * the timer, and applies or resets the spawn multiplier. The tent, or its spawned building, is
 * removed when time runs out or the building's owner no longer matches its tile's player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class CYETentItemController : MonoBehaviour
{

    public GameObject TentItemEffect;
    GameObject TentItemEffectObject;

    public GameObject BuildingObjectPrefab;

    //--------------------------------------------------------------------
    CYEItem MyItem;

    /// <summary>
    /// Elapsed seconds; the tent is removed once this reaches OperatingTime.
    /// </summary>
    [HideInInspector]
    public float OperatingCounter;
    [HideInInspector]
    public GameObject ConnectedBuilding;

    /// <summary>
    /// Written to the connected building's SpawnMultByTentItem while the tent runs; merged tents
    /// add their multipliers together.
    /// </summary>
    public float RecrutationSpeedMultiplier = 2.0f;

    public float OperatingTime = 5.0f;

    public bool SquadFreezing = true;

    TextMesh[] TextElements;

    /// <summary>
    /// Set when this tent has merged into another, so that tent does not also merge into this one.
    /// </summary>
    bool MergedAway;

    //---------------------------------------------------------------------

    void Awake()
    {
        MyItem = GetComponent<CYEItem>();

        // Snapping in Awake means Start's building lookup and the per-frame item lookups use the
        // tile's exact position.
        gameObject.transform.position = CYEWorldController.Get().SnapToEveryTile(gameObject.transform.position);
    }

    void Start()
    {
        if (BuildingObjectPrefab)
        {

            // A building is spawned only on a tile that has none.
            CYEBuildingController Building = CYEWorldController.Get().GetBuildingAt(gameObject.transform.position);
            if (!Building)
            {

                GameObject BuildingGo = Instantiate(BuildingObjectPrefab, transform.position, transform.rotation) as GameObject;
                if (BuildingGo)
                {
                    Building = BuildingGo.GetComponent<CYEBuildingController>();
                    if (Building)
                    {
                        Building.IsTentBuilding = true;
                    }

                    //Delegate visual parts deeper than normal buildings
                    //So that items can keep their objects
                    GameObject VisualParts = null;
                    // Keeps a single VisualParts child emptied of its contents and destroys every
                    // other child, so the spawned building is shown by the tent placed under
                    // VisualParts.
                    foreach (Transform child in BuildingGo.transform)
                    {
                        if (child.gameObject.name.Contains("VisualParts"))
                        {
                            VisualParts = child.gameObject;
                            foreach (Transform subchild in child.transform)
                            {
                                Destroy(subchild.gameObject);
                            }
                        }
                        else
                        {
                            Destroy(child.gameObject);
                        }
                    }
                    if (!VisualParts)
                    {
                        VisualParts = new GameObject("VisualParts");
                        VisualParts.transform.parent = BuildingGo.transform;
                        VisualParts.transform.localPosition = Vector3.zero;
                    }


                    // With the tent under the building, destroying the building later also
                    // destroys the tent.
                    transform.SetParent(VisualParts.transform);

                    Building.UpdateVisualParts();

                    ConnectedBuilding = BuildingGo;

                }
            }
        }
    }

    void Update()
    {
        // A tent without its own building follows its parent. It connects to a parent cottage, and
        // destroys itself if it had a building and is no longer under a cottage.
        if (!BuildingObjectPrefab)
        {
            if (transform.parent && transform.parent.name.Contains("CottageBuilding"))
            {
                ConnectedBuilding = transform.parent.transform.gameObject;
            }
            else
            {
                if (ConnectedBuilding)
                {
                    Destroy(gameObject);

                    return;
                }
                else
                {
                    ConnectedBuilding = null;
                }
            }
        }



        CYEBuildingController Building = CYEWorldController.Get().GetBuildingAt(gameObject.transform.position);
        if (Building && !BuildingObjectPrefab)
        {
            if (Building.name.Contains("CottageBuilding"))
            {
                CYETentItemController MyOtherTent = Building.GetComponentInChildren<CYETentItemController>();
                // If the cottage already has a tent and this one is not attached, this one folds
                // into it: multipliers add, and the smaller counter and larger time are kept.
                // Example: an existing tent at 2.0 with 3 of 5 seconds elapsed, plus an incoming
                // 2.0 with 0 of 5, gives 4.0 with 0 of 5.
                if (MyOtherTent && !ConnectedBuilding)
                {
                    MyOtherTent.RecrutationSpeedMultiplier += RecrutationSpeedMultiplier;
                    MyOtherTent.OperatingCounter = Mathf.Min(MyOtherTent.OperatingCounter, OperatingCounter);
                    MyOtherTent.OperatingTime = Mathf.Max(MyOtherTent.OperatingTime, OperatingTime);

                    Destroy(gameObject);
                    return;
                }
                else if (!ConnectedBuilding)
                {
                    // Otherwise the tent attaches to the cottage and connects to it.
                    transform.SetParent(Building.transform);

                    ConnectedBuilding = Building.gameObject;
                }
            }

        }
        else
        {
            List<CYEItem> having_items = CYEWorldController.Get().GetItemsAt(gameObject.transform.position);
            if (having_items != null)
            {
                foreach (CYEItem MyOtherItem in having_items)
                {
                    if (MyOtherItem && MyOtherItem.gameObject == gameObject)
                    {
                        continue;
                    }
                    CYETentItemController MyOtherTent = MyOtherItem.GetComponent<CYETentItemController>();
                    // Merges the same way into another tent item at this position, provided that
                    // one has not already merged away.
                    if (MyOtherTent && !MyOtherTent.MergedAway)
                    {
                        MergedAway = true;
                        MyOtherTent.RecrutationSpeedMultiplier += RecrutationSpeedMultiplier;
                        MyOtherTent.OperatingCounter = Mathf.Min(MyOtherTent.OperatingCounter, OperatingCounter);
                        MyOtherTent.OperatingTime = Mathf.Max(MyOtherTent.OperatingTime, OperatingTime);

                        Destroy(gameObject);
                        return;
                    }
                }
            }
        }

        // The effect is created on the first Update that gets this far, then kept.
        if (TentItemEffect && !TentItemEffectObject)
        {
            TentItemEffectObject = Instantiate(TentItemEffect, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
            TentItemEffectObject.transform.parent = gameObject.transform;
        }

        OperatingCounter += Time.deltaTime;

        if (OperatingCounter < OperatingTime)
        {
            if (ConnectedBuilding)
            {
                ConnectedBuilding.GetComponent<CYESpawnBuilding>().SpawnMultByTentItem = RecrutationSpeedMultiplier;
            }

            // Freezing applies only when exactly one squad stands on the tile.
            List<CYESquadController> NearSquads = CYEWorldController.Get().GetSquadAt(gameObject.transform.position, false);
            if (NearSquads != null && NearSquads.Count == 1 && SquadFreezing)
            {
                NearSquads[0].NotifyUnderBlocking();
            }
        }
        else
        {
            if (ConnectedBuilding)
            {
                // Once time is up, the building's spawn multiplier goes back to 1 before the
                // removal below.
                ConnectedBuilding.GetComponent<CYESpawnBuilding>().SpawnMultByTentItem = 1.0f;
            }
        }

        UpdateVis();

        CYEBuildingController CottageBuilding = null;

        if (ConnectedBuilding)
        {
            CottageBuilding = ConnectedBuilding.GetComponent<CYEBuildingController>();
        }


        // Ends when time runs out or the building's owner differs from its tile's player. A
        // spawned building is destroyed with the tent inside it; otherwise only the tent goes.
        if (OperatingCounter >= OperatingTime || (CottageBuilding && CottageBuilding.OwnerPlayer != CottageBuilding.Tile.Player))
        {
            if (BuildingObjectPrefab && ConnectedBuilding)
            {
                Destroy(ConnectedBuilding);
            }
            else
            {
                Destroy(gameObject);
            }
            return;
        }
    }

    //---------------------------------------------------------------------

    void UpdateVis()
    {
        UpdateTextElements();
    }

    void LateUpdate()
    {
        if (MyItem)
        {
            transform.position = MyItem.StartPos;
        }
    }

    void UpdateTextElements()
    {
        TextElements = gameObject.GetComponentsInChildren<TextMesh>();

        foreach (TextMesh TextElement in TextElements)
        {
            if (TextElement.name.Contains("DebugText"))
            {
                continue;
            }

            if (TextElement.name.Equals("CountText"))
            {
                // Remaining seconds rounded up: 5 seconds with 1.5 elapsed shows 4.
                TextElement.text = Mathf.CeilToInt(OperatingTime - OperatingCounter).ToString();
            }
            else if (TextElement.name.Equals("TypeText"))
            {
                TextElement.text = string.Empty;
            }
        }
    }
}
