/*
 * Drives a grass wave across the map. Start gives each non-neutral tile that has grass renderers a
 * position value from 0 to 1, taken from a blend of its X and Y place within the world bounds.
 * LateUpdate switches between two timed phases and, about every 0.1 s, eases each tile's
 * GrassAnimationDelta toward that tile's distance from a moving wave front. It also starts the
 * tile's grass sprite animators when the front is close.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEGrassAnimation : MonoBehaviour
{
    float GrassAnimationTimer = 0;
    public float GrassAnimationInterval = 4.0f;
    public float GrassIdleAnimationInterval = 8.0f;

    public float XToYRatio = 0.5f;
    public float AnimationSpeed = 0.5f;
    float GrassWaveAnimationTimer = 0;

    List<GrassAnimSet> AllGrassAnimSets = new List<GrassAnimSet>();

    bool IsGrassAnimation = true;

    static CYEGrassAnimation m_Instance = null;
    /// <summary>
    /// Returns the scene's instance. Failing that, it adds one to the object named "Tiles" and
    /// disables it, so its Start and LateUpdate do not run until it is enabled. It returns null if
    /// neither exists.
    /// </summary>
    public static CYEGrassAnimation Get()
    {
        if (m_Instance == null)
        {
            m_Instance = (CYEGrassAnimation)FindObjectOfType(typeof(CYEGrassAnimation));
        }
        if (m_Instance == null)
        {
            GameObject GO = GameObject.Find("Tiles");

            if (GO)
            {
                m_Instance = (CYEGrassAnimation)GO.AddComponent(typeof(CYEGrassAnimation));

                m_Instance.enabled = false;
            }
        }
        return m_Instance;
    }

    // Use this for initialization
    void Start()
    {
        XToYRatio = Mathf.Clamp(XToYRatio, 0.0f, 1.0f);
        AllGrassAnimSets.Clear();

        foreach (CYETileController Tile in CYEWorldController.Get().AllTiles)
        {
            if (Tile.GrassRenderers.Count <= 0)
            {
                continue;
            }
            if (Tile.Player == CYE_PLAYER.NEUTRAL)
            {
                continue;
            }
            GrassAnimSet NewGrassSet = new GrassAnimSet();
            NewGrassSet.GrassTile = Tile;

            float PosXRatio = (Tile.transform.position.x - CYEWorldController.Get().GlobalBounds.min.x) / CYEWorldController.Get().GlobalBounds.size.x;
            float PosYRatio = (Tile.transform.position.y - CYEWorldController.Get().GlobalBounds.min.y) / CYEWorldController.Get().GlobalBounds.size.y;

            // X is weighted by XToYRatio and Y by the rest: at ratio 0.5, a tile 20% across and
            // 60% up gets 0.4.
            NewGrassSet.PosValue = PosXRatio * XToYRatio + PosYRatio * (1.0f - XToYRatio);
            AllGrassAnimSets.Add(NewGrassSet);
        }
    }

    float refreshDelay = -1.0f;


    // Update is called once per frame
    void LateUpdate()
    {
        GrassAnimationTimer += Time.deltaTime;

        if (IsGrassAnimation)
        {
            // While IsGrassAnimation is true, the timer runs to GrassIdleAnimationInterval before
            // the flag flips; otherwise it runs to GrassAnimationInterval. Subtracting the
            // interval keeps any overshoot.
            if (GrassAnimationTimer > GrassIdleAnimationInterval)
            {
                GrassAnimationTimer -= GrassIdleAnimationInterval;

                IsGrassAnimation = !IsGrassAnimation;
            }
        }
        else
        {
            if (GrassAnimationTimer > GrassAnimationInterval)
            {
                GrassAnimationTimer -= GrassAnimationInterval;

                IsGrassAnimation = !IsGrassAnimation;
            }
        }

        GrassWaveAnimationTimer += Time.deltaTime * 0.25f;

        if (GrassWaveAnimationTimer > 1.0f)
        {
            GrassWaveAnimationTimer -= 1.0f;
        }

        // The first frame picks a random delay below 0.1 s and refreshes at once. Later frames
        // refresh only after 0.1 s has built up, so the tile loop runs about ten times a second.
        if(refreshDelay == -1.0f)
        {
            refreshDelay = 0.1f * Random.value;
        }
        else
        {
            refreshDelay += Time.deltaTime;

            if (refreshDelay <= 0.1f)
            {
                return;
            }

            refreshDelay -= 0.1f;
        }

        for (int i = 0; i < AllGrassAnimSets.Count; i++)
        {
            GrassAnimSet GrassSet = AllGrassAnimSets[i];

            if (GrassSet == null)
            {
                continue;
            }
            if (!GrassSet.GrassTile)
            {
                continue;
            }


            CYETileController Tile = GrassSet.GrassTile;

            // The wave front is timer / GrassAnimationInterval: with interval 4 and timer 1.6 it
            // sits at 0.4, so the tile above gets 0 and its animators start once the front is
            // within 0.1.
            float PosValue = Mathf.Abs(GrassAnimationTimer / GrassAnimationInterval - GrassSet.PosValue);


            // Eases toward the distance during the active phase and toward 0 otherwise.
            Tile.GrassAnimationDelta = Mathf.Lerp(Tile.GrassAnimationDelta, (IsGrassAnimation ? PosValue : 0.0f), Time.deltaTime);


            for (int j = Tile.GrassSpriteAnimatiors.Count - 1; j >= 0; j--)
            {
                CYESpriteAnimator Animator = Tile.GrassSpriteAnimatiors[j];
                if (Animator)
                {
                    // Animators that are already playing are not restarted.
                    if (PosValue <= 0.1f && !Animator.isPlaying)
                    {
                        if (!Animator.enabled)
                        {
                            Animator.enabled = true;
                        }
                        Animator.StartAnimation();
                        Animator.AnimationSpeed = AnimationSpeed;
                    }
                }
            }
        }
    }

    class GrassAnimSet
    {
        public CYETileController GrassTile = null;
        public float PosValue = 0.0f;
    }
}
