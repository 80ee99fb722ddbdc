/*
 * Replaces preset codes in a string with rich-text markup, one preset after another in list order.
 * When a RichTextCode and its PresetCode split on braces into the same number of pieces, the
 * pieces are replaced in pairs. The piece between the first '{' and the last '}' is skipped, so
 * the text inside stays as it is.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYERichTextPresets : MonoBehaviour {
	[System.Serializable]
	public class Preset
	{
		public string RichTextCode = string.Empty;
		public string PresetCode = string.Empty;
	}

	public List<Preset> Presets = new List<Preset>();

	public string ReplaceInText(string source)
	{
		string NewString = source;
		char[] separators = new char[] {'{', '}'};

		foreach (Preset preset in Presets)
		{
			string[] COL_1 = preset.RichTextCode.Split(separators);
			string[] COL_2 = preset.PresetCode.Split(separators);

			string ValueToIgnore = string.Empty;
			int start = preset.RichTextCode.IndexOf('{') + 1;
			int end = preset.RichTextCode.LastIndexOf('}');
			// Example: "<b>{x}</b>" gives start 4 and end 5, so ValueToIgnore is "x".
			if (start < end) ValueToIgnore = preset.RichTextCode.Substring(start, end - start);
			
			List<string> NC_1 = new List<string>();
			List<string> NC_2 = new List<string>();

			if (COL_1.Length > 0 && COL_1.Length == COL_2.Length)
			{
				for (int i = 0; i < COL_1.Length; ++i)
				{
					if (COL_1[i] == ValueToIgnore) continue;

					NC_1.Add(COL_1[i]);
					NC_2.Add(COL_2[i]);
				}
			}
			else
			{
				// When the piece counts differ, the whole PresetCode is replaced by the whole
				// RichTextCode.
				NC_1.Add(preset.RichTextCode);
				NC_2.Add(preset.PresetCode);
			}

			for (int i = 0; i < NC_1.Count; ++i)
			{
				// Empty pieces are skipped because string.Replace rejects an empty search string.
				if (string.IsNullOrEmpty(NC_2[i])) continue;
				NewString = NewString.Replace(NC_2[i], NC_1[i]);
			}

		}


		return NewString;
	}
}
