/*
 * Builds the almanach's lists once from its hierarchy and ties each page to its saved discovery
 * record by NameID. Ini takes the direct children that carry a hint as categories and their direct
 * children as pages, then links every discovered record found in the game state controller's
 * AlmanachState. Get and Awake both run Ini, and a repeat call returns at once.
 * AddNewHintToAlmanach appends a fresh record for a NameID not seen before, links it, and recounts
 * the discovered pages. Only pages receive records; categories get just their fresh flag.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The almanach: its categories and entries (the CYEAlmanachHint children of this object) and which of them
/// the player has discovered, kept in the saved CYEAlmanachState.
/// </summary>
public class CYEMainAlmanachController : MonoBehaviour
{
	public class HintsByCategory
	{
		public CYEAlmanachHint AlmanachCategory;
		public List<CYEAlmanachHint> AlmanachHints = new List<CYEAlmanachHint>();
	}

	[HideInInspector]
	public List<HintsByCategory> AlmanachHintsByCategory = new List<HintsByCategory>();
	[HideInInspector]
	public List<CYEAlmanachHint> AllAlmanachHints = new List<CYEAlmanachHint>();
	[HideInInspector]
	public int AvailableHintsToShow = 0;
	[HideInInspector]
	public bool AreSomeFreshHints = false;

	private bool WasIni = false;

	private static CYEMainAlmanachController m_Instance = null;
	public static CYEMainAlmanachController Get()
	{
		if (m_Instance == null)
		{
			m_Instance = (CYEMainAlmanachController)FindObjectOfType(typeof(CYEMainAlmanachController));
		}
		if (m_Instance == null && CYEMainConfig.Get())
		{
			m_Instance = (CYEMainAlmanachController)FindObjectOfType(typeof(CYEMainAlmanachController));
		}
		if (m_Instance)
		{
			// Get runs Ini on every call, but the WasIni check makes each call after the first
			// return at once.
			m_Instance.Ini();
		}

		return m_Instance;
	}

	void Awake()
	{
		// Awake replaces any instance that Get found before.
		m_Instance = this;
		Ini();
	}

	public void Ini()
	{
		if (WasIni)
		{
			return;
		}
		// The flag is set before the lists are filled, so a second call never adds the children
		// twice.
		WasIni = true;

		foreach (Transform child in transform)
		{
			CYEAlmanachHint category = child.GetComponent<CYEAlmanachHint>();
			if (!category)
			{
				continue;
			}

			HintsByCategory hintsByCategory = new HintsByCategory();
			hintsByCategory.AlmanachCategory = category;
			AlmanachHintsByCategory.Add(hintsByCategory);

			foreach (Transform hintChild in child)
			{
				CYEAlmanachHint hint = hintChild.GetComponent<CYEAlmanachHint>();
				if (hint)
				{
					hintsByCategory.AlmanachHints.Add(hint);
					AllAlmanachHints.Add(hint);
				}
			}
		}

		// With no game state controller or no GameState, nothing is linked and the count stays 0.
		CYEAlmanachState almanachState = GetAlmanachState();
		if (almanachState != null && almanachState.DiscoveredHints != null)
		{
			foreach (CYEAlmanachHintState hintState in almanachState.DiscoveredHints)
			{
				LinkHintState(hintState);
			}
		}

		UpdateAvailableHintsToShow();
	}

	/// <summary>
	/// Marks the entry discovered (and fresh, until it is read) in the saved almanach state.
	/// </summary>
	public void AddNewHintToAlmanach(string hintNameID)
	{
		if (hintNameID == null || hintNameID.Length <= 0)
		{
			return;
		}

		CYEAlmanachState almanachState = GetAlmanachState();
		if (almanachState == null)
		{
			return;
		}
		if (almanachState.DiscoveredHints == null)
		{
			almanachState.DiscoveredHints = new List<CYEAlmanachHintState>();
		}

		// A NameID that is already discovered leaves its record unchanged, including its fresh
		// flag.
		foreach (CYEAlmanachHintState discovered in almanachState.DiscoveredHints)
		{
			if (discovered.NameID == hintNameID)
			{
				return;
			}
		}

		CYEAlmanachHintState hintState = new CYEAlmanachHintState();
		hintState.NameID = hintNameID;
		hintState.IsFresh = true;
		almanachState.DiscoveredHints.Add(hintState);

		// Every page with this NameID, even in several categories, gets the same record object.
		LinkHintState(hintState);
		UpdateAvailableHintsToShow();
	}

	private void LinkHintState(CYEAlmanachHintState hintState)
	{
		if (hintState == null || hintState.NameID == null || hintState.NameID.Length <= 0)
		{
			return;
		}

		foreach (HintsByCategory category in AlmanachHintsByCategory)
		{
			foreach (CYEAlmanachHint hint in category.AlmanachHints)
			{
				if (hint && hint.NameID == hintState.NameID)
				{
					hint.AlmanachHintState = hintState;
					// The fresh flags are only ever set to true here; this class never clears
					// them.
					if (hintState.IsFresh)
					{
						AreSomeFreshHints = true;
						category.AlmanachCategory.AreSomeFreshHints = true;
					}
				}
			}
		}
	}

	private void UpdateAvailableHintsToShow()
	{
		// Counts discovered pages, not records. For example, 3 records of which 2 match pages give
		// 2.
		AvailableHintsToShow = 0;
		foreach (CYEAlmanachHint hint in AllAlmanachHints)
		{
			if (hint && hint.AlmanachHintState != null && hint.AlmanachHintState.NameID.Length > 0)
			{
				AvailableHintsToShow++;
			}
		}
	}

	private CYEAlmanachState GetAlmanachState()
	{
		if (!CYEGameStateController.Get() || CYEGameStateController.Get().GameState == null)
		{
			return null;
		}

		// A missing AlmanachState is created inside the game state, so records added later belong
		// to the object that gets serialized.
		if (CYEGameStateController.Get().GameState.AlmanachState == null)
		{
			CYEGameStateController.Get().GameState.AlmanachState = new CYEAlmanachState();
		}

		return CYEGameStateController.Get().GameState.AlmanachState;
	}
}
