/*
 * Destroys its game object at once in Awake when DieOnAwake is set, or else after TimeToDie
 * seconds, fading an optional sprite and text mesh to transparent along the way. Start records
 * their starting alpha values, and Update scales them by one minus the fraction from
 * GetFadeOutDelta.
 */
using UnityEngine;

public class CYEEmoKid : MonoBehaviour {

    public bool DieOnAwake = false;
    public float TimeToDie = 0;
    public SpriteRenderer SpriteRendererToFadeOut;
    float StopwatchOfDeath = 0;
    public TextMesh TextMeshToFadeOut;

    public float PowOfFade = 1.0f;

    float DefaultFadeOutAlpha = 1;
    float DefaultTextFadeOutAlpha = 1;

    void Awake () {
        if (DieOnAwake)
            KillMyself();
    }

    void Start () {

        if (SpriteRendererToFadeOut)
        {
            Color C = SpriteRendererToFadeOut.color;
            DefaultFadeOutAlpha = C.a;
        }

        if (TextMeshToFadeOut) {
            Color C = TextMeshToFadeOut.color;
            DefaultTextFadeOutAlpha = C.a;
        }
	}

    public float GetFadeOutDelta()
    {
        // Returns the elapsed time as a 0 to 1 fraction of TimeToDie; without a positive TimeToDie
        // the result is 0, which means no fade.
        if (TimeToDie > 0)
            return Mathf.Clamp(StopwatchOfDeath / TimeToDie, 0, 1);
        else return 0;
    }
	
	void Update () {

        if (TimeToDie > 0)
        {
            StopwatchOfDeath += Time.deltaTime;

            if (SpriteRendererToFadeOut || TextMeshToFadeOut)
            {
                float FadeOutDelta = GetFadeOutDelta();
                // Exponents above 1 keep the object visible longer before it fades: at half time
                // with PowOfFade 2 the delta is 0.25, leaving 75% of the starting alpha. Values of
                // 1 or less are ignored, which gives a linear fade.
                if (PowOfFade > 1.0f)
                    FadeOutDelta = Mathf.Pow(FadeOutDelta, PowOfFade);
                if (SpriteRendererToFadeOut)
                {
                    Color C = SpriteRendererToFadeOut.color;
                    C.a = DefaultFadeOutAlpha * (1.0f - FadeOutDelta);
                    SpriteRendererToFadeOut.color = C;
                }
                if (TextMeshToFadeOut) {
                    Color C = TextMeshToFadeOut.color;
                    C.a = DefaultTextFadeOutAlpha * (1.0f - FadeOutDelta);
                    TextMeshToFadeOut.color = C;
                }
            }
            if (StopwatchOfDeath >= TimeToDie)
                KillMyself();
        }
	}

    void KillMyself()
    {
        Destroy(this.gameObject);
    }
    void KillMyParentAndMyself()
    {
        if (this.transform.parent)
            Destroy(this.transform.parent.gameObject);
        else
            KillMyself();
    }

}
