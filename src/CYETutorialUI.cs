/*
 * Shows multi-chunk tutorial sets on an in-game panel and pauses the game while it is open. Start
 * gathers every loaded CYETutorialSet asset. ShowNewTutorial finds a set by TutorialSetID and, if
 * it has not been shown, calls LoadTutorialChunk for chunk 0. That call fills header, image and
 * text, toggles the chunk's listed objects, and swaps the Next and OK buttons depending on whether
 * chunks follow. OnNextClick advances the index; when no chunk is left it closes the panel,
 * restores the game panel and resets Time.timeScale to the configured game speed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class CYETutorialUI : MonoBehaviour
{

    //Current tutorial
    [HideInInspector]
    public CYETutorialSet CurrentTutorialSet;

    //Current chunk of tutorial
    //Info: for huge tutorial texts you can split description on some chunks
    private int CurrentTutorialChunkId = 0;

    /// <summary>
    /// Filled in Start from Resources.FindObjectsOfTypeAll, which also returns loaded assets
    /// outside the scene; ShowNewTutorial reads it and so must not run before Start.
    /// </summary>
    private CYETutorialSet[] Tutorials;

    //UI elements
    private Text HeaderText;
    private Text ContentText;
    private Image TutorialImage;
    private GameObject OKButton;
    private GameObject NextButton;
    private GameObject TutorialPanel;
    private GameObject SimplePanel;

    private static CYETutorialUI m_Instance = null;
    /// <summary>
    /// The first call that finds an instance caches it; until one exists, each call searches again
    /// and returns null.
    /// </summary>
    public static CYETutorialUI Get()
    {
        if (m_Instance == null)
        {
            m_Instance = (CYETutorialUI)FindObjectOfType(typeof(CYETutorialUI));
        }
        return m_Instance;
    }

    // Use this for initialization
    void Awake()
    {
        // Awake requires this exact child hierarchy; a missing name makes FindChild return null
        // and the chained .gameObject or GetComponent call throws.
        TutorialPanel = transform.FindChild("TutorialPanel").gameObject;
        SimplePanel = TutorialPanel.transform.FindChild("SimplePanel").gameObject;
        HeaderText = SimplePanel.transform.FindChild("HeaderText").GetComponent<Text>();
        ContentText = SimplePanel.transform.FindChild("ContentText").GetComponent<Text>();
        TutorialImage = SimplePanel.transform.FindChild("TutorialImage").GetComponent<Image>();
        OKButton = SimplePanel.transform.FindChild("OKButton").gameObject;
        NextButton = SimplePanel.transform.FindChild("NextButton").gameObject;
    }

    void Start()
    {
        Tutorials = Resources.FindObjectsOfTypeAll(typeof(CYETutorialSet)) as CYETutorialSet[];
        CurrentTutorialChunkId = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (TutorialPanel && TutorialPanel.GetActive())
        {
            // Reapplied every frame while the panel is open, overriding any other change to
            // timeScale; OnNextClick restores the configured speed on close.
            Time.timeScale = 0.0f;
        }
    }

    public void OnNextClick()
    {
        if (TutorialPanel == null)
        {
            return;
        }

        if (TutorialPanel.GetActive() == false)
        {
            return;
        }

        // Example: for a set of 3 chunks, clicks load chunks 1 and 2; the next click asks for 3,
        // LoadTutorialChunk returns false, and the panel closes with the index back at 0.
        CurrentTutorialChunkId += 1;
        if (LoadTutorialChunk(CurrentTutorialSet, CurrentTutorialChunkId) == false)
        {
            TutorialPanel.SetActive(false);
            CYEIngameUI.Get().SetGamePanelActive(true);

            Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
            CurrentTutorialChunkId = 0;
        }
    }

    public bool ShowNewTutorial(string tutorial)
    {
        bool result = false;

        // After these two checks CurrentTutorialSet is null whatever its earlier value, so the
        // found set is loaded from chunk 0.
        if (CYETutorialUI.Get() && CYETutorialUI.Get().TutorialPanel && CYETutorialUI.Get().TutorialPanel.GetActive() == false)
        {
            CurrentTutorialSet = null; //prevent to have working tutorial to show
        }

        if (CurrentTutorialSet)
        {
            CurrentTutorialSet = null; //prevent to have working tutorial to show
        }

        // An empty id or no loaded sets gives false. Only the first set with a matching
        // TutorialSetID is considered, and one marked WasShow also gives false.
        if (Tutorials.Length > 0 && tutorial.Length > 0)
        {
            int i = 0;
            for (; i < Tutorials.Length; i++)
            {
                if (Tutorials[i].TutorialSetID == tutorial)
                {
                    if (Tutorials[i].WasShow == false)
                    {
                        result = CurrentTutorialSet == Tutorials[i] || LoadTutorialChunk(Tutorials[i], 0);
                    }

                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Stores the set and index before validating them, so a null set or out-of-range id leaves
    /// CurrentTutorialSet null and returns false. A valid chunk returns true even when its empty
    /// text leaves the panel closed.
    /// </summary>
    public bool LoadTutorialChunk(CYETutorialSet newTutorial, int id)
    {
        CurrentTutorialSet = newTutorial;
        CurrentTutorialChunkId = id;

        if (CurrentTutorialChunkId == 0)
        {
            if (NextButton)
            {
                NextButton.SetActive(false);
            }

            if (OKButton)
            {
                OKButton.SetActive(true);
            }
        }

        if (CurrentTutorialSet && id < CurrentTutorialSet.Content.Count)
        {
            // Example: with 3 chunks, ids 0 and 1 show Next and id 2 shows OK.
            if (CurrentTutorialChunkId >= CurrentTutorialSet.Content.Count - 1) //last tutorial, according of content count is greater on one than chunk
            {
                if (NextButton)
                {
                    NextButton.SetActive(false);
                }

                if (OKButton)
                {
                    OKButton.SetActive(true);
                }
            }
            else //it isn't last, is has next chunk
            {
                if (NextButton)
                {
                    NextButton.SetActive(true);
                }

                if (OKButton)
                {
                    OKButton.SetActive(false);
                }
            }

            CYETutorialChunk newChunk = CurrentTutorialSet.Content[id];
            // Only a chunk with both header and description opens the panel and hides the game
            // panel; otherwise its object lists and texts still apply to the panel's current
            // state.
            if (newChunk.Header != string.Empty && newChunk.Description != string.Empty) //tutorial doesn't empty, so must be show
            {
                CYEIngameUI.Get().SetGamePanelActive(false);

                if (TutorialPanel)
                {
                    TutorialPanel.SetActive(true);
                }
            }

            //hide all stuff
            foreach (var OHider in newChunk.ObjectsToHide)
            {
                if (OHider)
                {
                    if (OHider.GetComponent<CYEActivationAnimation>())
                    {
                        OHider.GetComponent<CYEActivationAnimation>().SetNewActivationState(false);
                    }
                    else
                    {
                        OHider.gameObject.SetActive(false);
                    }
                }
            }

            //show all stuff
            foreach (var OShower in newChunk.ObjectsToShow)
            {
                if (OShower)
                {
                    if (OShower.GetComponent<CYEActivationAnimation>())
                    {
                        OShower.GetComponent<CYEActivationAnimation>().SetNewActivationState(true);
                    }
                    else
                    {
                        OShower.gameObject.SetActive(true);
                    }
                }
            }

            //fill header text
            if (HeaderText && newChunk.Header != string.Empty)
            {
                HeaderText.text = newChunk.Header;
            }
            // The header carries over from the previous chunk unless replaced. The backward search
            // runs only while it is still empty and takes the nearest earlier non-empty header.
            if (HeaderText && HeaderText.text == string.Empty) //find header text, which was not empty
            {
                for (int b = CurrentTutorialChunkId; b >= 0; b--)
                {
                    if (CurrentTutorialSet.Content[b].Header != string.Empty)
                    {
                        HeaderText.text = CurrentTutorialSet.Content[b].Header;
                        break;
                    }
                }
            }

            if (ContentText)
            {
                ContentText.text = string.Empty;
            }

            //fill image
            if (TutorialImage)
            {
                TutorialImage.sprite = newChunk.ImageSprite;
                TutorialImage.gameObject.SetActive(TutorialImage.sprite != null); //don't show quad without image
            }

            //fill stuff
            if (ContentText)
            {
                // Regex.Unescape turns escape sequences written in the asset, such as \n, into
                // real characters.
                ContentText.text += Regex.Unescape(newChunk.Description);
            }

            return true;
        }

        CurrentTutorialSet = null;
        return false;
    }
}
