/*
 * Moves a sprite toward a target object each frame, keeping its own z, and destroys it on arrival.
 * The target is looked up by its path while it is missing, so the sprite is destroyed on the first
 * frame that has neither a target nor a path, or once the target is gone.
 */
using UnityEngine;

public class CYEEarnedStuffToTopBarAnimation : MonoBehaviour
{
    public SpriteRenderer MySpriteRenderer;
    public float Speed = 10.0f;

    [HideInInspector]
    public string PathToTargetObject = string.Empty;
    [HideInInspector]
    public GameObject TargetObject;

    void Update()
    {
        if (!TargetObject && !string.IsNullOrEmpty(PathToTargetObject))
            TargetObject = GameObject.Find(PathToTargetObject);

        if (!TargetObject)
        {
            Destroy(gameObject);
            return;
        }

        Vector3 target = TargetObject.transform.position;
        // Without the target's z, the equality check below could never be true while the depths
        // differed, and the sprite would never be destroyed on arrival.
        target.z = transform.position.z;
        transform.position = Vector3.MoveTowards(transform.position, target, Speed * Time.deltaTime);
        if (transform.position == target)
            Destroy(gameObject);
    }
}
