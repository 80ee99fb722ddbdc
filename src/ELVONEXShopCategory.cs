/*
 * Holds a shop category's display data and, in Start, replaces Name and Description with localized
 * text built by GetCompiledString.
 */
using UnityEngine;
using I2.Loc;

public class CYEShopCategory : MonoBehaviour
{
    public string NameID;
    public string Name; //Name of category
    public string Description;
    public Sprite IconSmall;
    public Sprite IconBig;

    [HideInInspector]
    public bool IsSomeFreshDelivery = false;

    public void Start()
    {
        Name = GetCompiledName();
        Description = GetCompiledDescription();
    }

    public virtual string GetCompiledName()
    {
        return GetCompiledString(Name);
    }

    public virtual string GetCompiledDescription()
    {
        return GetCompiledString(Description);
    }

    /// <summary>
    /// Splits on '+', localizes each token through ScriptLocalization and joins the results with no
    /// separator. A token whose lookup gives an empty string is kept as written. E.g. "a+b" where
    /// only "a" translates to "Hi " gives "Hi b".
    /// </summary>
    public virtual string GetCompiledString(string source_string)
    {
        if (source_string == null || source_string == string.Empty)
        {
            return string.Empty;
        }

        string ret_string = string.Empty;
        string[] tokens = source_string.Split(new char[] { '+' });
        foreach (string token in tokens)
        {
            string current_string = token;
            current_string = ScriptLocalization.Get(current_string, false);
            if (current_string != string.Empty)
            {
                ret_string += current_string;
            }
            else
            {
                ret_string += token;
            }
        }

        return ret_string;
    }
}
