/*
 * Shows one of three scene object sets to match the current day-night phase, or hides all of them
 * for DAY. Start applies the state chosen in the inspector. Update applies it again whenever
 * CurrentState differs from LastState, so changing CurrentState at runtime switches the sets.
 */
using UnityEngine;

public class CYEDayNightController : MonoBehaviour
{
	public enum DayNightState
	{
		DAY,
		NIGHT,
		MORNING,
		EVENING
	}

	public DayNightState CurrentState;

	public DayNightState LastState;

	public GameObject NightSet;

	public GameObject MorningSet;

	public GameObject EveningSet;

	private void Start()
	{
		this.SetNewState(CurrentState);
	}

	private void Update()
	{
		if (CurrentState != LastState)
		{
			this.SetNewState(CurrentState);
		}
	}

	private void SetNewState(DayNightState newState)
	{
		// LastState is copied before the assignment, so after each call from Start or Update both
		// fields hold newState. Update then does nothing until CurrentState changes again.
		LastState = CurrentState;
		CurrentState = newState;
		if (CurrentState == DayNightState.NIGHT)
		{
			if (NightSet)
			{
				NightSet.SetActive(true);
			}
			if (MorningSet)
			{
				MorningSet.SetActive(false);
			}
			if (EveningSet)
			{
				EveningSet.SetActive(false);
			}
			return;
		}
		if (CurrentState == DayNightState.MORNING)
		{
			if (NightSet)
			{
				NightSet.SetActive(false);
			}
			if (MorningSet)
			{
				MorningSet.SetActive(true);
			}
			if (EveningSet)
			{
				EveningSet.SetActive(false);
			}
			return;
		}
		if (CurrentState == DayNightState.EVENING)
		{
			if (NightSet)
			{
				NightSet.SetActive(false);
			}
			if (MorningSet)
			{
				MorningSet.SetActive(false);
			}
			if (EveningSet)
			{
				EveningSet.SetActive(true);
			}
			return;
		}
		// DAY, and any other value, falls through to here and hides all three sets. Null set
		// references are skipped in every branch.
		if (NightSet)
		{
			NightSet.SetActive(false);
		}
		if (MorningSet)
		{
			MorningSet.SetActive(false);
		}
		if (EveningSet)
		{
			EveningSet.SetActive(false);
		}
	}
}
