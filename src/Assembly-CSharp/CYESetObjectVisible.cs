/*
 * Shows or hides ObjectToControll each frame depending on whether OtherObject is active in the
 * hierarchy. It does this either by toggling the first SpriteRenderer and Image found under it, or
 * by setting the object active or inactive. It destroys its own GameObject when the controlled
 * object is gone. It also does so when OtherObject is missing or inactive and the matching flag is
 * set. The same happens when OtherObject's inventory item shares a NameID with an item in the
 * world controller's AllItems. HideImageWhenObjectIsActive is checked last and overrides the
 * renderer state chosen earlier. OnDisable also hides a list of objects.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CYESetObjectVisible : MonoBehaviour {

    public GameObject ObjectToControll;
    /// <summary>
    /// When true, only the renderer components are toggled and the object stays active; when false,
    /// SetActive is used on ObjectToControll.
    /// </summary>
    public bool JustToggleSpriteRenderer = true;
    /// <summary>
    /// Looked up in Update from ObjectToControll's children, and only while OtherObject exists and
    /// JustToggleSpriteRenderer is set.
    /// </summary>
    SpriteRenderer MySpriteRenderer;
    Image MyImage;

    public bool DestroyIfObjectToControllMissing = true;

    public GameObject OtherObject;
    public bool DestroyIfOtherObjectInvisible;
    public bool DestroyIfOtherObjectMissing;
    public GameObject HideImageWhenObjectIsActive;

    public List<GameObject> ObjectsToHideOnDisable = new List<GameObject>();
    CYEInventoryItemController InventoryItemController;

    void Start ()
    {
    
    }

    void OnDisable()
    {
        foreach (var go in ObjectsToHideOnDisable)
        {
            if (go)
            {
                // Objects with an activation animation are hidden through that component instead
                // of by SetActive.
                if (go.GetComponent<CYEActivationAnimation>())
                {
                    go.GetComponent<CYEActivationAnimation> ().SetNewActivationState(false);
                }
                else
                {
                    go.SetActive(false);
                }
            }
        }
    }

    void Update ()
    {
        // Unity's null check also catches a destroyed object; with the flag off, this component
        // just waits.
        if (!ObjectToControll)
        {
            if (DestroyIfObjectToControllMissing)
            {
                Destroy(gameObject);
            }
            return;
        }
        if (DestroyIfOtherObjectMissing)
        {
            if (!OtherObject)
            {
                Destroy(gameObject);
                return;
            }
        }
        if (OtherObject)
        {
            if (JustToggleSpriteRenderer)
            {
                // The lookups repeat every frame until they find something.
                if (!MySpriteRenderer)
                {
                    MySpriteRenderer = ObjectToControll.GetComponentInChildren<SpriteRenderer>();
                }
                if (!MyImage)
                {
                    MyImage = ObjectToControll.GetComponentInChildren<Image>();
                }
            }
            if (OtherObject.activeInHierarchy)
            {
                // Cached after the first successful lookup; if OtherObject lacks the component,
                // the lookup repeats each frame.
                if (!InventoryItemController)
                {
                    InventoryItemController = OtherObject.GetComponent<CYEInventoryItemController>();
                }
                if (InventoryItemController)
                {
                    if (InventoryItemController.ItemPrefab)
                    {
                        if (CYEWorldController.Get().AllItems.Count > 0)
                        {
                            foreach (var item in CYEWorldController.Get().AllItems)
                            {
                                // A world item whose NameID matches the NameID on OtherObject's
                                // item prefab causes this object to destroy itself.
                                if (item && item.NameID == InventoryItemController.ItemPrefab.GetComponent<CYEItem>().NameID)
                                {
                                    Destroy(this.gameObject);
                                    return;
                                }
                            }
                        }
                    }
                }
                if (JustToggleSpriteRenderer)
                {
                    if (MySpriteRenderer)
                    {
                        if (!MySpriteRenderer.enabled)
                        {
                            MySpriteRenderer.enabled = true;
                        }
                    }
                    if (MyImage)
                    {
                        if (!MyImage.enabled)
                        {
                            MyImage.enabled = true;
                        }
                    }
                }
                else
                {
                    if (!ObjectToControll.GetActive())
                    {
                        ObjectToControll.SetActive (true);
                    }
                }
            }
            else
            {
                // An inactive OtherObject destroys this object only when the flag is set;
                // otherwise the target is hidden.
                if (DestroyIfOtherObjectInvisible)
                {
                    Destroy(this.gameObject);
                    return;
                }
                if (JustToggleSpriteRenderer)
                {
                    if (MySpriteRenderer)
                    {
                        if (MySpriteRenderer.enabled)
                        {
                            MySpriteRenderer.enabled = false;
                        }
                    }
                    if (MyImage)
                    {
                        if (MyImage.enabled)
                        {
                            MyImage.enabled = false;
                        }
                    }
                }
                else
                {
                    if (ObjectToControll.GetActive() == true)
                    {
                        ObjectToControll.SetActive (false);
                    }
                }
            }
        }
        // Runs after the branches above, including when OtherObject is null, so it decides the
        // renderer state for this frame. It only affects renderers that have already been cached.
        if (HideImageWhenObjectIsActive)
        {
            if (HideImageWhenObjectIsActive.GetActive())
            {
                if (MyImage)
                {
                    if (MyImage.enabled == true)
                    {
                        MyImage.enabled = false;
                    }
                }
                if (MySpriteRenderer)
                {
                    if (MySpriteRenderer.enabled == true)
                    {
                        MySpriteRenderer.enabled = false;
                    }
                }
            }
            else
            {
                if (MyImage)
                {
                    if (!MyImage.enabled)
                    {
                        MyImage.enabled = true;
                    }
                }
                if (MySpriteRenderer)
                {
                    if (!MySpriteRenderer.enabled)
                    {
                        MySpriteRenderer.enabled = true;
                    }
                }
            }
        }
    }
}
