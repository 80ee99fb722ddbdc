/*
 * Judges a squad move given as a squad, its path and a count of people to send. CheckConditions
 * stores these and tests them against LegalTiles, an optional finger path, people limits, the
 * squad type and the other conditions on the same CYEStuffToShow, then latches a success.
 * CheckCondition reports that latch once and clears it. IniCondition adds the set once to the
 * world's AllInterruptActionConditions list.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEInterruptActionConditionSet : CYEConditionBase {

	bool wasMet = false;

	public List<CYETileController> LegalTiles = new List<CYETileController>();
	public bool OnlyAsDestiny = false;
	public CYEFingerDrawPath MustDrawFingerPath = null;

	public bool ForceLegalTilesAsDestination = false;

	List<Vector3> CurrentPath = null;
	CYESquadController CurrentSquad = null;

	public float MinPeopleToSendCount = 0.0f;
	public float MaxPeopleToSendCount = 0.0f;
	float CurrentPeopleToSendCount = 0.0f;

	public string InvalidTileByTagName = "Invalid";

	public string RequairedSquadTypeToSend = string.Empty;

	public override void IniCondition () {
		base.IniCondition ();

		UpdateTileList (LegalTiles);

		bool ReqToAdd = false;
		// The set is added only when it is not already in the list, so repeated init does not add
		// a duplicate.
		foreach (CYEInterruptActionConditionSet ciacs in CYEWorldController.Get().AllInterruptActionConditions) {
			if (ciacs == this) {
				ReqToAdd = true;
			}
		}
		if (!ReqToAdd) {
			CYEWorldController.Get().AllInterruptActionConditions.Add (this);
		}
	}

	void UpdateTileList(List<CYETileController> list)
	{
		while (list.Remove(null)){}
		
		// An empty list is filled with every world tile, and the path test below treats such a
		// full list as unmet.
		if (list.Count == 1 && list[0])
		{
			
		}
		else if (list.Count <= 0)
		{
			foreach (CYETileController wtc in CYEWorldController.Get().AllTiles)
			{
				
				bool debug_skip = false;
				foreach (CYETileController wtil in list)
				{
					if (wtil && wtil == wtc)
					{
						debug_skip = true;
					}
				}
				if (!debug_skip)
				{
					list.Add(wtc);
				}
			}
		}
	}

	public void DrawDebug()
	{
		if (!isActiveAndEnabled)
		{
			return;
		}
	}

	public override bool CheckCondition()
	{
		// One-shot latch: true once after a successful CheckConditions, then false until the next
		// success.
		if (wasMet) {
			wasMet = false;
			return true;
		}

		return false;
	}

	public bool CheckConditions(CYESquadController squad, List<Vector3> current_path, float people_to_send_count)
	{
		wasMet = false;
		CurrentSquad = squad;
		CurrentPath = current_path;
		CurrentPeopleToSendCount = people_to_send_count;
		
		if (!WasIni)
		{
			IniCondition();
		}
		
		bool res = false;
		
		if (!base.CheckCondition())
		{
			return false;
		}

		bool IsPathMet = (CurrentPath == null || CurrentPath.Count <= 0) && (LegalTiles.Count > 0 || MustDrawFingerPath != null);
        bool IsNeedPeopleToSendCheckMet = CurrentPeopleToSendCount <= 0;
        bool IsSquadTypeMet = (RequairedSquadTypeToSend == string.Empty);

        bool IsBeforConditionsMet = false;
        CYEStuffToShow sts = GetComponent<CYEStuffToShow>();
        int conditions_count = 0;
        int conditions_mets_count = 0;
        // Every other active and enabled condition on the same CYEStuffToShow must pass, and
        // having none counts as passing. This runs their own CheckCondition along with any state
        // it changes.
        foreach (CYEConditionBase cndB in sts.Conditions)
        {
            if (cndB == this || !cndB.isActiveAndEnabled)
            {
                continue;
            }
            conditions_count++;
            if (cndB.CheckCondition()) {
                conditions_mets_count++;
            }
        }
        if (conditions_count == 0 || conditions_mets_count>= conditions_count)
        {
            IsBeforConditionsMet = true;
        }

		if (CurrentSquad && RequairedSquadTypeToSend.Contains(CurrentSquad.SquadType))
        {
            IsSquadTypeMet = true;
        }

        if (CurrentPeopleToSendCount > 0)
		{
            // Met when the count falls outside the limits: with Min 5 and Max 10, sending 12 or 3
            // is met and 7 is not; a Max of 0 turns off the upper limit.
            if (CurrentPeopleToSendCount < MinPeopleToSendCount || (MaxPeopleToSendCount > 0 && CurrentPeopleToSendCount > MaxPeopleToSendCount))
			{
				IsNeedPeopleToSendCheckMet = true;
			}
		}

		if (CurrentPath != null && CurrentPath.Count > 0)
		{
			// A legal list as long as AllTiles, such as one filled by the empty-list fallback,
			// makes the path part unmet.
			if ((LegalTiles.Count == 0 && MustDrawFingerPath == null) || LegalTiles.Count >= CYEWorldController.Get().AllTiles.Length)
			{
				IsPathMet = false;
			}
			else
			{
				IsPathMet = true;
				if (OnlyAsDestiny)
				{
					CYETileController vt = CYEWorldController.Get().GetTileControllerAt(CurrentPath[CurrentPath.Count-1]);
					foreach (CYETileController t in LegalTiles) {
						if (vt == t) {
							IsPathMet = false;
							break;
						}
					}
				}
				// The walk skips points with no tile and the squad's own tile. Each tile sets
				// IsPathMet to true, or to false if it is legal, so the last tile examined decides
				// and overwrites the destination result. Example with legal tile L and squad tile
				// S: [S, L, X] ends true, [S, X, L] ends false. With ForceLegalTilesAsDestination
				// the walk stops at the first non-legal tile.
				if (!OnlyAsDestiny || !ForceLegalTilesAsDestination)
				{
					bool wasLegalTileInPath = false;
					foreach (Vector3 v in CurrentPath)
					{
						CYETileController vt = CYEWorldController.Get().GetTileControllerAt(v);
						if (vt)
						{
							if (vt == CurrentSquad.SquadTile) {
								continue;
							}
							IsPathMet = true;
							foreach (CYETileController t in LegalTiles)
							{
								if (vt == t)
								{
									wasLegalTileInPath = true;
									IsPathMet = false;
									break;
								}
							}
							if (ForceLegalTilesAsDestination && IsPathMet) {
								Debug.Log("ForceLegalTilesAsDestination && pathOK");
								break;
							}
						}
					}
					// A path that never touches a legal tile returns false here, before the
					// finger-path and people tests run.
					if (!wasLegalTileInPath && !ForceLegalTilesAsDestination)
					{
						return false;
					}
				}
			}

			if (!IsPathMet && MustDrawFingerPath)
			{
				IsPathMet = false;
                int path_index = CurrentPath.Count-1;
                // The finger path is matched backwards against the end of the path, and mismatched
                // finger tiles whose names contain InvalidTileByTagName are skipped. Example:
                // finger [A, B, C] with path [B, C] matches fully and stays unmet, while path [X,
                // C] mismatches at B and sets the path part met.
                for (int i = MustDrawFingerPath.TilesList.Count-1; i >= 0; i--)
				{
					CYETileController vt = CYEWorldController.Get().GetTileControllerAt(CurrentPath[path_index]);
					if (MustDrawFingerPath.TilesList[i] == vt)
					{
						path_index--;
                        if (path_index < 0)
                        {
                            break;
                        }
                    }
					else
					{
						if (InvalidTileByTagName.Length > 0 && MustDrawFingerPath.TilesList[i].name.Contains(InvalidTileByTagName))
						{
							Debug.Log("AAAAAAAAAAAAAAAAA " + MustDrawFingerPath.TilesList[i].name);
						}
						else
						{
							IsPathMet = true;
							Debug.Log("MustDrawFingerPath.TilesList[i] != vt");
							break;
						}
					}
				}
			}
        }

		if (IsSquadTypeMet && IsBeforConditionsMet) {
			if (IsPathMet || IsNeedPeopleToSendCheckMet) {
				res = true;
				wasMet = true;
			}
		}

        return res;
	}
}
