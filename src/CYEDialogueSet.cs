/*
 * Fills a dialogue set's chunk statements from localized strings when it wakes. Keys are built
 * from an optional category prefix plus the object's name. ReloadContent writes either one string
 * or a numbered series into Content in order, skipping chunks marked as stops. It then trims
 * leftover chunks.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using ArabicSupport;


public class CYEDialogueSet : CYEStuffToShow
{
    public bool FreeAccountDialogueType = false;

    [HideInInspector] public string DialogueSetID;

    public bool CanBeSkipped = true;
    public string Category = string.Empty;

    [HideInInspector] public List<CYEDialogueActorSet> ActorSets = new List<CYEDialogueActorSet>();
    [HideInInspector] public List<CYEDialogueChunk> Content = new List<CYEDialogueChunk>();

    private void Awake()
    {
        base.Awake();

        // Unity appends "(Clone)" to instantiated copies, so stripping it lets clones look up the
        // same localization keys as the original.
        DialogueSetID = gameObject.name.Replace("(Clone)", string.Empty);
        ReloadContent();
    }

    private string GetCategory()
    {
        // For example, Category "Tutorial" gives the prefix "Tutorial/", while an empty or null
        // Category leaves keys unprefixed.
        if (Category != null && Category != string.Empty)
        {
            return Category + "/";
        }
        return string.Empty;
    }

    public bool ReloadContent()
    {
        Debug.Log("ReloadContent for dialogue set: " + DialogueSetID);

        bool loadedValue = false;

        if (gameObject.name != null)
        {
            string content = ScriptLocalization.Get(GetCategory() + DialogueSetID, false);
            int i = 0;
            int content_index = 0;
            bool multipleLines = false;
            // With no plain key, the set switches to numbered keys ID0, ID1, and so on, reading
            // until the first missing or empty one.
            if (content == null || content == string.Empty)
            {
                multipleLines = true;
                content = ScriptLocalization.Get(GetCategory() + DialogueSetID + i.ToString(), false);
            }

            while (content != null && content != string.Empty)
            {
                loadedValue = true;
                if (content_index < Content.Count && Content[content_index].Side >= CYEDialogueActorSet.E_SIDE.FORCE_STOP)
                {
                    // A stop chunk, or one with an empty statement, is cleared and passed over
                    // without consuming the current string, so that string lands in the next
                    // chunk.
                    if (Content[content_index].Side == CYEDialogueActorSet.E_SIDE.FORCE_STOP || Content[content_index].Statement == string.Empty)
                    {
                        Content[content_index].Statement = string.Empty;
                        content_index++;
                        continue;
                    }
                }
                else if (content_index >= Content.Count)
                {
                    CYEDialogueChunk newChunk = new CYEDialogueChunk();
                    Content.Add( newChunk );
                }

                Content[content_index].Statement = content;
                i++;
                content_index++;
                if (multipleLines)
                    content = ScriptLocalization.Get(GetCategory() + DialogueSetID + i.ToString(), false);
                else
                    break;
            }

            if (loadedValue)
            {
                // Drops chunks past the last one written; for example, strings ID0 and ID1 over
                // four chunks with none skipped leave two.
                Content.RemoveRange(content_index, Content.Count - content_index);
            }
        }

        if (loadedValue)
        {
            Debug.Log("Dialogue Content Reloaded: " + this.name);
        }

        return loadedValue;
    }

    void Start()
    {
        base.Start();
    }

    void Update()
    {
        base.Update();

        if (WasShow || Time.timeScale <= 0.0f)
            return;
    }
}
