/*
 * Each LateUpdate, places the main camera at the world controller's camera position, or at the
 * story map's when one exists, adjusted so the image lines up with screen pixels for the current
 * Multiplier. It removes itself when a main menu is present or no world controller exists. It
 * skips frames while CYECameraShake is shaking, so the shake offset is not overwritten.
 */
using UnityEngine;

public class CYECameraPositionFixer : MonoBehaviour
{
    private CYECameraShake CameraShake;
	private void LateUpdate () {
        if (CYEMainMenuUI.Get())
        {
            Destroy(this);
            return;
        }
        if (CYEWorldController.Get() == null)
        {
            Destroy(this);
            return;
        }
        if (CYEWorldController.Get().MainCamera == null)
            return;
        // The shake component is looked up lazily and cached once found.
        if (!CameraShake)
        {
            CameraShake = CYEWorldController.Get().MainCamera.gameObject.GetComponent<CYECameraShake>();
        }
        if (CameraShake)
        {
            if (CameraShake.IsDuringShake())
                return;
        }
        Vector3 FinalPosition = CYEWorldController.Get().CurrentCameraPosition;

        if (CYEWorldController.Get().StoryMapController)
        {
            CYEStoryMapController StoryMap = CYEWorldController.Get().StoryMapController;
            FinalPosition = StoryMap.CurrentCameraPosition;
            // Pixels per world unit is 50 × Multiplier. Example with Multiplier 3.5: 175 per unit,
            // so x = 1.234 rounds to 216/175 ≈ 1.2343, and then 0.0175 is added.
            float RenderPixelsPerUnit = 100f / (2f / CYEWorldController.Get().MainCamera.Multiplier);
            FinalPosition.x = Mathf.Round(FinalPosition.x * RenderPixelsPerUnit) / RenderPixelsPerUnit + (5f * CYEWorldController.Get().MainCamera.Multiplier/1000f);
            FinalPosition.y = Mathf.Round(FinalPosition.y * RenderPixelsPerUnit) / RenderPixelsPerUnit + (5f * CYEWorldController.Get().MainCamera.Multiplier/1000f);
        }else{
            // Exact float matches pick a fixed nudge for the whole and half-step scales; any other
            // Multiplier, such as a zoom blend or the zoomed-in value, falls through to pixel
            // snapping.
            if (CYEWorldController.Get().MainCamera.Multiplier == 1f)
            {
                //DO NOTHING
            }
            else if (CYEWorldController.Get().MainCamera.Multiplier == 1.5f)
            {
                FinalPosition.x += 0.01f;
                FinalPosition.y += 0.01f;
            }
            else if (CYEWorldController.Get().MainCamera.Multiplier == 2f)
            {
                FinalPosition.x += 0.01f;
                FinalPosition.y += 0.01f;
            }
            else if (CYEWorldController.Get().MainCamera.Multiplier == 2.5f)
            {
                FinalPosition.x += 0.015f;
                FinalPosition.y += 0.015f;
            }
            else
            {
                float RenderPixelsPerUnit = 100f / (2f / CYEWorldController.Get().MainCamera.Multiplier);
                FinalPosition.x = Mathf.Round(FinalPosition.x * RenderPixelsPerUnit) / RenderPixelsPerUnit + (5f * CYEWorldController.Get().MainCamera.Multiplier/1000f);
                FinalPosition.y = Mathf.Round(FinalPosition.y * RenderPixelsPerUnit) / RenderPixelsPerUnit + (5f * CYEWorldController.Get().MainCamera.Multiplier/1000f);
            }
        }
        Camera.main.transform.position = FinalPosition;
    }
}
