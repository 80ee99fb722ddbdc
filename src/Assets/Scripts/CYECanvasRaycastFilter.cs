/*
 * Accepts a UI raycast when the object has no Collider2D, when its collider contains the point, or
 * when Physics2D.OverlapPoint reports this collider there.
 */
using UnityEngine;
using UnityEngine.UI;

public class CYECanvasRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
{
    private Collider2D collider2D;
    
    public void Awake()
    {
        collider2D = GetComponent<Collider2D>();
    }
    
    public bool IsRaycastLocationValid(Vector2 screenPosition, Camera raycastEventCamera)
    {
        if (collider2D == null)
        {
            return true;
        }

        return collider2D.OverlapPoint(screenPosition) || collider2D == Physics2D.OverlapPoint(screenPosition);
    }
}
