/*
 * Records which almanac hints have been discovered and merges another list of hint states into
 * them, matching entries by NameID. A matched hint stays fresh only if both sides mark it fresh,
 * and an unmatched hint is copied into a new entry at the end of DiscoveredHints.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 年鉴信息的状态
/// </summary>
[System.Serializable]
public class CYEAlmanachHintState {

	//==========================================================================================================================================

	/// <summary>
	/// 信息名称编号
	/// </summary>
	public string NameID;

	/// <summary>
	/// 是新鲜
	/// </summary>
	public bool IsFresh = false;
}




/// <summary>
/// 年鉴的状态
/// </summary>
[System.Serializable]
public class CYEAlmanachState {

	//==========================================================================================================================================

	/// <summary>
	/// 发现的信息
	/// </summary>
	public List<CYEAlmanachHintState> DiscoveredHints = new List<CYEAlmanachHintState>();

	//==========================================================================================================================================

	/// <summary>
	/// 合并信息
	/// </summary>
	/// <param name="hints">Hints.</param>
	public bool Merge(List<CYEAlmanachHintState> hints)
	{
		// Nothing below changes this flag, so Merge returns true for every input, including null.
		bool ret = true;

		if (hints != null) {

			foreach (CYEAlmanachHintState hint in hints) {

				bool found = false;

				if (DiscoveredHints == null) {
					DiscoveredHints = new List<CYEAlmanachHintState>();
				}

				foreach (CYEAlmanachHintState disc in DiscoveredHints) {
					if (hint.NameID == disc.NameID) {
						// Freshness is combined with AND: true here and false incoming gives
						// false, so a hint that either list marks not fresh ends up not fresh.
						disc.IsFresh = disc.IsFresh && hint.IsFresh;
						found = true;
						break;
					}
				}

				if (!found) {

					// A new object is built instead of adding the incoming one, so this state
					// keeps its own copy. A later incoming hint with the same NameID then matches
					// this copy.
					CYEAlmanachHintState new_hint = new CYEAlmanachHintState();
					new_hint.IsFresh = hint.IsFresh;
					new_hint.NameID = hint.NameID;

					DiscoveredHints.Add(new_hint);

				}

			}

		}

		return ret;
	}
}
