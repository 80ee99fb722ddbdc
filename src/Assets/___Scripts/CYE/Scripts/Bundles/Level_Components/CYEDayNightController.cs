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
		LastState = CurrentState;
		CurrentState = newState;
		if (CurrentState == DayNightState.NIGHT)
		{
			if ((bool)NightSet)
			{
				NightSet.SetActive(true);
			}
			if ((bool)MorningSet)
			{
				MorningSet.SetActive(false);
			}
			if ((bool)EveningSet)
			{
				EveningSet.SetActive(false);
			}
			return;
		}
		if (CurrentState == DayNightState.MORNING)
		{
			if ((bool)NightSet)
			{
				NightSet.SetActive(false);
			}
			if ((bool)MorningSet)
			{
				MorningSet.SetActive(true);
			}
			if ((bool)EveningSet)
			{
				EveningSet.SetActive(false);
			}
			return;
		}
		if (CurrentState == DayNightState.EVENING)
		{
			if ((bool)NightSet)
			{
				NightSet.SetActive(false);
			}
			if ((bool)MorningSet)
			{
				MorningSet.SetActive(false);
			}
			if ((bool)EveningSet)
			{
				EveningSet.SetActive(true);
			}
			return;
		}
		if ((bool)NightSet)
		{
			NightSet.SetActive(false);
		}
		if ((bool)MorningSet)
		{
			MorningSet.SetActive(false);
		}
		if ((bool)EveningSet)
		{
			EveningSet.SetActive(false);
		}
	}
}
