/*
 * Fades a full-screen background image in over FadingTime seconds of unscaled time and brings
 * loading text in over the last quarter of that fade. It then loads the queued scene, by name or
 * by build index, through PhotonNetwork when the request was flagged as networked. FateToScene
 * queues a target and hides the current main menu panel. While a target is set, LateUpdate
 * advances the fade each frame; with none set, it resets the timer and hides both visuals.
 * IsFading reports whether any part of the fade is still showing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CYELoadingScreenUI : MonoBehaviour {
    
    /// <summary>
    /// Seconds of unscaled time since the current fade began; zero while idle.
    /// </summary>
    private float FadeTimer = 0.0f;
    
    string FadeToSceneString = string.Empty;
    /// <summary>
    /// -1 means no index target, and any index from 0 upward is a valid target.
    /// </summary>
    int FadeToSceneID = -1;
    public float FadingTime = 1.5f;
    
    public Image BackgroundImage;
    
    public GameObject LoadingTextParent;
    /// <summary>
    /// Cached on first use as the first active Text found under LoadingTextParent.
    /// </summary>
    Text LoadingText;

    bool NetworkScene = false;

    static CYELoadingScreenUI m_Instance = null;
    public static CYELoadingScreenUI Get() {
        
        // Looks the instance up once and then reuses it; the result stays null if no such
        // component exists in the scene.
        if (m_Instance == null) { m_Instance = (CYELoadingScreenUI)FindObjectOfType(typeof(CYELoadingScreenUI)); }
        return m_Instance;
    }

    // Use this for initialization
    void Awake () {
        FadeToSceneString = string.Empty;
        FadeToSceneID = -1;
        FadeTimer = 0.0f;
    }
    
    // Update is called once per frame
    void LateUpdate () {

        if (FadeToSceneString != string.Empty || FadeToSceneID >= 0) {

            if (FadeTimer <= FadingTime) {

                // Unscaled time keeps the fade at full speed even though HideCurrentPanel drops
                // Time.timeScale to 0.25.
                FadeTimer += Time.unscaledDeltaTime;

                float F = Mathf.Clamp( FadeTimer / FadingTime, 0.0f, 1.0f);

                if (BackgroundImage) {
                    BackgroundImage.gameObject.SetActive(true);
                    Color C = BackgroundImage.color;
                    C.a = F;
                    BackgroundImage.color = C;
                }

                if (F > 0.75f) {
                    // Remaps the last quarter of the fade to a 0..1 text alpha, e.g. F = 0.9 gives
                    // (0.9 - 0.75) / 0.25 = 0.6.
                    F = Mathf.Clamp((F - 0.75f) / (1.0f - 0.75f), 0.0f, 1.0f);

                    if (LoadingTextParent && !LoadingTextParent.GetActive()) {
                        LoadingTextParent.SetActive(true);
                    }

                    if (!LoadingText && LoadingTextParent) {

                        Text[] TextMeshes = LoadingTextParent.GetComponentsInChildren<Text>(true);

                        if (TextMeshes != null) {
                            for (int I = 0; I < TextMeshes.Length; ++I) {

                                Text T = TextMeshes[I];

                                if (T) {

                                    // Only the first active Text is kept; inactive ones and any
                                    // active ones after it get alpha 0 so they stay invisible.
                                    if ((T.gameObject.GetActive()) && (!LoadingText)) {
                                        LoadingText = T;
                                    } else {
                                        Color C = T.color;
                                        C.a = 0.0f;
                                        T.color = C;
                                    }
                                }
                            }
                        }
                    }

                    if (LoadingText) {
                        if (!LoadingText.gameObject.GetActive()) {
                            LoadingText.gameObject.SetActive(true);
                        }

                        Color C = LoadingText.color;
                        C.a = F;
                        LoadingText.color = C;
                    }
                }

            } else {

                // The name target is checked first, so if both targets are set the index is only
                // reached on a later frame, once the name has been cleared.
                if (FadeToSceneString != string.Empty) {
                    Debug.Log("Loading Scene Name: " + FadeToSceneString);

                    if (NetworkScene) {
                        PhotonNetwork.LoadLevel(FadeToSceneString);
                    } else {
                        
                        try {
                            Application.LoadLevel(FadeToSceneString);

                        } catch (System.Exception E) {
                            Debug.Log(E);
                            Application.LoadLevel(CYEMainConfig.Get().MainMenuSceneName);
                        }
                    }

                    FadeToSceneString = string.Empty;
                    return;
                }

                if (FadeToSceneID >= 0) {
                    Debug.Log("Loading Scene ID: " + FadeToSceneID);

                    if (NetworkScene) {
                        PhotonNetwork.LoadLevel(FadeToSceneID);
                    } else {
                        
                        try {
                            Application.LoadLevel(FadeToSceneID);

                        } catch (System.Exception E) {
                            Debug.Log(E);
                            Application.LoadLevel(CYEMainConfig.Get().MainMenuSceneName);
                        }
                    }

                    FadeToSceneID = -1;
                    return;
                }
            }

        } else {

            // With no target, the timer resets so the next request starts its fade from zero.
            FadeTimer = 0.0f;

            if (LoadingTextParent) {
                LoadingTextParent.SetActive(false);
            }

            if (BackgroundImage) {
                BackgroundImage.gameObject.SetActive(false);
            }
        }
    }

    public bool IsFading() {
        if ((LoadingText) &&
            (LoadingText.isActiveAndEnabled) &&
            (LoadingTextParent) &&
            (LoadingTextParent.GetActive())) {
            return true;
        }

        if ((BackgroundImage) &&
            (BackgroundImage.isActiveAndEnabled)) {
            return true;
        }

        // A running timer still counts as fading even when both visuals are already hidden.
        if (FadeTimer > 0.0f) {
            return true;
        }

        return false;
    }

    void HideCurrentPanel() {
        if ((CYEMainMenuUI.Get()) &&
            (CYEMainMenuUI.Get().CurrentPanel)) {
            Animator A = CYEMainMenuUI.Get().CurrentPanel.GetComponent<Animator>();
            if (A) {
                // Puts the panel animator on scaled time so the 0.25 timeScale slows its hide
                // animation; timeScale is not restored here.
                A.updateMode = AnimatorUpdateMode.Normal;
                Time.timeScale = 0.25f;
            }

            CYEMainMenuUI.Get().HideCurrentPanel();
        }
    }

    public void FateToScene(string sceneName, bool network = false) {

        // The panel is only hidden when no name is pending. A repeat call replaces the target
        // without restarting the timer, and an empty name still hides the panel but queues
        // nothing.
        if (FadeToSceneString == string.Empty) {
            Debug.Log("FateToScene Name: " + sceneName);
            HideCurrentPanel();
        }

        if (sceneName != string.Empty) {
            gameObject.SetActive(true);
            FadeToSceneString = sceneName;
            NetworkScene = network;
        }
    }

    public void FateToScene(int sceneID, bool network = false) {

        // Same rules as the name overload: a negative ID queues nothing but can still hide the
        // panel.
        if (FadeToSceneID < 0) {
            Debug.Log("FateToScene ID: " + sceneID);
            HideCurrentPanel();
        }

        if (sceneID >= 0) {
            gameObject.SetActive(true);
            FadeToSceneID = sceneID;
            NetworkScene = network;
        }
    }
}
