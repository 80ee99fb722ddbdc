/*
 * Leaves a fading trail of sprite copies behind a tracked object. While the target is active,
 * LateUpdate spawns a ghost every SpawnNewGhostInterval seconds, up to MaxGhosts at once, copying
 * the target's sprite, pose, sort order and colour. Each frame every ghost ages, fades from its
 * stored colour to transparent over GhostLifeTime, and is destroyed once it is fully aged. At
 * start the component re-parents itself to the world controller's parent. It destroys itself once
 * the target is gone or inactive and no ghosts remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class CYEGhostObject : MonoBehaviour {

    public GameObject TrackedObject;
    int MaxGhosts = 32;
    public float GhostLifeTime = 1;
    public float SpawnNewGhostInterval = 0.1f;
    float SpawnTimer = 0;
    SpriteRenderer TrackedObjectSpriteRenderer;
    Vector3 PrevTrackedObjectPosition;

    public class GhostSet
    {
        public GameObject MyObject;
        public float LifeTimeCounter = 0;
        public Color DefaultColor = Color.white;
    }
    
    List<GhostSet> Ghosts = new List<GhostSet>();

	void Awake () {
        // TrackedObject must be assigned before Awake, and the sprite renderer reference is cached
        // once here and never refreshed.
        TrackedObjectSpriteRenderer = TrackedObject.GetComponent<SpriteRenderer>();
    }

    void Start () {
        transform.parent = CYEWorldController.Get().transform.parent;
    }

    void LateUpdate () {

		SpawnTimer += Time.deltaTime;
        if (SpawnTimer > SpawnNewGhostInterval)
        {
            // Subtracting instead of zeroing carries leftover time into the next interval, so the
            // spawn rate stays steady over uneven frames; still, at most one ghost spawns per
            // frame.
            SpawnTimer -= SpawnNewGhostInterval;
            if (TrackedObject && TrackedObject.activeInHierarchy && Ghosts.Count < MaxGhosts)
            {
                if (TrackedObjectSpriteRenderer) {
                    GameObject GhostObject = new GameObject("Ghost");
                    GhostObject.transform.parent = gameObject.transform;
                    GhostObject.transform.position = TrackedObject.transform.position;
                    GhostObject.transform.rotation = TrackedObject.transform.rotation;
                    SpriteRenderer GhostSpriteRenderer = GhostObject.AddComponent<SpriteRenderer>();
                    GhostSpriteRenderer.sprite = TrackedObjectSpriteRenderer.sprite;
                    GhostSpriteRenderer.sortingOrder = TrackedObjectSpriteRenderer.sortingOrder;
                    GhostSpriteRenderer.useLightProbes = true;
                    GhostSpriteRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
                    CYEWorldController.Get().SetNewMaterial(GhostSpriteRenderer, CYEMainConfig.Get().GameplaySettings.OurDefaultMaterial);
                    GhostSet Set = new GhostSet();
                    Set.MyObject = GhostObject;
                    Set.DefaultColor = TrackedObjectSpriteRenderer.color;
                    Ghosts.Add(Set);
                }
            }
        }

        
        for (int i = Ghosts.Count - 1; i >= 0; i --)
        {
            GhostSet Set = Ghosts[i];
            float DeltaTimeMult = 1;
            // If the target moved less than 0.05 units since last frame, ghosts age faster: a
            // delta of 0 gives 1 + 3 = 4, and a delta of 0.04 gives 1 + (0.46 / 0.5) * 3 = 3.76. A
            // moving target leaves the rate at 1, and with no sprite renderer the rate is 2.
            if (TrackedObjectSpriteRenderer) {
                float Delta = (PrevTrackedObjectPosition - TrackedObjectSpriteRenderer.transform.position).magnitude;
                if (Delta < .05f)
                    DeltaTimeMult = 1 + (((.5f - Delta) / .5f) * 3);
            }
            else
                DeltaTimeMult *= 2;
            Set.LifeTimeCounter = Mathf.Clamp(Set.LifeTimeCounter + (Time.deltaTime * DeltaTimeMult), 0, GhostLifeTime);
            // Ghosts whose object was destroyed elsewhere are dropped too; walking the list
            // backwards keeps RemoveAt from skipping entries.
            if (Set.LifeTimeCounter >= GhostLifeTime || !Set.MyObject)
            {
                Destroy(Set.MyObject);
                Ghosts.RemoveAt(i);
            } else
            {
                float Delta = Set.LifeTimeCounter / GhostLifeTime;
                SpriteRenderer SpriteRend = Set.MyObject.GetComponent<SpriteRenderer>();
                if (TrackedObjectSpriteRenderer)
                {
                    // Only a lower alpha is adopted, so a fading target pulls ghost opacity down
                    // but never back up.
                    if (TrackedObjectSpriteRenderer.color.a < Set.DefaultColor.a)
                        Set.DefaultColor = TrackedObjectSpriteRenderer.color;
                    // Newer ghosts sort closer to the target: with 3 ghosts, index 2 gets the
                    // target's order minus 1 and index 0 gets minus 3.
                    SpriteRend.sortingOrder = TrackedObjectSpriteRenderer.sortingOrder - (Ghosts.Count - i);
                }
                SpriteRend.color = Color.Lerp(
                        Set.DefaultColor,
                        new Color(Set.DefaultColor.r, Set.DefaultColor.g, Set.DefaultColor.b, 0),
                        Delta);
            }
        }

        if (!TrackedObject || !TrackedObject.activeInHierarchy)
        {
            if (Ghosts.Count <= 0)
            {
                Destroy(this.gameObject);
            }
        }

        if (TrackedObject && TrackedObject.activeInHierarchy)
            PrevTrackedObjectPosition = TrackedObject.transform.position;

    }
}
