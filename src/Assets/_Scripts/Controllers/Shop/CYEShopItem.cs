/*
 * Holds one shop item's data and, on Start, replaces its Name and Description with their localized
 * text. Each text may join several localization terms with '+', and GetCompiledString looks up
 * each piece and joins the results.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using I2.Loc;
using ArabicSupport;

public class CYEShopItem : MonoBehaviour {
    /// <summary>
    /// Linked by CYEShopController to the saved stock state with the same NameID.
    /// </summary>
    [HideInInspector] public CYEShopItemState ShopItemState;
    public string NameID;
    public GameObject ObjectPrefab;
    public string Name;
    public string Description;
    public int Price;
    
    public Sprite IconSmall;
    public Sprite IconBig;

    // A List Of Prices Per Item Quantity.
    public List<int> PricesPerQuantity = new List<int>();

    public void Start() {
        Name = GetCompiledName();
        Description = GetCompiledDescription();
    }

    public virtual string GetCompiledName() {
        return GetCompiledString(Name);
    }

    public virtual string GetCompiledDescription() {
        return GetCompiledString(Description);
    }

    /// <summary>
    /// Pieces whose lookup returns an empty string are kept verbatim. For example, "TermA+ x2"
    /// gives the translation of TermA followed by " x2" when the second piece has no translation.
    /// </summary>
    public virtual string GetCompiledString(string source_string) {
        if (source_string == null || source_string == string.Empty) {
            return string.Empty;
        }

        string compiledString = string.Empty;

        string[] stringsSplitedBy_plus = source_string.Split('+');
        foreach (string unit in stringsSplitedBy_plus) {
            string compiledPart = unit;
            compiledPart = ScriptLocalization.Get(compiledPart, false);
            if (compiledPart != string.Empty) {
                compiledString += compiledPart;
            }
            else {
                compiledString += unit;
            }
        }

        return compiledString;
    }
}
