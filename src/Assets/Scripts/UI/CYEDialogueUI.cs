/*
 * Runs the in-game dialogue box as a scene singleton. LoadDialogueChunk turns one chunk of a
 * CYEDialogueSet into panel state: it picks the text wrapper, the buttons, the actor, the side,
 * the nameplate, the portrait and the voice-over, and it fills TextForCurrentTextContent. Update
 * then reveals that text a character at a time on unscaled time while Time.timeScale is held at 0,
 * and it shows the continue or confirm button once writing ends. Each click handler first speeds
 * up unfinished writing through FinishWriting, and only a later click moves to the next chunk or
 * skips the dialogue. Leaving the dialogue restores the game panel and the configured game speed.
 * LateUpdate keeps portrait animators, alpha, speech bubbles, the arrow and clamped portrait
 * heights in step with the chunk that is loaded.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake registers the instance and finds all UI pieces by child name under DialoguePanel and
/// SimplePanel. If those children are renamed in the hierarchy, the matching fields stay null.
/// </summary>
public class CYEDialogueUI : MonoBehaviour
{
    /// <summary>
    /// Cached instance. Awake sets it, Get fills it lazily by searching the scene, and
    /// ResetInstance clears it.
    /// </summary>
    private static CYEDialogueUI m_Instance;
    /// <summary>
    /// Once Get decides not to search, this stays false, so later Get calls skip FindObjectOfType.
    /// It becomes true again through ResetInstance, Awake, OnDestroy or OnApplicationQuit.
    /// </summary>
    public static bool CanFindInstance = true; //When destroy singleton, can't find again

    // Niektore komponenty su deaktivatovane z editora (UI -> CYEDialogueActorUI), Nie vsetky, kedze niektore konentry su pouzivane 
    public GameObject GamePanel;
    public GameObject DialoguePanel;

    /// <summary>
    /// Awake instantiates this once. Its CYEDialogueActors supplies the actor list that chunk
    /// ActorIDs are matched against, and its CYESoundPlayer plays the voice-overs.
    /// </summary>
    public GameObject DialogueActorsPrefab;   // prefab pre CYEDialogueActors
    [HideInInspector]
    public CYEDialogueActors DialogueActors = null;
    /// <summary>
    /// Taken from the instantiated actors object. PlayVO does nothing while this is null.
    /// </summary>
    CYESoundPlayer DialogueActorsSoundPlayer = null;

    // Dialog content pre dialogue bez portrait obrazku
    [HideInInspector]
    public CYEDialogueSet CurrentDialogueSet = null;
    [HideInInspector]
    public int CurrentDialogueChunkId = 0;
    Text DialogueContent = null;      // Text zobrazujuci uplny content dialogu v jednom
    Text InstructionContent = null;   // Text zobrazujuci content pre instruction dialog
    /// <summary>
    /// Update writes the partial text into this component. LoadDialogueChunk switches it between
    /// the two Text components, and OnDisable sets it to null, which stops writing until another
    /// chunk is loaded.
    /// </summary>
    Text CurrentTextContent = null;   // Text content pre aktualny dialog (Platny pre oba Typy dialogu)

    // Postupne vypisovanie textu
    int CurrentTextWritingCharID = 0; //Aktualny pozicia char v texte
    /// <summary>
    /// Collects fractional character steps. Each whole unit above 1 makes Update reveal one visible
    /// step of text.
    /// </summary>
    float DialogueTextWritingTimer = 0.0f;
    /// <summary>
    /// Measured in characters per second. At speed 10 with a skip factor of 1, the timer gains 10 ×
    /// deltaTime; at 60 fps that is about 0.167 per frame, so one step comes roughly every 6
    /// frames.
    /// </summary>
    public float DialogueTextWritingSpeed = 10.0f;   // Predvolena rychlost prepisania
    /// <summary>
    /// FinishWriting raises this to 20. A new chunk and OnDisable set it back to 1.
    /// </summary>
    float DialogueTextWritingSpeedBySkip = 1.0f;     // Zmena rychlost vypisu pri stlaceni skip
    /// <summary>
    /// Filled from the chunk statement after unescaping and rich-text presets. A FORCE_STOP chunk
    /// neither clears nor adds to it, so the text of the previous chunk stays on screen.
    /// </summary>
    string TextForCurrentTextContent = string.Empty; // Uplny content pre aktualny text

    // Panel informacii pre dialogy, kde
    GameObject SimplePanel = null;
    GameObject DialogueWrapper = null;     // Wrapper kontrolujuci rendrovanie boxu pre zobrazenie textu dialogu
    GameObject InstructionWrapper = null;  // Wrapper kontrolujuci rendrovanie boxu pre zobrazenie instruction textu dialogu
    /// <summary>
    /// Resolved from the chunk ActorID in LoadDialogueChunk. PlayVO reads it. After the look-ahead
    /// pass for chunk 0, it holds the look-ahead actor.
    /// </summary>
    CYEDialogueActor CurrentActor = null;  // Aktualny actor

    // VO Sound System
    CYESoundObject CurrentVOSoundObject = null;
    /// <summary>
    /// Name of the last voice-over played. While text is still being written, Update replays it
    /// once the previous sound object reference becomes null and the delay has run out.
    /// </summary>
    string LastVoiceOver = string.Empty;
    /// <summary>
    /// Copied from the speaking actor's TimeDelayBetweenVO. It is reset to 0 when chunk 0 loads.
    /// </summary>
    float DelayToPlayNextVOSound = 0.0f;
    /// <summary>
    /// Countdown reduced by unscaled time every frame while the panel is active. A replay is
    /// allowed once it reaches 0 or below.
    /// </summary>
    float CurrentDelayToPlayNextVOSound = 0.0f;

    // Dialog UI Container
    GameObject CurrentTextWrapper = null; // Aktualny Wrapper kontrolujuci rendrovanie boxu pre zobrazenie textu dialogu
    /// <summary>
    /// Moved sideways under the text box: to the left edge (corner 0) or the right edge (corner 2)
    /// of the current wrapper.
    /// </summary>
    GameObject DialogueWrapperArrow = null;

    // UI Panels
    GameObject LeftLabel = null;
    GameObject RightLabel = null;
    Sprite RedLabelSprite = null;
    /// <summary>
    /// Both sprites are read once in Awake, red from the LeftLabel image and blue from the
    /// RightLabel image. Either label can then wear either look according to the actor's Label
    /// colour.
    /// </summary>
    Sprite BlueLabelSprite = null;

    // UI Images
    Sprite LeftImageSprite = null;
    /// <summary>
    /// The sprite the current chunk wants on the right side. It can differ from RightImage.sprite
    /// while a CYESwapImageSprite has not yet swapped, or after SkipCurrentDialogue puts old
    /// sprites back.
    /// </summary>
    Sprite RightImageSprite = null;
    Image LeftImage = null;
    Image RightImage = null;

    /// <summary>
    /// Reused buffer for GetWorldCorners. Unity fills it as bottom-left, top-left, top-right,
    /// bottom-right, so index 0 is the left edge and index 2 is the right edge.
    /// </summary>
    Vector3[] DialogueWrapperCorners = new Vector3[4];
    Color TextColorForRedLabel = Color.white;
    /// <summary>
    /// Stays white when the label has no Text child to copy a colour from.
    /// </summary>
    Color TextColorForBlueLabel = Color.white;

    // Speech Bubble
    GameObject LeftSpeechBubble = null;
    /// <summary>
    /// Each bubble is a child named SpeechBubble under a portrait image. UpdateImageSpriteColor
    /// decides its visibility every frame.
    /// </summary>
    GameObject RightSpeechBubble = null;

    // Animacie obrazkov
    float DefaultYAnchoredPosForImages = 0.0f;
    float LimitedYAnchoredPosForLeftImage = 0.0f;
    /// <summary>
    /// Update computes these from the panel and portrait sizes, and LateUpdate applies them.
    /// </summary>
    float LimitedYAnchoredPosForRightImage = 0.0f;

    // Zoznam aktivnych dialogu
    List<CYEDialogueSet> Dialogues = new List<CYEDialogueSet>();

    // Delay pre spustenie vypisu textu dialogu
    float TimeSinceStart = 0.0f;
    /// <summary>
    /// TimeSinceStart starts counting only from the second Update, because this flag is set at the
    /// end of the first one. Text writing waits until 1 unscaled second has passed.
    /// </summary>
    bool WasFirstUpdate = false;

    // Game Buttons
    public Button SkipButton = null;
    public Button CloseButton = null;
    public Button BuyButton = null;
    /// <summary>
    /// Shown when the text has been fully written. An instruction chunk turns it on, but the
    /// clearing step in LoadDialogueChunk hides it again until Update sees writing finished.
    /// </summary>
    public GameObject IUnderstandButton = null;
    public GameObject ContinueDialogue = null;

    /// <summary>
    /// Returns the cached instance, or searches the scene once when allowed. If no world controller
    /// exists or a main menu is present, it stops further searches by clearing CanFindInstance and
    /// returns null.
    /// </summary>
    public static CYEDialogueUI Get()
    {
        if (CanFindInstance && m_Instance == null)
        {
            //Created only in Game, but don't created in Storymap until open the Dialogue
            if (CYEWorldController.Get() == null || CYEMainMenuUI.Get() != null)
            {
                CanFindInstance = false;
            } else {
                m_Instance = (CYEDialogueUI)FindObjectOfType(typeof(CYEDialogueUI));
            }
        }

        return m_Instance;
    }

    /// <summary>
    /// Clears the cache and allows a fresh search on the next Get.
    /// </summary>
    public static void ResetInstance()
    {
        m_Instance = null;
        CanFindInstance = true;
    }

    /// <summary>
    /// Only re-enables searching. After destruction, Unity's overloaded null check makes m_Instance
    /// compare equal to null, so the next Get searches again.
    /// </summary>
    void OnDestroy()
    {
        CanFindInstance = true;
    }

    void OnApplicationQuit()
    {
        CanFindInstance = true;
    }

    /// <summary>
    /// Each lookup depends on its parent having been found first. DialoguePanel, SimplePanel,
    /// DialogueWrapper, LeftImage and RightImage are used without checks, so those objects must
    /// exist.
    /// </summary>
    void Awake()
    {
        m_Instance = this;
        CanFindInstance = true;

        //To find panel with dialog text
        Transform t = DialoguePanel.transform.FindChild("SimplePanel");
        if (t)
        {
            SimplePanel = t.gameObject;
        }

        t = SimplePanel.transform.FindChild("DialogueWrapper");
        if (t)
        {
            DialogueWrapper = t.gameObject;
        }

        // Dialogue text is the default target until an instruction chunk switches to
        // InstructionWrapper.
        CurrentTextWrapper = DialogueWrapper;

        t = DialogueWrapper.transform.FindChild("DialogueContent");
        if (t)
        {
            DialogueContent = t.GetComponent<Text>();
        }

        CurrentTextContent = DialogueContent;

        t = SimplePanel.transform.FindChild("InstructionWrapper");
        if (t)
        {
            InstructionWrapper = t.gameObject;
            // Hidden at start. LoadDialogueChunk shows it only for INSTR_LEFT and INSTR_RIGHT
            // chunks.
            InstructionWrapper.SetActive(false);

            t = InstructionWrapper.transform.FindChild("InstructionContent");
            if (t)
            {
                InstructionContent = t.GetComponent<Text>();
            }
        }

        t = SimplePanel.transform.FindChild("DialogueWrapperArrow");
        if (t)
        {
            DialogueWrapperArrow = t.gameObject;
        }

        t = SimplePanel.transform.FindChild("LeftLabel");
        if (t)
        {
            LeftLabel = t.gameObject;
            RedLabelSprite = LeftLabel.GetComponent<Image>().sprite;

            // includeInactive is true so the colour can be read from a disabled name text. The
            // first Text found is treated as the name text here and in LoadDialogueChunk.
            Text[] trainersNames = LeftLabel.GetComponentsInChildren<Text>(true);
            if (trainersNames.Length > 0)
            {
                TextColorForRedLabel = trainersNames[0].color;
            }
        }

        t = SimplePanel.transform.FindChild("RightLabel");
        if (t)
        {
            RightLabel = t.gameObject;
            BlueLabelSprite = RightLabel.GetComponent<Image>().sprite;

            Text[] trainersNames = RightLabel.GetComponentsInChildren<Text>(true);
            if (trainersNames.Length > 0)
            {
                TextColorForBlueLabel = trainersNames[0].color;
            }
        }

        t = SimplePanel.transform.FindChild("LeftImage");
        if (t)
        {
            LeftImage = t.GetComponent<Image>();
            t = LeftImage.transform.FindChild("SpeechBubble");

            if (t)
            {
                LeftSpeechBubble = t.gameObject;
            }
        }

        t = SimplePanel.transform.FindChild("RightImage");
        if (t)
        {
            RightImage = t.GetComponent<Image>();
            t = RightImage.transform.FindChild("SpeechBubble");

            if (t)
            {
                RightSpeechBubble = t.gameObject;
            }
        }



        //Create object with Dialogue Actors
        if (DialogueActorsPrefab)
        {
            // Created as a separate root object, not as a child of this UI.
            DialogueActors = (Instantiate(DialogueActorsPrefab) as GameObject).GetComponent<CYEDialogueActors>();
        }

        if (DialogueActors)
        {
            DialogueActorsSoundPlayer = DialogueActors.GetComponent<CYESoundPlayer>();
        }

        // Find all active dialogues
        CYEDialogueSet[] sets = (CYEDialogueSet[])FindObjectsOfType(typeof(CYEDialogueSet));
        foreach (CYEDialogueSet set in sets)
        {
            Dialogues.Add(set);
        }

        //Reset images
        LeftImage.sprite = LeftImageSprite = null;
        RightImage.sprite = RightImageSprite = null;

        //Disable SpeechBubbles
        if (LeftSpeechBubble)
        {
            LeftSpeechBubble.gameObject.SetActive(false);
        }

        if (RightSpeechBubble)
        {
            RightSpeechBubble.gameObject.SetActive(false);
        }


        //Disable objects
        LeftImage.gameObject.SetActive(false);

        RightImage.gameObject.SetActive(false);

        // Anchored position does not depend on whether the object is active, so reading it after
        // deactivation still gives the layout height.
        DefaultYAnchoredPosForImages = RightImage.transform.GetComponent<RectTransform>().anchoredPosition.y;

        if (LeftLabel)
        {
            LeftLabel.SetActive(false);
        }

        if (RightLabel)
        {
            RightLabel.SetActive(false);
        }

        CurrentDialogueChunkId = 0;
    }


    void Start()
    {
    }

    void OnDisable()
    {
        // Resets writing state so nothing continues into a stale Text after re-enable.
        CurrentTextContent = null;
        CurrentTextWritingCharID = 0;
        DialogueTextWritingSpeedBySkip = 1.0f;

        if(ContinueDialogue)
        {
            // Both buttons come back visible on re-enable. They stay that way until
            // LoadDialogueChunk hides them for a new chunk.
            ContinueDialogue.SetActive(true);
        }

        if (IUnderstandButton)
        {
            IUnderstandButton.SetActive(true);
        }
    }

    /// <summary>
    /// Panel visibility is decided by CYEActivationAnimation, not by activeSelf.
    /// </summary>
    public bool IsDialoguePanelActive() { return CYEActivationAnimation.IsObjectActive(DialoguePanel); }
    /// <summary>
    /// Toggles the panel through CYEActivationAnimation. If its Animator is disabled, it is enabled
    /// first and advanced one 60 fps frame, so the animated scale is applied before the toggle.
    /// </summary>
    public void SetDialoguePanelActive(bool value) 
    {
        
        // When Activation is disable, some scale changes on disabled panel
        // enable active for animation to force reset scale
        Animator anim = DialoguePanel.GetComponent<Animator>();
        if (anim != null && !anim.enabled)
        {
            anim.enabled = true;
            anim.Update(1.0f / 60.0f);
        }
        
        CYEActivationAnimation.SetObjectActive(DialoguePanel, value);
    }


    void Update()
    {
        //Waiting before first update for small delay of all UI initialization
        if (WasFirstUpdate)
        {
            // Unscaled time is used because the dialogue keeps game time at 0.
            TimeSinceStart += Time.unscaledDeltaTime;
        }

        if (IsDialoguePanelActive())
        {
            // Gameplay stays paused on every frame the panel is shown. All writing, voice-over and
            // delay timing in this class uses unscaledDeltaTime, so those keep running.
            Time.timeScale = 0.0f;
        }

        //Delay by animations..
        if (IsDialoguePanelActive())
        {
            // Disabled CloseButton for free account for whole dialog without last dialog frame with BuyButton
            if (CurrentDialogueSet && CurrentDialogueSet.FreeAccountDialogueType && CYEGameStateController.Get().IsFreeAccount() && CloseButton)
            {
                // On a free-account set, closing is possible only on the last chunk after its text
                // is fully written. With 5 chunks, that means chunk id 4 with writing finished.
                CloseButton.interactable = (CurrentDialogueChunkId >= (CurrentDialogueSet.Content.Count - 1)) && IsFinishWriting();
            }

            if (CurrentTextContent && TimeSinceStart >= 1.0f)
            {
                // The product is clamped to at least 0.1 characters per second, so writing still
                // progresses at zero or negative speed. After FinishWriting at speed 10 it becomes
                // 200 per second, which is about 3.3 per frame at 60 fps, so the loop below runs
                // three times on most frames.
                DialogueTextWritingTimer += Time.unscaledDeltaTime * Mathf.Max(DialogueTextWritingSpeed * DialogueTextWritingSpeedBySkip, 0.1f);
                while (DialogueTextWritingTimer > 1.0f)
                {
                    //Finish write text
                    bool finishWrite = true;

                    DialogueTextWritingTimer -= 1f;

                    //Can be some error with characters count in skipped texts like <color=#0191C8> colors
                    char checkChar = '\x0000';
                    int skippedChars = 0;
                    int lastValidCharID = -1;
                    string skippedCharacters = string.Empty;

                    // Advances the write position by one visible step. Characters inside a
                    // rich-text tag are consumed in the same step, so tags never appear
                    // half-written.
                    while (true)
                    {
                        //Find char for actual write pos
                        if (CurrentTextWritingCharID >= 0 && TextForCurrentTextContent.Length > 0 && CurrentTextWritingCharID < TextForCurrentTextContent.Length)
                        {
                            lastValidCharID = CurrentTextWritingCharID;
                            checkChar = TextForCurrentTextContent[CurrentTextWritingCharID];
                        }
                        CurrentTextWritingCharID++;

                        // Check skipped chars query
                        if (lastValidCharID < TextForCurrentTextContent.Length)
                        {
                            // '<' raises the tag depth and '>' lowers it. While the depth is
                            // positive and text remains, the loop continues without ending the
                            // step.
                            if (checkChar == '<')
                            {
                                //Skip char, find another one
                                skippedChars++;
                            }
                            else if (checkChar == '>')
                            {
                                skippedChars--;
                            }
                        }

                        //Chars for skip exist, skip this char
                        if (skippedChars > 0 && CurrentTextWritingCharID < TextForCurrentTextContent.Length)
                        {
                            continue;
                        }

                        // Takes the text after the last consumed character so the tags still ahead
                        // can be collected.
                        string restOfTextTemp = string.Empty;
                        //Check skipped strings in rest of full text
                        if (lastValidCharID + 1 < TextForCurrentTextContent.Length)
                        {
                            restOfTextTemp = TextForCurrentTextContent.Substring(lastValidCharID + 1, TextForCurrentTextContent.Length - (lastValidCharID + 1));
                        }

                        bool skipped = false;
                        bool skippedAllowed = false;
                        // Gathers every tag in the rest of the text, from '<' to '>', and drops
                        // the plain text between them. Appending these keeps opened tags closed,
                        // so the partial string still renders as rich text.
                        for(int skipId = 0; skipId < restOfTextTemp.Length; skipId++)
                        {
                            char skippedChar = restOfTextTemp[skipId];
                            if (skippedChar == '<')
                            {
                                skipped = true;
                                skippedAllowed = true;
                            }
                            else if (skippedChar == '>')
                            {
                                skipped = false;
                            }

                            if (skippedAllowed)
                            {
                                skippedCharacters += skippedChar;
                                if (!skipped)
                                {
                                    skippedAllowed = false;
                                }
                            }
                        }

                        //Partly write text..

                        //Check is char for write exist..
                        if (lastValidCharID >= 0)
                        {
                            // A character was consumed this step, so writing is not finished.
                            finishWrite = false;

                            // For "<b>Hi</b>", the first step consumes "<b>" and shows "<b></b>".
                            // The next steps show "<b>H</b>" and then "<b>Hi</b>", and one step
                            // consumes "</b>". The step after that finds no character and
                            // finishes.
                            CurrentTextContent.text = TextForCurrentTextContent.Substring(0, lastValidCharID + 1) + skippedCharacters;
                        }

                        //Stop while cycle
                        break;
                    }


                    // Disabled CloseButton for free account for whole dialog without last dialog frame with BuyButton
                    bool continueButtonEnabled = finishWrite;
                    // On the last chunk of a free-account set, while the close button is shown and
                    // usable, ContinueDialogue stays hidden so only close and buy are offered.
                    if (CurrentDialogueSet && CurrentDialogueSet.FreeAccountDialogueType && CYEGameStateController.Get().IsFreeAccount() && CloseButton && CloseButton.gameObject.GetActive() && CloseButton.interactable && (CurrentDialogueChunkId >= (CurrentDialogueSet.Content.Count - 1)))
                    {
                        //Allow earlier continue of Close button if is allowed
                        //IMPORTANT: Confusing of Buttons without Text. Because Close button is interactable only in last frame with chars was displayed
                        //           and before show Buy button is less delay then delay for finish write text. Bypass is allow jump to last dialog too erly.
                        continueButtonEnabled = false;
                    }

                    // Zobrazovanie tlacitka, ked sa dokonci zapisovanie textu do konca
                    if (ContinueDialogue && ContinueDialogue.GetActive() != continueButtonEnabled)
                    {
                        ContinueDialogue.SetActive(continueButtonEnabled);
                    }

                    // The confirm button follows the end of writing directly, without the
                    // free-account exception.
                    if (IUnderstandButton && IUnderstandButton.GetActive() != finishWrite)
                    {
                        IUnderstandButton.SetActive(finishWrite);
                    }
                }

                // Both buttons must be assigned here. With neither visible, text is still being
                // written, and the last voice-over can repeat while that lasts.
                if (ContinueDialogue.GetActive() == false && IUnderstandButton.GetActive() == false && IsDialoguePanelActive())
                {
                    if (LastVoiceOver != string.Empty && CurrentVOSoundObject == null)
                    {
                        // The replay also needs text left to write and the delay run out.
                        // Afterwards the delay restarts from the actor's value.
                        if (CurrentDelayToPlayNextVOSound <= 0.0f && CurrentTextWritingCharID < TextForCurrentTextContent.Length)
                        {
                            //Opakovat VO sound aj v stredne dialogu, ak bol ten predosli uz vypnuty.. (Niektore VO musia byt viacej krat "Ouch!")
                            PlayVOSound(LastVoiceOver);
                            CurrentDelayToPlayNextVOSound = DelayToPlayNextVOSound;
                        }
                    }
                }
            }

            // Keeps counting down even when nothing replays, so it can go well below 0 and allow
            // an immediate replay later.
            CurrentDelayToPlayNextVOSound -= Time.unscaledDeltaTime;
            
        }

        //Fixed posibilita geniue when portrait is over panel
        if (IsDialoguePanelActive() && CYEWorldController.Get().MainCanvas)
        {
            // Puts the portrait back at its resting height before measuring, so an earlier clamp
            // does not affect the result.
            if(RightImage.sprite && RightImage.gameObject.GetActive())
            {
                RightImage.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(RightImage.transform.GetComponent<RectTransform>().anchoredPosition.x, DefaultYAnchoredPosForImages);
                    
                    
                // Compares the panel height with the portrait top in canvas units by dividing the
                // world Y by the canvas scaleFactor. With a panel of 600, a scaled Y of 450 and a
                // portrait height of 200, diff is -50, so the portrait is lowered by 50.
                float diff = DialoguePanel.transform.GetComponent<RectTransform>().rect.height - (RightImage.transform.GetComponent<RectTransform>().position.y / CYEWorldController.Get().MainCanvas.scaleFactor + RightImage.transform.GetComponent<RectTransform>().rect.height);
                if (diff < 0.0f)
                {
                    LimitedYAnchoredPosForRightImage = DefaultYAnchoredPosForImages + diff;
                }
                else
                {
                    LimitedYAnchoredPosForRightImage = DefaultYAnchoredPosForImages;
                }
            }
            
            if(LeftImage.sprite && LeftImage.gameObject.GetActive())
            {
                LeftImage.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(LeftImage.transform.GetComponent<RectTransform>().anchoredPosition.x, DefaultYAnchoredPosForImages);
                    
                    
                float diff = DialoguePanel.transform.GetComponent<RectTransform>().rect.height - (LeftImage.transform.GetComponent<RectTransform>().position.y / CYEWorldController.Get().MainCanvas.scaleFactor + LeftImage.transform.GetComponent<RectTransform>().rect.height);
                if (diff < 0.0f)
                {
                    LimitedYAnchoredPosForLeftImage = DefaultYAnchoredPosForImages + diff;
                }
                else
                {
                    LimitedYAnchoredPosForLeftImage = DefaultYAnchoredPosForImages;
                }
                
            }
        }

        // From the next frame on, TimeSinceStart starts counting.
        WasFirstUpdate = true;
    }

    /// <summary>
    /// Portrait Animators run only while the panel is shown.
    /// </summary>
    void LateUpdate()
    {
        Animator anim = LeftImage.GetComponent<Animator>();
        if (anim)
        {
            anim.enabled = IsDialoguePanelActive();
        }

        anim = RightImage.GetComponent<Animator>();
        if (anim)
        {
            anim.enabled = IsDialoguePanelActive();
        }

        if (IsDialoguePanelActive() == false)
        {
            // Timescale above 0 means a close path has already restored the game speed. An index
            // past the content means the set has been used up. Either way the set is dropped so
            // the next dialogue starts clean.
            if (Time.timeScale > 0.0f || (CurrentDialogueSet && CurrentDialogueChunkId >= CurrentDialogueSet.Content.Count))
            {
                CurrentDialogueSet = null;
                CurrentDialogueChunkId = 0;
            }
        }

        // Update Arrow position
        if (DialogueWrapperArrow && CurrentTextContent)
        {
            // Upper-left aligned text puts the arrow at the left corner; any other alignment puts
            // it at the right corner.
            if (CurrentTextContent.alignment == TextAnchor.UpperLeft)
            {
                CurrentTextWrapper.transform.GetComponent<RectTransform>().GetWorldCorners(DialogueWrapperCorners);
                DialogueWrapperArrow.transform.position = new Vector2(DialogueWrapperCorners[0].x, DialogueWrapperArrow.transform.position.y);
            }
            else
            {
                CurrentTextWrapper.transform.GetComponent<RectTransform>().GetWorldCorners(DialogueWrapperCorners);
                DialogueWrapperArrow.transform.position = new Vector2(DialogueWrapperCorners[2].x, DialogueWrapperArrow.transform.position.y);
            }
        }

        // Alpha and speech bubbles are re-evaluated every frame, so they follow sprite swaps done
        // by other components.
        UpdateImageSpriteColor(LeftImage);
        UpdateImageSpriteColor(RightImage);

        //Fixed posibilita geniue when portrait is over panel
        if (IsDialoguePanelActive() && CYEWorldController.Get().MainCanvas)
        {
            // Applied in LateUpdate, after Unity has evaluated animations, so the clamped height
            // from Update wins over animated positions.
            if (RightImage.sprite && RightImage.gameObject.GetActive())
            {
                RightImage.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(RightImage.transform.GetComponent<RectTransform>().anchoredPosition.x, LimitedYAnchoredPosForRightImage);

            }

            if (LeftImage.sprite && LeftImage.gameObject.GetActive())
            {
                LeftImage.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(LeftImage.transform.GetComponent<RectTransform>().anchoredPosition.x, LimitedYAnchoredPosForLeftImage);
            }
        }
    }

    /// <summary>
    /// Wrapper for UI events that ignores FinishWriting's result.
    /// </summary>
    public void TryFinishWriting()
    {
        FinishWriting();
    }

    /// <summary>
    /// True when there is no Text target, no text, or the write position has reached the end.
    /// </summary>
    public bool IsFinishWriting()
    {
        if (CurrentTextContent && TextForCurrentTextContent.Length > 0 && CurrentTextWritingCharID < TextForCurrentTextContent.Length)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Does not reveal the text at once. It multiplies the writing speed by 20 and returns true
    /// while text is still being written, which tells click handlers that the click only sped up
    /// writing.
    /// </summary>
    public bool FinishWriting()
    {
        if (CurrentTextContent && TextForCurrentTextContent.Length > 0 && CurrentTextWritingCharID < TextForCurrentTextContent.Length)
        {
            //finish whole dialog writing...
            DialogueTextWritingSpeedBySkip = 20f;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The first click on unfinished text speeds it up. A click after writing has finished moves to
    /// the next chunk, and past the last chunk this closes the panel.
    /// </summary>
    public void OnIUnderstandClick()
    {
        if (!IsDialoguePanelActive())
        {
            return;
        }

        if (FinishWriting())
        {
            return;
        }

        //Ak je dialog skonceny, zobr. dalsi
        LoadNextDialogueChunk();
    }


    /// <summary>
    /// Like the confirm button, except that once writing has finished it skips the rest of the
    /// dialogue instead of moving one chunk.
    /// </summary>
    public void OnCloseClick()
    {
        if (!IsDialoguePanelActive())
        {
            return;
        }

        // There is IUnderstandButton insted of close for StoryMap Trainer becasue any OnClose can't start Battle for StoryMap Trainer
        if (FinishWriting())
        {
            return;
        }

        // click on skip button..
        SkipCurrentDialogue();
    }

    /// <summary>
    /// Advances like OnIUnderstandClick, except that free-account sets never close from a panel
    /// click.
    /// </summary>
    public void OnPanelClick()
    {
        if (!IsDialoguePanelActive())
        {
            return;
        }

        bool canBeClosed = true;

        //Dovolit len Close dialogu pri FreeAccount pri treningu s gym leaderom postupne..
        if (CurrentDialogueSet != null && CurrentDialogueSet.FreeAccountDialogueType && CYEGameStateController.Get().IsFreeAccount())
        {
            canBeClosed = false;
            // The index is pulled back to the last chunk, so repeated clicks keep trying last + 1.
            // That load fails, and with canBeClosed false the panel stays open. With 3 chunks, the
            // index moves between 2 and 3 and nothing closes.
            if (CurrentDialogueChunkId > (CurrentDialogueSet.Content.Count - 1))
            {
                CurrentDialogueChunkId = CurrentDialogueSet.Content.Count - 1;
            }
        }

        if (FinishWriting())
        {
            return;
        }

        LoadNextDialogueChunk(canBeClosed);
    }

    /// <summary>
    /// Increments the index even when the load then fails. When it fails and closing is allowed,
    /// the panel closes, the game panel returns and the configured game speed is restored.
    /// </summary>
    void LoadNextDialogueChunk(bool canBeClosed = true)
    {
        CurrentDialogueChunkId++;

        if (LoadDialogueChunk(CurrentDialogueSet, CurrentDialogueChunkId) == false)
        {
            if (canBeClosed)
            {
                //Inac zostal vypnuty panel..
                SetDialoguePanelActive(false); 

                SetGamePanelActive(true);

                Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
            }
            
        }
    }

    /// <summary>
    /// Looks the set up by object name. If it is missing, a copy is made, put under the scene's
    /// battle description or under the story map's current battle, registered, and given its first
    /// show-state update. The result is true whether or not a copy was made.
    /// </summary>
    public bool AddNewDialogue(CYEDialogueSet dialogue)
    {
        bool dialogueIsLoaded = false;
        foreach (CYEDialogueSet curDialogue in Dialogues)
        {
            if (curDialogue.name == dialogue.name)
            {
                dialogueIsLoaded = true;
            }
        }

        if (!dialogueIsLoaded)
        {
            // Instantiation does not place the copy into the Dialogues list itself; the
            // registration below does.
            CYEDialogueSet instantiatedDialogue = Instantiate(dialogue) as CYEDialogueSet;

            // used that hack instead of: instantiatedDialogue.gameObject.transform.parent = <GameObject: Battle_0 (WorldObject(Clone))> OR instantiatedDialogue.transform.parent = CYEBattleDescription
            GameObject parentObject = null;

            if (CYEWorldController.IsStoryMap == false)
            {
                CYEBattleDescription battleDesc = (CYEBattleDescription)FindObjectOfType(typeof(CYEBattleDescription));
                if (battleDesc)
                {
                    parentObject = battleDesc.gameObject;
                }
            }
            else if (CYEWorldController.Get().StoryMapController && CYEWorldController.Get().StoryMapController.CurrentBattle)
            {
                parentObject = CYEWorldController.Get().StoryMapController.CurrentBattle.gameObject;
            }

            if (parentObject)
            {
                instantiatedDialogue.gameObject.transform.parent = parentObject.transform;
            }

            // Unity adds "(Clone)" to instantiated names. Removing it makes the copy's name and
            // DialogueSetID equal to the source name, so the name check above recognises it next
            // time.
            instantiatedDialogue.name = instantiatedDialogue.name.Replace("(Clone)", string.Empty);
            instantiatedDialogue.DialogueSetID = instantiatedDialogue.name;

            Dialogues.Add(instantiatedDialogue);

            // First DialogueVariantsIDs updating for this instatiantedDialogue..
            instantiatedDialogue.UpdateShowState();
            
            return true;
        }

        return true;
    }

    //Hlada dialog podla nazvu
    public bool ShowNewDialogue(string dialogue)
    {
        bool showed = false;

        Debug.Log("ShowNewDialogue " + dialogue);

        // With the panel closed, the current set is forgotten. The comparison below can then only
        // skip reloading while the same set is still open on screen.
        if (Get() && (!Get().IsDialoguePanelActive()))
        {
            CurrentDialogueSet = null;
        }


        if (Dialogues != null && Dialogues.Count > 0 && dialogue.Length > 0)
        {
            foreach (CYEDialogueSet curDialogue in Dialogues)
            {
                if (curDialogue.DialogueSetID == dialogue)
                {
                    //Okamzite prepise dialogy, preto neprepisujem, inac sa prepise StoryTrainer po prehrani FreeMode
                    if (!curDialogue.WasShow)
                    {
                        // Refreshes the corner buffer from the current wrapper before the first
                        // chunk loads.
                        CurrentTextWrapper.transform.GetComponent<RectTransform>().GetWorldCorners(DialogueWrapperCorners);
                        showed = (CurrentDialogueSet == curDialogue || LoadDialogueChunk(curDialogue, 0));
                    }

                    // The search stops at the first matching ID, even if that set was already
                    // shown.
                    break;
                }
            }
        }

        if (showed)
        {
            Time.timeScale = 0.0f;
        }


        return showed;
    }

    /// <summary>
    /// Skips only when the index is on or past the last chunk, so callers can close a dialogue that
    /// has nothing left to show.
    /// </summary>
    public void SkipDialogueIfLastContent()
    {
        if (CurrentDialogueSet != null)
        {
            if (CurrentDialogueChunkId >= (CurrentDialogueSet.Content.Count - 1))
            {
                SkipCurrentDialogue();
            }
        }
    }

    /// <summary>
    /// Walks the remaining chunks with bySkip set, so no window sound plays and no sprites are
    /// applied, while actor sides and text still update. It stops on an instruction chunk, or on
    /// the chunk after a FORCE_STOP, and leaves that chunk open. If it runs past the end, the
    /// portraits, labels and bubbles from before the skip are restored and the panel closes. With
    /// no set, or an index past the end, it closes straight away.
    /// </summary>
    public void SkipCurrentDialogue()
    {
        Debug.Log("SkipCurrentDialogue()");

        if (CurrentDialogueSet && CurrentDialogueChunkId < CurrentDialogueSet.Content.Count)
        {
            //Ponechane predosle zobrazene portrety 
            Sprite oldLeftImageSprite = LeftImage.sprite;
            Sprite oldRightImageSprite = RightImage.sprite;

            //CYEActivationAnimation.IsObjectActive(LeftLabel) nedokaze niekedy detegovat ze je aktivny(kedze v animacii ukoncovanej cez spusteny trening nemusi to stihnut) - preto pouzit gameObject.activeSelf
            bool isLeftLabelActive = GameObjectExtensions.GetActive(LeftLabel);
            bool isRightLabelActive = GameObjectExtensions.GetActive(RightLabel);

            bool isLeftSpeechBubbleActive = GameObjectExtensions.GetActive(LeftSpeechBubble);
            bool isRightSpeechBubbleActive = GameObjectExtensions.GetActive(RightSpeechBubble);

            //Prejst zvysny content..
            CurrentDialogueChunkId++;
            // False for the first chunk loaded by the skip and true afterwards. It is passed to
            // LoadDialogueChunk as byInternalSkip.
            bool isAfterSkip = false;
            while (LoadDialogueChunk(CurrentDialogueSet, CurrentDialogueChunkId, true, isAfterSkip))
            {
                // A recursive load can move CurrentDialogueChunkId forward, so the chunk checked
                // here is the one actually loaded. Loads with bySkip set do not apply sprites, so
                // they are applied here before stopping.
                if (CurrentDialogueSet.Content[CurrentDialogueChunkId].Side == CYEDialogueActorSet.E_SIDE.INSTR_LEFT ||  CurrentDialogueSet.Content[CurrentDialogueChunkId].Side == CYEDialogueActorSet.E_SIDE.INSTR_RIGHT)
                {
                    PlayVO();
                    UpdateImageSprite(LeftImage, LeftImageSprite);
                    UpdateImageSprite(RightImage, RightImageSprite);
                    return;
                }
                else if (CurrentDialogueSet.Content[CurrentDialogueChunkId].Side == CYEDialogueActorSet.E_SIDE.FORCE_STOP)
                {
                    // FORCE_STOP marks a halt point: the chunk after it is loaded and shown, with
                    // its voice-over, and skipping ends there.
                    CurrentDialogueChunkId++;
                    if (LoadDialogueChunk(CurrentDialogueSet, CurrentDialogueChunkId, true, isAfterSkip))
                    {
                        PlayVO();
                    }

                    UpdateImageSprite(LeftImage, LeftImageSprite);
                    UpdateImageSprite(RightImage, RightImageSprite);
                    return;
                }
                else
                {
                    CurrentDialogueChunkId++;
                }

                isAfterSkip = true;
            }

            //Nastavenie zobrazenych portretov
            UpdateImageSprite(LeftImage, oldLeftImageSprite, true);
            UpdateImageSprite(RightImage, oldRightImageSprite, true);

            //Nastavenie zobrazenych nametagov
            LeftLabel.SetActive(isLeftLabelActive);
            RightLabel.SetActive(isRightLabelActive);

            //SpeechBubbles
            LeftSpeechBubble.SetActive(isLeftSpeechBubbleActive);
            RightSpeechBubble.SetActive(isRightSpeechBubbleActive);
        }

        if (DialoguePanel)
        {
            SetDialoguePanelActive(false);
        }

        if (GamePanel)
        {
            SetGamePanelActive(true);
        }

        Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;

        Debug.Log("END SkipCurrentDialogue()");
    }

    /// <summary>
    /// Returns false, with no other effect apart from the id 0 reset, when the set is null, has no
    /// content, or id is past its end. Otherwise it opens the panel if needed, chooses the wrapper
    /// and buttons, resolves speaker and side, and fills TextForCurrentTextContent. A chunk with no
    /// speaker or no statement is passed over by recursively loading the next one. Sprites are
    /// applied only when bySkip is false.
    /// </summary>
    public bool LoadDialogueChunk(CYEDialogueSet newDialogue, int id, bool bySkip = false, bool byInternalSkip = false)
    {
        
        // Chunk 0 clears both texts, the voice-over delays, the actor and both portraits, even if
        // the load then fails.
        if (id == 0)
        {
            InstructionContent.text = string.Empty;
            DialogueContent.text = string.Empty;
            if (CurrentTextContent)
            {
                CurrentTextContent.text = string.Empty;
            }
            
            CurrentDelayToPlayNextVOSound = DelayToPlayNextVOSound = 0.0f;

            CurrentActor = null;

            LeftImage.sprite = LeftImageSprite = null;
            RightImage.sprite = RightImageSprite = null;
        }

        //Aktivacia
        if (newDialogue && newDialogue.Content != null && id < newDialogue.Content.Count)
        {
            // Content is reloaded only when switching to a different set, not for each chunk of
            // the same set.
            if(CurrentDialogueSet != newDialogue)
            {
                // Reload content pre novy dialog
                newDialogue.ReloadContent();
            }

            CurrentDialogueSet = newDialogue;
            CurrentDialogueChunkId = id;

            //Prva inicializacia
            if (DialoguePanel && CurrentDialogueSet && id < CurrentDialogueSet.Content.Count)
            {
                if (!bySkip)
                {
                    CYESoundManager.Get().PlaySoundType("window_toggle");
                }

                // After this, ShowNewDialogue will not start this set again.
                newDialogue.WasShow = true;

                SetGamePanelActive(false);

                if (!IsDialoguePanelActive())
                {
                    SetDialoguePanelActive(true);
                }

                SkipButton.gameObject.SetActive(newDialogue.CanBeSkipped);

                //Aktualne cislo Chunku
                CYEDialogueChunk chunk = CurrentDialogueSet.Content[id];

                //Najst ID actora v zozname aktualnych actorov pre dialog
                string actorID = chunk.ActorID;

                CYEDialogueActorSet.E_SIDE chunkSide = chunk.Side;

                // A FORCE_STOP chunk keeps the previous wrapper and text target.
                if (chunkSide != CYEDialogueActorSet.E_SIDE.FORCE_STOP)
                {
                    if (chunkSide == CYEDialogueActorSet.E_SIDE.INSTR_LEFT || chunkSide == CYEDialogueActorSet.E_SIDE.INSTR_RIGHT) //instruction
                    {
                        DialogueWrapper.SetActive(false);
                        InstructionWrapper.SetActive(true);
                        // Instruction chunks never offer skipping. The confirm button turned on
                        // here is hidden again by the clearing step below until writing ends.
                        SkipButton.gameObject.SetActive(false);
                        IUnderstandButton.SetActive(true);

                        CurrentTextWrapper = InstructionWrapper;
                        CurrentTextContent = InstructionContent;
                    }
                    else //dialogue
                    {
                        DialogueWrapper.SetActive(true);
                        InstructionWrapper.SetActive(false);
                        SkipButton.gameObject.SetActive(newDialogue.CanBeSkipped);
                        IUnderstandButton.SetActive(false);

                        CurrentTextWrapper = DialogueWrapper;
                        CurrentTextContent = DialogueContent;
                    }
                }

                //Zobrazit alebo nie tlacitko na kupu..
                bool buyButtonEnabled = false;
                // The buy button appears only for a free-account player in a set flagged for free
                // accounts.
                if (CurrentDialogueSet.FreeAccountDialogueType && CYEGameStateController.Get().IsFreeAccount())
                {
                    //Ak je u hraca free account, dat zobrazit buy button
                    buyButtonEnabled = true;
                }

                if (BuyButton && BuyButton.gameObject.GetActive() != buyButtonEnabled)
                {
                    BuyButton.gameObject.SetActive(buyButtonEnabled);
                }

                //Disabled CloseButton for free account for whole dialog without last dialog frame with BuyButton
                if (CloseButton)
                {
                    //Skip button for this dialog has precedence otherwise StoryMap Trainer can skip Dialog and close panel by Skip and Close button - but must have FreeAccountDialogueType..(Closed != Skipped dialog)
                    if (SkipButton.gameObject.GetActive() && CloseButton.gameObject.GetActive())
                    {
                        CloseButton.gameObject.SetActive(false);
                    }
                    //Or apply FreeAccount rule
                    else if (CloseButton.gameObject.GetActive() != buyButtonEnabled)
                    {
                        CloseButton.gameObject.SetActive(buyButtonEnabled);
                    }
                }

                //Activate/Deactivate panels with possition etc
                bool forceDialogNameTagPanels = false;
                bool forceEnableLeftPanel = false;
                bool isNeedActivatePanelForSpeech = false;

                // The loop runs once, or twice for chunk 0 when it has a speaker and a statement.
                // The second pass finds the next different actor and loads that actor's portrait
                // only if it belongs on the opposite side. It leaves labels, bubbles, text and
                // voice-over untouched, so both portraits can appear from the first frame.
                while (true)
                {
                    if (forceDialogNameTagPanels)
                    {
                        actorID = string.Empty;

                        // The look-ahead skips FORCE_STOP chunks and takes the first chunk whose
                        // actor differs from chunk 0's. If there is none, actorID stays empty and
                        // this pass changes nothing.
                        for (int curId = id + 1; curId < CurrentDialogueSet.Content.Count; curId++)
                        {
                            if (CurrentDialogueSet.Content[curId].Side == CYEDialogueActorSet.E_SIDE.FORCE_STOP)
                            {
                                continue;
                            }

                            if (CurrentDialogueSet.Content[curId].ActorID != CurrentDialogueSet.Content[id].ActorID)
                            {
                                actorID = CurrentDialogueSet.Content[curId].ActorID;
                                chunkSide = CurrentDialogueSet.Content[curId].Side;
                                break;
                            }
                        }
                    }

                    //Vycistit text len ak je pozadovanie
                    if (chunk.Side != CYEDialogueActorSet.E_SIDE.FORCE_STOP && !forceDialogNameTagPanels)
                    {
                        // Only on the first pass of a non-FORCE_STOP chunk: the text buffer, write
                        // position and speed reset, and both buttons hide until Update reports the
                        // writing finished.
                        TextForCurrentTextContent = string.Empty;
                        CurrentTextWritingCharID = 0;
                        DialogueTextWritingSpeedBySkip = 1.0f;

                        if (ContinueDialogue)
                        {
                            ContinueDialogue.SetActive(false);
                        }

                        //Disable manual confirm button text..
                        if (IUnderstandButton)
                        {
                            IUnderstandButton.SetActive(false);
                        }
                    }

                    CurrentActor = null;

                    //Hladat v actoroch
                    if (DialogueActors && actorID != string.Empty)
                    {

                        //Defaultny side pre Actor mena
                        bool nameTagPanelIsInLeft = chunkSide != CYEDialogueActorSet.E_SIDE.RIGHT && chunkSide != CYEDialogueActorSet.E_SIDE.FORCE_RIGHT && chunkSide != CYEDialogueActorSet.E_SIDE.INSTR_RIGHT;

                        bool validActorID = true;

                        // The first actor in the list with a matching ActorID is used. With no
                        // match, CurrentActor stays null and the speakerless handling below
                        // applies.
                        foreach (CYEDialogueActor curActor in DialogueActors.Actors)
                        {
                            if (curActor.ActorID == actorID)
                            {
                                CurrentActor = curActor;

                                if (CurrentActor != null)
                                {
                                    if (chunkSide == CYEDialogueActorSet.E_SIDE.DEFAULT || chunkSide == CYEDialogueActorSet.E_SIDE.FORCE_DEFAULT)
                                    {
                                        nameTagPanelIsInLeft = CurrentActor.DefaultSide != CYEDialogueActorSet.E_SIDE.RIGHT && CurrentActor.DefaultSide != CYEDialogueActorSet.E_SIDE.FORCE_RIGHT && CurrentActor.DefaultSide != CYEDialogueActorSet.E_SIDE.INSTR_RIGHT;
                                    }

                                    validActorID = true;
                                }

                                break;
                            }
                        }

                        if (validActorID && CurrentActor != null)
                        {

                            // Find actual actor side id in current dialog
                            foreach (CYEDialogueActorSet curActorSet in CurrentDialogueSet.ActorSets)
                            {
                                if (curActorSet.ActorID == CurrentActor.ActorID)
                                {
                                    // Set z aktualneho dialogu pre actora
                                    if (!forceDialogNameTagPanels && chunk.Side != CYEDialogueActorSet.E_SIDE.DEFAULT && chunk.Side != CYEDialogueActorSet.E_SIDE.FORCE_DEFAULT && chunk.Side != CYEDialogueActorSet.E_SIDE.FORCE_STOP)
                                    {
                                        curActorSet.Side = chunk.Side;
                                    }

                                    //Localiacia text boxu
                                    //Default side pre actor set je NONE, preto potrebujem kontrolovat FORCE keywords
                                    if (curActorSet.Side != CYEDialogueActorSet.E_SIDE.DEFAULT && curActorSet.Side != CYEDialogueActorSet.E_SIDE.FORCE_DEFAULT && curActorSet.Side != CYEDialogueActorSet.E_SIDE.FORCE_STOP)
                                    {
                                        nameTagPanelIsInLeft = (curActorSet.Side == CYEDialogueActorSet.E_SIDE.LEFT || curActorSet.Side == CYEDialogueActorSet.E_SIDE.FORCE_LEFT || curActorSet.Side == CYEDialogueActorSet.E_SIDE.INSTR_LEFT);
                                    }

                                    break;
                                }
                            }

                            //Ak sa render speechBubble a namePanel
                            if (!forceDialogNameTagPanels)
                            {
                                //Spravit zapis pozicie do vyslednej premennej pre start dialogu
                                forceEnableLeftPanel = nameTagPanelIsInLeft;
                            }

                            if (nameTagPanelIsInLeft)
                            {
                                //Nepotrebuju nastavovat na true aktiv. panelov, kedze sa nastavuju pri finalnej kontrole na koniec spracovania, ci sa panel nema deaktivovat

                                if (!forceDialogNameTagPanels || !forceEnableLeftPanel)
                                {
                                    // The nameplate, bubble position, name and colour are set only
                                    // on the first pass. Label colours other than RED and BLUE
                                    // keep the previous sprite and colour.
                                    if (LeftLabel != null && !forceDialogNameTagPanels)
                                    {
                                        // Nameplates
                                        LeftLabel.SetActive(true);

                                        // SpeechBubble
                                        if (LeftSpeechBubble)
                                        {
                                            LeftSpeechBubble.gameObject.SetActive(true);
                                            LeftSpeechBubble.transform.GetComponent<RectTransform>().anchoredPosition = CurrentActor.SpeechBubbleOffset;
                                        }

                                        Text text = LeftLabel.GetComponentInChildren<Text>();
                                        text.text = CurrentActor.GetActorName();

                                        // Nameplate is red nameplate
                                        if (CurrentActor.Label == CYEDialogueActor.LabelColor.RED)
                                        {
                                            LeftLabel.GetComponent<Image>().sprite = RedLabelSprite;
                                            text.color = TextColorForRedLabel;
                                        }
                                        else if (CurrentActor.Label == CYEDialogueActor.LabelColor.BLUE)
                                        {
                                            LeftLabel.GetComponent<Image>().sprite = BlueLabelSprite;
                                            text.color = TextColorForBlueLabel;
                                        }
                                    }

                                    //Nahrat Sprite, bud default alebo alternative
                                    LeftImageSprite = GetNewPortrait(LeftImage, CurrentActor, chunk);

                                    // One sprite never shows on both sides. If the actor has moved
                                    // here from the right, the right portrait, label and bubble
                                    // are cleared.
                                    if (RightImageSprite == LeftImageSprite)
                                    {
                                        RightImageSprite = null;

                                        // Right - Disable UI Objects
                                        if (RightLabel)
                                        {
                                            RightLabel.SetActive(false);
                                        }

                                        if (RightSpeechBubble)
                                        {
                                            RightSpeechBubble.gameObject.SetActive(false);
                                        }
                                    }

                                    // Disable UI Objects for Right
                                    if (!forceDialogNameTagPanels)
                                    {
                                        // Right
                                        if (RightLabel)
                                        {
                                            RightLabel.SetActive(false);
                                        }

                                        if (RightSpeechBubble)
                                        {
                                            RightSpeechBubble.gameObject.SetActive(false);
                                        }

                                        //Upravene pozicie pre dialog box
                                        if (DialogueWrapperArrow)
                                        {
                                            CurrentTextWrapper.transform.GetComponent<RectTransform>().GetWorldCorners(DialogueWrapperCorners);
                                            DialogueWrapperArrow.transform.position = new Vector2(DialogueWrapperCorners[0].x, DialogueWrapperArrow.transform.position.y);
                                        }
                                    }
                                }
                            }
                            else if (!nameTagPanelIsInLeft)
                            {
                                // On the second pass this runs only when the first speaker was on
                                // the left, so the look-ahead portrait fills the empty right side.
                                if (!forceDialogNameTagPanels || forceEnableLeftPanel)
                                {
                                    if (RightLabel != null && !forceDialogNameTagPanels)
                                    {
                                        // Nameplates
                                        RightLabel.SetActive(true);

                                        // SpeechBubble
                                        if (RightSpeechBubble)
                                        {
                                            RightSpeechBubble.gameObject.SetActive(true);
                                            RightSpeechBubble.transform.GetComponent<RectTransform>().anchoredPosition = CurrentActor.SpeechBubbleOffset;
                                        }

                                        Text text = RightLabel.GetComponentInChildren<Text>();
                                        text.text = CurrentActor.GetActorName();

                                        // Nameplate is red nameplate
                                        if (CurrentActor.Label == CYEDialogueActor.LabelColor.RED)
                                        {
                                            RightLabel.GetComponent<Image>().sprite = RedLabelSprite;
                                            text.color = TextColorForRedLabel;
                                        }
                                        else if (CurrentActor.Label == CYEDialogueActor.LabelColor.BLUE)
                                        {
                                            RightLabel.GetComponent<Image>().sprite = BlueLabelSprite;
                                            text.color = TextColorForBlueLabel;
                                        }
                                    }

                                    //Nahrat Sprite, bud default alebo alternative
                                    RightImageSprite = GetNewPortrait(RightImage, CurrentActor, chunk);

                                    // One sprite never shows on both sides. If the actor has moved
                                    // here from the left, the left portrait, label and bubble are
                                    // cleared.
                                    if (LeftImageSprite == RightImageSprite)
                                    {
                                        LeftImageSprite = null;
                                        if (LeftLabel)
                                        {
                                            LeftLabel.SetActive(false);
                                        }

                                        if (LeftSpeechBubble)
                                        {
                                            LeftSpeechBubble.gameObject.SetActive(false);
                                        }
                                    }

                                    // Complexnejsie riesenie, potrebujem aj ked zmenim mono z rightframe -> na dialogboard kvoli arrow..
                                    if (!forceDialogNameTagPanels)
                                    {
                                        // Left
                                        if (LeftLabel)
                                        {
                                            LeftLabel.SetActive(false);
                                        }

                                        if (LeftSpeechBubble)
                                        {
                                            LeftSpeechBubble.gameObject.SetActive(false);
                                        }

                                        //Upravene pozicie pre dialog box
                                        if (DialogueWrapperArrow)
                                        {
                                            CurrentTextWrapper.transform.GetComponent<RectTransform>().GetWorldCorners(DialogueWrapperCorners);
                                            DialogueWrapperArrow.transform.position = new Vector2(DialogueWrapperCorners[2].x, DialogueWrapperArrow.transform.position.y);
                                        }
                                    }
                                }
                            }

                            // Play VO Sound
                            if (!forceDialogNameTagPanels && !bySkip && !byInternalSkip && chunk.Statement != string.Empty)
                            {
                                PlayVO();
                            }
                        }
                    }

                    if (chunk.Side != CYEDialogueActorSet.E_SIDE.FORCE_STOP && !forceDialogNameTagPanels)
                    {
                        // Treats a missing actor, an empty ID or the "none_actor" ID as no
                        // speaker. The portrait on the chunk's side is cleared, or both portraits
                        // for sides that are neither left nor right.
                        if(CurrentActor == null || CurrentActor.ActorID == string.Empty || CurrentActor.ActorID == "none_actor")
                        {
                            if (chunkSide == CYEDialogueActorSet.E_SIDE.LEFT || chunkSide == CYEDialogueActorSet.E_SIDE.FORCE_LEFT || chunkSide == CYEDialogueActorSet.E_SIDE.INSTR_LEFT)
                            {
                                LeftImageSprite = null;   // Pre spravny Animator systen musi byt aspon sprite set na null
                                if (LeftLabel)
                                {
                                    LeftLabel.SetActive(false);
                                }

                                if (LeftSpeechBubble)
                                {
                                    LeftSpeechBubble.gameObject.SetActive(false);
                                }
                            }
                            else if (chunkSide == CYEDialogueActorSet.E_SIDE.RIGHT || chunkSide == CYEDialogueActorSet.E_SIDE.FORCE_RIGHT || chunkSide == CYEDialogueActorSet.E_SIDE.INSTR_RIGHT)
                            {
                                RightImageSprite = null;
                                if (RightLabel)
                                {
                                    RightLabel.SetActive(false);
                                }

                                if (RightSpeechBubble)
                                {
                                    RightSpeechBubble.gameObject.SetActive(false);
                                }
                            }
                            else
                            {
                                LeftImageSprite = RightImageSprite = null;
                                if (LeftLabel)
                                {
                                    LeftLabel.SetActive(false);
                                }

                                if (RightLabel)
                                {
                                    RightLabel.SetActive(false);
                                }

                                if (LeftSpeechBubble)
                                {
                                    LeftSpeechBubble.gameObject.SetActive(false);
                                }

                                if (RightSpeechBubble)
                                {
                                    RightSpeechBubble.gameObject.SetActive(false);
                                }
                            }
                        }
                    }

                    // Kontrola ci panely "LabelsWrapper" ma deaktividovane Label(y) a to hlavne "LeftLabel" kedze "LeftImage" sa vykreslovava ako prva
                    isNeedActivatePanelForSpeech = !(chunk.ActorID == string.Empty || chunk.ActorID == "none_actor" || chunk.Statement == string.Empty);
                    if (id == 0 && !forceDialogNameTagPanels && isNeedActivatePanelForSpeech)
                    {
                        //Bola to prva iteracia - vykreslit celu - inak by blikali label left
                        forceDialogNameTagPanels = true;

                        // Runs the loop again for the look-ahead pass.
                        continue;
                    }

                    break;
                }

                //Ak chunk neobsahuje ani text a ani actor ID - Iba sprite FORCE_NONE
                if (!forceDialogNameTagPanels && !isNeedActivatePanelForSpeech)
                {
                    if (!bySkip || (chunk.Side != CYEDialogueActorSet.E_SIDE.FORCE_STOP && chunk.Side != CYEDialogueActorSet.E_SIDE.INSTR_LEFT && chunk.Side != CYEDialogueActorSet.E_SIDE.INSTR_RIGHT))
                    {
                        // (musi sa efektivne preskocit dany kod, predchadzajuce podmienky musia byt bez true/false -> cista rekurzia)
                        CurrentDialogueChunkId++;
                        if (DialoguePanel && CurrentDialogueSet && id < CurrentDialogueSet.Content.Count)
                        {
                            return LoadDialogueChunk(CurrentDialogueSet, CurrentDialogueChunkId, bySkip, byInternalSkip); // Load next chunk - ved simulovat clickom na panel => skipne prvy frame, pri skipocani sa FORCE_STOP frame neberie ako zastavenie dialogu
                        }
                    }
                }

                //forceDialogNameTagPanels nastal preto, ze bol FORCE_STOPnuty a wrapper tak wraper nie na vypisovanie..
                if (chunk.Side != CYEDialogueActorSet.E_SIDE.FORCE_STOP)
                {
                    // The buffer was just cleared, so this in effect replaces the text.
                    // Regex.Unescape turns escape sequences stored in the statement, such as \n,
                    // into real characters before the presets run.
                    TextForCurrentTextContent += Regex.Unescape(chunk.Statement);
                    
                    if(CYEMainConfig.Get().GraphicsSettings.RichTextPresets)
                    {
                        TextForCurrentTextContent = CYEMainConfig.Get().GraphicsSettings.RichTextPresets.ReplaceInText(TextForCurrentTextContent);
                    }
                }

                // During a skip, sprites are applied by SkipCurrentDialogue only at the chunk
                // where it stops.
                if(bySkip == false)
                {
                    UpdateImageSprite(LeftImage, LeftImageSprite);
                    UpdateImageSprite(RightImage, RightImageSprite);
                }
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Uses the actor's own voice-over unless this set's entry for the actor names one, which then
    /// takes priority. It stores the name and the actor's delay so Update can replay it while text
    /// is still being written.
    /// </summary>
    void PlayVO()
    {
        if (DialogueActorsSoundPlayer && CurrentActor != null)
        {
            string VOSound = string.Empty;

            if (CurrentActor.VoiceOver != string.Empty)
            {
                VOSound = CurrentActor.VoiceOver;
            }

            if (CurrentDialogueSet != null)
            {
                foreach (CYEDialogueActorSet curActorSet in CurrentDialogueSet.ActorSets)
                {
                    if (curActorSet.ActorID == CurrentActor.ActorID)
                    {
                        if (curActorSet.VoiceOver != string.Empty)
                        {
                            VOSound = curActorSet.VoiceOver;
                        }

                        break;
                    }
                }
            }

            if (VOSound != string.Empty)
            {
                PlayVOSound(VOSound);

                LastVoiceOver = VOSound;
                CurrentDelayToPlayNextVOSound = DelayToPlayNextVOSound = CurrentActor.TimeDelayBetweenVO;
            }
        }
    }

    /// <summary>
    /// Keeps the returned sound object. Update checks it for null to decide whether a replay may
    /// start.
    /// </summary>
    void PlayVOSound(string VOSound)
    {
        //Only one type of soundObject per event..
        CurrentVOSoundObject = DialogueActorsSoundPlayer.PlaySoundFromListWithRandomOption(VOSound, false);
    }

    /// <summary>
    /// Sets alpha to 0 when the image has no sprite, because a Unity Image without a sprite draws a
    /// plain colour block. A bubble shows only when the displayed sprite is the wanted one and its
    /// label is active, so bubbles hide during an unfinished swap. Both speech bubbles must exist.
    /// </summary>
    void UpdateImageSpriteColor(Image image)
    {
        if (image && GameObjectExtensions.GetActive(image.gameObject))
        {
            Color newColor = image.color;
            if (image.sprite == null)
            {
                newColor.a = 0.0f;
            }
            else
            {
                newColor.a = 1.0f;
            }

            image.color = newColor;

            if (image == LeftImage)
            {
                //Pri deaktivacii panelu neberie CYEActivationAnimation.IsObjectActive(LeftLabel) ako aktviny, preto pouzivam GetActive()/activeSelf
                LeftSpeechBubble.SetActive(image.sprite != null && image.sprite == LeftImageSprite && GameObjectExtensions.GetActive(LeftLabel));
            }
            else if (image == RightImage)
            {
                RightSpeechBubble.SetActive(image.sprite != null && image.sprite == RightImageSprite && GameObjectExtensions.GetActive(RightLabel));
            }
        }
    }

    /// <summary>
    /// With a CYESwapImageSprite, the sprite is handed to it and applied at once only when
    /// withoutAnimation is set. Without one, the sprite is assigned directly. The activation checks
    /// after that read image.sprite after this step, so they trigger for a first portrait on an
    /// inactive empty image, or while the swapper still shows a different sprite.
    /// </summary>
    void UpdateImageSprite(Image image, Sprite sprite, bool withoutAnimation = false)
    {
        CYESwapImageSprite sprSwapper = image.GetComponent<CYESwapImageSprite>();

        if (sprSwapper != null)
        {
            sprSwapper.SetNewSprite(sprite);

            if (withoutAnimation)
            {
                sprSwapper.SwapSprite();
            }
        }
        else
        {
            image.sprite = sprite;
        }

        if (sprite)
        {
            // Pri prvom vykresleni je objekt neaktivny
            if (!CYEActivationAnimation.IsObjectActive(image.gameObject) && image.sprite == null)
            {
                CYEActivationAnimation.SetObjectActive(image.gameObject, true);                    // vykreslovanie uplne prveho image, nevidel som change color (animaciu animatora)
            }
            else if (image.sprite != sprite)
            {
                CYEActivationAnimation.SetObjectActive(image.gameObject, true);
            }
        }
        else
        {
            if (image.sprite != sprite)
            {
                CYEActivationAnimation.SetObjectActive(image.gameObject, true);
            }
        }
            
        
        UpdateImageSpriteColor(image);
    }

    /// <summary>
    /// Starts from the actor's default sprite, and a chunk SpriteName picks a matching alternative,
    /// with the last match winning. If this side already shows the actor's default sprite or one of
    /// its alternatives, the swapper switches instantly with no activation. Otherwise the returned
    /// sprite is animated in later by UpdateImageSprite.
    /// </summary>
    Sprite GetNewPortrait(Image image, CYEDialogueActor curActor, CYEDialogueChunk dialogueChunk)
    {
        if (!image || curActor == null || dialogueChunk == null)
        {
            return null;
        }

        Sprite newImageSprite = LeftImageSprite;
        if (image == RightImage)
        {
            newImageSprite = RightImageSprite;
        }

        Sprite oldImageSprite = newImageSprite;
        // True when the side is empty or shows something other than the actor's default sprite.
        // The loop below clears it if the old sprite is one of the actor's alternatives.
        bool needSwitchImageSprite = (oldImageSprite == null || oldImageSprite != curActor.ActorSprite);
       
        newImageSprite = curActor.ActorSprite;
        if (dialogueChunk.SpriteName != string.Empty || needSwitchImageSprite)
        {
            foreach (Sprite specificSprite in curActor.ActorAlternativeSprite)
            {
                //Ak je dany sprite, prepis na specificky
                if (dialogueChunk.SpriteName != string.Empty && specificSprite.name == dialogueChunk.SpriteName)
                {
                    newImageSprite = specificSprite;
                }

                //Ak existovalo predtym pred dialogom portrait: Specificitu dialogu iba ak je zadana, nie je automaticky pri dane..
                if (needSwitchImageSprite && oldImageSprite && oldImageSprite.name == specificSprite.name)
                {
                    needSwitchImageSprite = false;
                }
            }
        }

        //Swapnut sprity v pripade je v poslucanom frame generalny frame a dalsi frame podrobny
        //v konca vsetkych zmien
        if (needSwitchImageSprite == false)
        {
            //Ak je predtym specificky, prepiname spat na generic
            CYESwapImageSprite sprSwapper = image.GetComponent<CYESwapImageSprite>();
            if (sprSwapper != null)
            {
                sprSwapper.SetNewSprite(newImageSprite);
                sprSwapper.SwapSprite();
            }
        }

        return newImageSprite;
    }

    /// <summary>
    /// The in-game UI takes precedence over the story map UI. If neither exists, nothing happens.
    /// </summary>
    void SetGamePanelActive(bool value)
    {
        if (CYEIngameUI.Get() != null)
        {
            CYEIngameUI.Get().SetGamePanelActive(value);
        }
        else if (CYEStoryMapUI.Get() != null)
        {
            CYEStoryMapUI.Get().SetGamePanelActive(value);
        }
    }
}
