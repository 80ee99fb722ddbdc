using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// An entry of the almanach. Under the almanach controller a hint whose children are hints is a category,
/// the others are its pages. A hint placed anywhere else in a scene (on a unit, a building, a battle)
/// discovers the entry of the same NameID when it appears.
/// </summary>
public class CYEAlmanachHint : MonoBehaviour
{
	[System.Serializable]
	public class PersonQuoteSet
	{
		public string PersonQuote = string.Empty;
		public bool IsBarbarianSide;
		public Sprite PersonSprite;
	}

	[System.Serializable]
	public class StatSet
	{
		public string Name = string.Empty;
		public int Count;
		public Sprite IconSprite;
	}

	[System.Serializable]
	public class DescriptionSet
	{
		public List<PersonQuoteSet> PersonQuoteSets = new List<PersonQuoteSet>();
		public string Description = string.Empty;
		public List<StatSet> StatSets = new List<StatSet>();
	}

	[System.Serializable]
	public class StandardSet
	{
		public string Header = string.Empty;
		public string Description = string.Empty;
		public GameObject IllustrationPrefab;
	}

	public string NameID = string.Empty;
	public string Name = string.Empty; // Name of the category.
	public string PageTitle = string.Empty;
	public Sprite IconSprite;

	public DescriptionSet ProfessionDescriptionSet = new DescriptionSet();
	public DescriptionSet BossDescriptionSet = new DescriptionSet();
	public StandardSet StandardHintSet = new StandardSet();

	[HideInInspector]
	public CYEAlmanachHintState AlmanachHintState = null;
	[HideInInspector]
	public bool WasViewed = false;
	[HideInInspector]
	public bool AreSomeFreshHints = false;

	void Start()
	{
		if (GetComponentInParent<CYEMainAlmanachController>())
		{
			Name = GetCompiledString(Name);
			PageTitle = GetCompiledString(PageTitle);
			ProfessionDescriptionSet.Description = GetCompiledString(ProfessionDescriptionSet.Description);
			BossDescriptionSet.Description = GetCompiledString(BossDescriptionSet.Description);
			StandardHintSet.Header = GetCompiledString(StandardHintSet.Header);
			StandardHintSet.Description = GetCompiledString(StandardHintSet.Description);
		}
		else if (CYEMainAlmanachController.Get())
		{
			CYEMainAlmanachController.Get().AddNewHintToAlmanach(NameID);
		}
	}

	string GetCompiledString(string source_string)
	{
		if (source_string == null || source_string == string.Empty)
		{
			return string.Empty;
		}

		string ret_string = string.Empty;
		foreach (string token in source_string.Split('+'))
		{
			string current_string = ScriptLocalization.Get(token, false);
			ret_string += (current_string != null && current_string != string.Empty) ? current_string : token;
		}

		return ret_string;
	}
}
