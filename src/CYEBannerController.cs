/*
 * Shows or hides a banner by enabling or disabling every Renderer under VisualPartsObject; when
 * that object is unassigned, SetVisible does nothing.
 */
using UnityEngine;

public class CYEBannerController : MonoBehaviour
{
    public GameObject VisualPartsObject = null;
    public GameObject SymbolObject = null;

    public void SetVisible(bool visible)
    {
        if (VisualPartsObject)
        {
            Renderer[] renderers = VisualPartsObject.GetComponentsInChildren<Renderer>();

            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = visible;
            }
        }
    }
}
