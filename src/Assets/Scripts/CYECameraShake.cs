/*
 * Jitters this object around a rest position with a radius that drops by Decay every frame, and
 * restores the rest position when it reaches zero. IsDuringShake lets other code hold off moving
 * it in the meantime.
 */
using UnityEngine;

public class CYECameraShake : MonoBehaviour {
    public float Intensity = 0.3f;
    public float Decay = 0.002f;

    private float CurrentIntensity;
    private Vector3 OriginalPosition;
    void Start () {
        
	}
	
	void Update () {
        if (CurrentIntensity > 0)
        {
            gameObject.transform.position = OriginalPosition + Random.insideUnitSphere * CurrentIntensity;
            CurrentIntensity -= Decay;

            if (CurrentIntensity <= 0)
            {
                gameObject.transform.position = OriginalPosition;
            }
        }
	}

    void Shake()
    {
        // Restarting mid-shake keeps the first rest position instead of capturing a jittered one.
        if (CurrentIntensity <= 0)
        {
            OriginalPosition = gameObject.transform.position;
        }
        CurrentIntensity = Intensity;

    }

    public bool IsDuringShake()
    {
        return CurrentIntensity > 0;
    }
}
