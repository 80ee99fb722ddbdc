/*
 * Applies a per-language font size and line spacing to the Text component on the same object. A
 * refresh is flagged on enable and whenever the Text's font changes. LateUpdate then looks up the
 * preset with the matching PresetID for the current localization language and applies it, checking
 * OverrideGlobalPreset first and then the main config's FontsPresets. A language switch on its own
 * does not flag a refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CYEFontController : MonoBehaviour
{
    private bool DoUpdate = false;
    public string PresetID = string.Empty;
    public List<CYEFontController.FontPreset> OverrideGlobalPreset = new List<CYEFontController.FontPreset>();
    private Text MyTextComponent = null;
    private Font PreviousFont = null;

    /// <summary>
    /// Serializable, so lists of it can be edited in the inspector. Each language entry holds
    /// presets keyed by PresetID.
    /// </summary>
    [System.Serializable]
    public class FontPreset
    {
        public string Language = string.Empty;
        public List<FontPreset.Preset> Presets = new List<FontPreset.Preset>();

        [System.Serializable]
        public class Preset
        {
            public int FontSize;
            /// <summary>
            /// Zero leaves the Text's line spacing unchanged.
            /// </summary>
            public int LineSpacing;
            public string PresetID = string.Empty;
        }
    }

    void Awake()
    {
        MyTextComponent = GetComponent<Text>();
    }

    void OnEnable()
    {
        DoUpdate = true;
    }

    void LateUpdate()
    {
        if (MyTextComponent)
        {
            // A font swap, for example by localization, triggers a new lookup on the same frame.
            if (PreviousFont != MyTextComponent.font)
            {
                DoUpdate = true;
                PreviousFont = MyTextComponent.font;
            }

            if (DoUpdate)
            {
                // Languages are compared in lowercase, and entries with an empty Language never
                // match.
                string MyLang = I2.Loc.LocalizationManager.CurrentLanguage.ToLower();
                FontPreset.Preset CurrFontPreset = null;
                // The first language entry holding a preset with this PresetID wins. The global
                // list is searched only if the overrides gave nothing.
                if (OverrideGlobalPreset.Count > 0)
                {
                    foreach (FontPreset Itr1 in OverrideGlobalPreset)
                    {
                        if (Itr1.Language.Length > 0 && Itr1.Language.ToLower() == MyLang)
                        {
                            foreach (FontPreset.Preset Itr2 in Itr1.Presets)
                            {
                                if (Itr2.PresetID == PresetID)
                                {
                                    CurrFontPreset = Itr2;

                                    break;
                                }
                            }

                            if (CurrFontPreset != null)
                                break;
                        }
                    }
                }

                if (CurrFontPreset == null)
                {
                    foreach (FontPreset Itr1 in CYEMainConfig.Get().GraphicsSettings.FontsPresets)
                    {
                        if (Itr1.Language.Length > 0 && Itr1.Language.ToLower() == MyLang)
                        {
                            foreach (FontPreset.Preset Itr2 in Itr1.Presets)
                            {
                                if (Itr2.PresetID == PresetID)
                                {
                                    CurrFontPreset = Itr2;

                                    break;
                                }
                            }

                            if (CurrFontPreset != null)
                                break;
                        }
                    }
                }

                if (CurrFontPreset != null)
                {
                    // Values are written only when they differ, so the Text is not touched when
                    // nothing has changed.
                    if (MyTextComponent.fontSize != CurrFontPreset.FontSize)
                        MyTextComponent.fontSize = CurrFontPreset.FontSize;

                    if (CurrFontPreset.LineSpacing != 0 && MyTextComponent.lineSpacing != CurrFontPreset.LineSpacing)
                        MyTextComponent.lineSpacing = (float)CurrFontPreset.LineSpacing;
                }

                // Cleared even when no preset was found, so the lookup is not repeated until the
                // next enable or font change.
                DoUpdate = false;
            }
        }
    }
}
