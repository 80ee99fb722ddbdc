// Stand-in for I2 Localization (namespace I2.Loc): LocalizationManager, ScriptLocalization and the
// Localize component. A small working replacement:
// - The terms and their texts per language are a table read from the languages CSV that ships inside
//   this assembly (I2Loc/I2Languages.csv: the terms the code names, in English, Polish, French, German and
//   Russian) and from whatever the host or a test adds. CSV form: a header "Key,<Language> [<code>],..."
//   then one row per term; fields may be quoted ("" for a quote, newlines allowed inside quotes).
// - GetTermTranslation / ScriptLocalization.Get give the current language's text, or string.Empty for a
//   term with no entry (the game's callers test for the empty string); for a right-to-left language the
//   text goes through ArabicSupport.ArabicFixer when FixForRTL is asked.
// - Setting CurrentLanguage or CurrentLanguageCode ("en-US" also picks "en") relocalises every active
//   Localize component (its Term sets the Text of its GameObject) and raises OnLocalizeEvent.
// Host/test API:
//   static void LocalizationManager.LoadCSV(string csvText)
//   static void LocalizationManager.AddTerm(string term, string language, string text)
//       language: "French" or "French [fr]" (a new language is added with that code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		class Language
		{
			public string Name;
			public string Code;
		}

		static readonly List<Language> languages = new List<Language>();
		// term -> language name -> text
		static readonly Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>();
		static string currentLanguage = string.Empty;
		static bool loaded;

		public static event Action OnLocalizeEvent;

		public static string CurrentLanguage
		{
			get
			{
				EnsureLoaded();
				return currentLanguage;
			}
			set
			{
				EnsureLoaded();
				Language language = languages.Find(l => string.Equals(l.Name, value, StringComparison.OrdinalIgnoreCase));
				if (language != null && language.Name != currentLanguage)
				{
					currentLanguage = language.Name;
					LocalizeAll();
				}
			}
		}

		public static string CurrentLanguageCode
		{
			get
			{
				EnsureLoaded();
				Language language = languages.Find(l => l.Name == currentLanguage);
				return language == null ? string.Empty : language.Code;
			}
			set
			{
				EnsureLoaded();
				if (string.IsNullOrEmpty(value))
				{
					return;
				}
				Language language = languages.Find(l => string.Equals(l.Code, value, StringComparison.OrdinalIgnoreCase));
				if (language == null)
				{
					string wantedBase = BaseCode(value);
					language = languages.Find(l => string.Equals(BaseCode(l.Code), wantedBase, StringComparison.OrdinalIgnoreCase));
				}
				if (language != null)
				{
					CurrentLanguage = language.Name;
				}
			}
		}

		public static bool IsRight2Left
		{
			get
			{
				string code = BaseCode(CurrentLanguageCode).ToLowerInvariant();
				return code == "ar" || code == "he" || code == "fa" || code == "ur";
			}
		}

		public static List<string> GetAllLanguages()
		{
			EnsureLoaded();
			return languages.ConvertAll(l => l.Name);
		}

		public static string GetTermTranslation(string term)
		{
			return GetTermTranslation(term, true);
		}

		public static string GetTermTranslation(string term, bool fixForRTL)
		{
			EnsureLoaded();
			Dictionary<string, string> texts;
			string text;
			if (term == null || !terms.TryGetValue(term, out texts) || !texts.TryGetValue(currentLanguage, out text) || text == null)
			{
				return string.Empty;
			}
			if (fixForRTL && IsRight2Left)
			{
				text = ArabicSupport.ArabicFixer.Fix(text);
			}
			return text;
		}

		public static void LocalizeAll()
		{
			foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
			{
				if (localize != null)
				{
					localize.OnLocalize();
				}
			}
			if (OnLocalizeEvent != null)
			{
				OnLocalizeEvent();
			}
		}

		public static void AddTerm(string term, string language, string text)
		{
			EnsureLoaded();
			Language added = AddLanguage(language);
			Dictionary<string, string> texts;
			if (!terms.TryGetValue(term, out texts))
			{
				texts = new Dictionary<string, string>();
				terms[term] = texts;
			}
			texts[added.Name] = text;
		}

		public static void LoadCSV(string csvText)
		{
			EnsureLoaded();
			Read(csvText);
		}

		// ---- internals ----

		static void EnsureLoaded()
		{
			if (loaded)
			{
				return;
			}
			loaded = true;
			using (Stream stream = typeof(LocalizationManager).Assembly.GetManifestResourceStream("I2Languages.csv"))
			{
				if (stream == null)
				{
					Debug.LogError("I2 stand-in: the languages CSV is missing.");
					return;
				}
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
				{
					Read(reader.ReadToEnd());
				}
			}
		}

		static void Read(string csvText)
		{
			List<List<string>> rows = ParseCsv(csvText);
			if (rows.Count == 0)
			{
				return;
			}
			List<Language> columns = new List<Language>();
			for (int c = 1; c < rows[0].Count; c++)
			{
				columns.Add(AddLanguage(rows[0][c]));
			}
			for (int r = 1; r < rows.Count; r++)
			{
				List<string> row = rows[r];
				if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
				{
					continue;
				}
				for (int c = 1; c < row.Count && c <= columns.Count; c++)
				{
					AddTerm(row[0], columns[c - 1].Name, row[c]);
				}
			}
		}

		// "French [fr]" or "French"; the first language added becomes the current one.
		static Language AddLanguage(string header)
		{
			string name = header.Trim();
			string code = string.Empty;
			int open = name.IndexOf('[');
			int close = name.IndexOf(']');
			if (open >= 0 && close > open)
			{
				code = name.Substring(open + 1, close - open - 1).Trim();
				name = name.Substring(0, open).Trim();
			}
			Language language = languages.Find(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
			if (language == null)
			{
				language = new Language();
				language.Name = name;
				languages.Add(language);
				if (currentLanguage.Length == 0)
				{
					currentLanguage = name;
				}
			}
			if (code.Length > 0)
			{
				language.Code = code;
			}
			else if (language.Code == null)
			{
				language.Code = string.Empty;
			}
			return language;
		}

		static string BaseCode(string code)
		{
			if (code == null)
			{
				return string.Empty;
			}
			int dash = code.IndexOf('-');
			return dash < 0 ? code : code.Substring(0, dash);
		}

		static List<List<string>> ParseCsv(string text)
		{
			List<List<string>> rows = new List<List<string>>();
			List<string> row = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			bool any = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted)
				{
					if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else if (c == '"')
					{
						quoted = false;
					}
					else
					{
						field.Append(c);
					}
					continue;
				}
				if (c == '"')
				{
					quoted = true;
					any = true;
				}
				else if (c == ',')
				{
					row.Add(field.ToString());
					field.Length = 0;
					any = true;
				}
				else if (c == '\n' || c == '\r')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					{
						i++;
					}
					if (any || field.Length > 0)
					{
						row.Add(field.ToString());
						rows.Add(row);
					}
					row = new List<string>();
					field.Length = 0;
					any = false;
				}
				else
				{
					field.Append(c);
					any = true;
				}
			}
			if (any || field.Length > 0)
			{
				row.Add(field.ToString());
				rows.Add(row);
			}
			return rows;
		}
	}

	public static class ScriptLocalization
	{
		public static string Get(string Term)
		{
			return LocalizationManager.GetTermTranslation(Term, true);
		}

		public static string Get(string Term, bool FixForRTL)
		{
			return LocalizationManager.GetTermTranslation(Term, FixForRTL);
		}
	}

	// Puts the current language's text of its Term into the Text of its GameObject (when enabled, and
	// again whenever the language changes). A term with no entry leaves the text as it is.
	public class Localize : MonoBehaviour
	{
		public string mTerm = string.Empty;

		public string Term
		{
			get { return mTerm; }
			set { SetTerm(value); }
		}

		public void SetTerm(string term)
		{
			mTerm = term;
			OnLocalize();
		}

		void OnEnable()
		{
			OnLocalize();
		}

		public void OnLocalize()
		{
			if (!isActiveAndEnabled || string.IsNullOrEmpty(mTerm))
			{
				return;
			}
			string translation = LocalizationManager.GetTermTranslation(mTerm, true);
			if (translation.Length == 0)
			{
				return;
			}
			Text text = GetComponent<Text>();
			if (text != null)
			{
				text.text = translation;
			}
		}
	}
}
