// Stand-in for UnityEngine.SortingLayer: named sorting layers; a name gets an id the first time it is used.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct SortingLayer
	{
		private static readonly List<string> s_Names = new List<string> { "Default" };

		public static int NameToID(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			int index = s_Names.IndexOf(name);
			// Unity creates no layer at run time; this stub registers any new name.
			if (index < 0)
			{
				s_Names.Add(name);
				index = s_Names.Count - 1;
			}
			return index;
		}

		public static string IDToName(int id)
		{
			if (id < 0 || id >= s_Names.Count) return "<unknown layer>";
			return s_Names[id];
		}
	}
}
