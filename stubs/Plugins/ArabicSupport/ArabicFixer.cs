// Stand-in for the ArabicSupport package's ArabicFixer: a small working replacement, written from what
// it has to do. Unity's text drawing neither joins Arabic letters nor lays out right-to-left, so Fix:
// - gives each basic Arabic letter (U+0621..U+064A) its contextual presentation form (isolated, initial,
//   medial, final; Unicode Arabic Presentation Forms-B) from its neighbours, and joins lam + alef into
//   the lam-alef ligature; harakat (U+064B..U+0652) are see-through for joining and kept or dropped;
// - puts each line in display order for a left-to-right renderer: reversed, with runs of Latin letters
//   and digits kept in reading order, brackets mirrored, and marks kept after their letter;
// - optionally writes the digits of Arabic lines as Arabic-Indic digits.
// A line without Arabic letters comes back as it was.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
	public static class ArabicFixer
	{
		// Forms per letter from U+0621: isolated, final, initial, medial (0 = the letter has no such form).
		static readonly int[,] Forms =
		{
			{ 0xFE80, 0, 0, 0 },                // 0621 hamza
			{ 0xFE81, 0xFE82, 0, 0 },           // 0622 alef with madda above
			{ 0xFE83, 0xFE84, 0, 0 },           // 0623 alef with hamza above
			{ 0xFE85, 0xFE86, 0, 0 },           // 0624 waw with hamza above
			{ 0xFE87, 0xFE88, 0, 0 },           // 0625 alef with hamza below
			{ 0xFE89, 0xFE8A, 0xFE8B, 0xFE8C }, // 0626 yeh with hamza above
			{ 0xFE8D, 0xFE8E, 0, 0 },           // 0627 alef
			{ 0xFE8F, 0xFE90, 0xFE91, 0xFE92 }, // 0628 beh
			{ 0xFE93, 0xFE94, 0, 0 },           // 0629 teh marbuta
			{ 0xFE95, 0xFE96, 0xFE97, 0xFE98 }, // 062A teh
			{ 0xFE99, 0xFE9A, 0xFE9B, 0xFE9C }, // 062B theh
			{ 0xFE9D, 0xFE9E, 0xFE9F, 0xFEA0 }, // 062C jeem
			{ 0xFEA1, 0xFEA2, 0xFEA3, 0xFEA4 }, // 062D hah
			{ 0xFEA5, 0xFEA6, 0xFEA7, 0xFEA8 }, // 062E khah
			{ 0xFEA9, 0xFEAA, 0, 0 },           // 062F dal
			{ 0xFEAB, 0xFEAC, 0, 0 },           // 0630 thal
			{ 0xFEAD, 0xFEAE, 0, 0 },           // 0631 reh
			{ 0xFEAF, 0xFEB0, 0, 0 },           // 0632 zain
			{ 0xFEB1, 0xFEB2, 0xFEB3, 0xFEB4 }, // 0633 seen
			{ 0xFEB5, 0xFEB6, 0xFEB7, 0xFEB8 }, // 0634 sheen
			{ 0xFEB9, 0xFEBA, 0xFEBB, 0xFEBC }, // 0635 sad
			{ 0xFEBD, 0xFEBE, 0xFEBF, 0xFEC0 }, // 0636 dad
			{ 0xFEC1, 0xFEC2, 0xFEC3, 0xFEC4 }, // 0637 tah
			{ 0xFEC5, 0xFEC6, 0xFEC7, 0xFEC8 }, // 0638 zah
			{ 0xFEC9, 0xFECA, 0xFECB, 0xFECC }, // 0639 ain
			{ 0xFECD, 0xFECE, 0xFECF, 0xFED0 }, // 063A ghain
			{ 0, 0, 0, 0 },                     // 063B
			{ 0, 0, 0, 0 },                     // 063C
			{ 0, 0, 0, 0 },                     // 063D
			{ 0, 0, 0, 0 },                     // 063E
			{ 0, 0, 0, 0 },                     // 063F
			{ 0x0640, 0x0640, 0x0640, 0x0640 }, // 0640 tatweel
			{ 0xFED1, 0xFED2, 0xFED3, 0xFED4 }, // 0641 feh
			{ 0xFED5, 0xFED6, 0xFED7, 0xFED8 }, // 0642 qaf
			{ 0xFED9, 0xFEDA, 0xFEDB, 0xFEDC }, // 0643 kaf
			{ 0xFEDD, 0xFEDE, 0xFEDF, 0xFEE0 }, // 0644 lam
			{ 0xFEE1, 0xFEE2, 0xFEE3, 0xFEE4 }, // 0645 meem
			{ 0xFEE5, 0xFEE6, 0xFEE7, 0xFEE8 }, // 0646 noon
			{ 0xFEE9, 0xFEEA, 0xFEEB, 0xFEEC }, // 0647 heh
			{ 0xFEED, 0xFEEE, 0, 0 },           // 0648 waw
			{ 0xFEEF, 0xFEF0, 0, 0 },           // 0649 alef maksura
			{ 0xFEF1, 0xFEF2, 0xFEF3, 0xFEF4 }, // 064A yeh
		};

		const char Lam = '\u0644';

		public static string Fix(string str)
		{
			return Fix(str, true, false);
		}

		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			if (string.IsNullOrEmpty(str))
			{
				return str;
			}
			string[] lines = str.Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				lines[i] = FixLine(lines[i], showTashkeel, useHinduNumbers);
			}
			return string.Join("\n", lines);
		}

		static string FixLine(string line, bool showTashkeel, bool useHinduNumbers)
		{
			bool hasArabic = false;
			foreach (char c in line)
			{
				hasArabic |= IsLetter(c);
			}
			if (!hasArabic)
			{
				return line;
			}
			string shaped = Shape(line, showTashkeel);
			if (useHinduNumbers)
			{
				StringBuilder digits = new StringBuilder(shaped);
				for (int i = 0; i < digits.Length; i++)
				{
					if (digits[i] >= '0' && digits[i] <= '9')
					{
						digits[i] = (char)(0x0660 + digits[i] - '0');
					}
				}
				shaped = digits.ToString();
			}
			return ToDisplayOrder(shaped);
		}

		// ---- joining ----

		static bool IsLetter(char c)
		{
			return c >= '\u0621' && c <= '\u064A' && Forms[c - 0x0621, 0] != 0;
		}

		static bool IsMark(char c)
		{
			return c >= '\u064B' && c <= '\u0652';
		}

		static bool IsAlef(char c)
		{
			return c == '\u0622' || c == '\u0623' || c == '\u0625' || c == '\u0627';
		}

		// Joins the letter after it (has initial and medial forms).
		static bool JoinsForward(char c)
		{
			return IsLetter(c) && Forms[c - 0x0621, 2] != 0;
		}

		// Joins the letter before it (has a final form).
		static bool JoinsBackward(char c)
		{
			return IsLetter(c) && Forms[c - 0x0621, 1] != 0;
		}

		static int NextBase(string s, int i)
		{
			for (int j = i + 1; j < s.Length; j++)
			{
				if (!IsMark(s[j]))
				{
					return j;
				}
			}
			return -1;
		}

		static string Shape(string s, bool showTashkeel)
		{
			StringBuilder result = new StringBuilder(s.Length);
			char previous = '\0';
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (IsMark(c))
				{
					if (showTashkeel)
					{
						result.Append(c);
					}
					continue;
				}
				if (!IsLetter(c))
				{
					result.Append(c);
					previous = c;
					continue;
				}
				bool joinedBefore = JoinsForward(previous) && JoinsBackward(c);
				int next = NextBase(s, i);
				char nextChar = next < 0 ? '\0' : s[next];
				if (c == Lam && IsAlef(nextChar))
				{
					result.Append(LamAlef(nextChar, joinedBefore));
					for (int m = i + 1; m < next; m++)
					{
						if (showTashkeel)
						{
							result.Append(s[m]);
						}
					}
					i = next;
					previous = nextChar; // an alef: nothing joins after it
					continue;
				}
				bool joinsAfter = JoinsForward(c) && JoinsBackward(nextChar);
				int form;
				if (joinedBefore && joinsAfter)
				{
					form = 3;
				}
				else if (joinedBefore)
				{
					form = 1;
				}
				else if (joinsAfter)
				{
					form = 2;
				}
				else
				{
					form = 0;
				}
				result.Append((char)Forms[c - 0x0621, form]);
				previous = c;
			}
			return result.ToString();
		}

		static char LamAlef(char alef, bool joinedBefore)
		{
			int isolated;
			switch (alef)
			{
				case '\u0622': isolated = 0xFEF5; break;
				case '\u0623': isolated = 0xFEF7; break;
				case '\u0625': isolated = 0xFEF9; break;
				default: isolated = 0xFEFB; break;
			}
			return (char)(joinedBefore ? isolated + 1 : isolated);
		}

		// ---- display order ----

		static bool IsArabicScript(char c)
		{
			return (c >= '\u0600' && c <= '\u06FF') || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
		}

		// Latin letters and digits (also Arabic-Indic digits, which are read left to right).
		static bool IsLeftToRight(char c)
		{
			if (c >= '\u0660' && c <= '\u0669')
			{
				return true;
			}
			return char.IsLetterOrDigit(c) && !IsArabicScript(c);
		}

		static bool IsRightToLeft(char c)
		{
			return IsArabicScript(c) && !IsLeftToRight(c);
		}

		static char Mirror(char c)
		{
			switch (c)
			{
				case '(': return ')';
				case ')': return '(';
				case '[': return ']';
				case ']': return '[';
				case '{': return '}';
				case '}': return '{';
				case '<': return '>';
				case '>': return '<';
				default: return c;
			}
		}

		static string ToDisplayOrder(string s)
		{
			// Cut the line into runs: left-to-right runs (from a Latin letter or digit to the last one
			// before the next Arabic letter) kept as they are, and right-to-left runs (the rest) reversed;
			// then the runs go in reverse order.
			List<string> runs = new List<string>();
			int i = 0;
			while (i < s.Length)
			{
				if (IsLeftToRight(s[i]))
				{
					int end = i;
					for (int j = i; j < s.Length && !IsRightToLeft(s[j]); j++)
					{
						if (IsLeftToRight(s[j]))
						{
							end = j;
						}
					}
					runs.Add(s.Substring(i, end - i + 1));
					i = end + 1;
				}
				else
				{
					int start = i;
					while (i < s.Length && !IsLeftToRight(s[i]))
					{
						i++;
					}
					runs.Add(ReverseRun(s.Substring(start, i - start)));
				}
			}
			runs.Reverse();
			return string.Concat(runs);
		}

		// Reverses a right-to-left run, keeping each letter's marks after it and mirroring brackets.
		static string ReverseRun(string run)
		{
			List<string> clusters = new List<string>();
			for (int i = 0; i < run.Length; i++)
			{
				if (IsMark(run[i]) && clusters.Count > 0)
				{
					clusters[clusters.Count - 1] += run[i];
				}
				else
				{
					clusters.Add(Mirror(run[i]).ToString());
				}
			}
			clusters.Reverse();
			return string.Concat(clusters);
		}
	}
}
