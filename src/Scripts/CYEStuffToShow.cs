/*
 * Decides when a piece of UI content is shown. Each frame it checks the condition components on
 * its own GameObject and, when they pass, asks the world controller to show it. On the frame after
 * a show, it records the name in global or campaign state, so ShowOnlyOnce items stay hidden
 * later, and it queues any follow-up item. Awake gathers the conditions, UpdateShowState loads the
 * recorded state, and Start initializes the conditions, which Update skips until then.
 */
using System.Collections.Generic;

using UnityEngine;

public class CYEStuffToShow : MonoBehaviour
{
	public bool OnlyDuringGame = true;

	[HideInInspector]
	public bool WasShow;
	bool PrevWasShow;
	[HideInInspector]
	public bool CanShow;
	public bool ShowOnlyInMainBattle;
	public bool ShowOnlyOnce;
	public bool ShowAlways;
	public bool IsGlobalStuff;
	public CYEStuffToShow NextStuffToShow;
	
	[HideInInspector]
	public List<CYEConditionBase> Conditions = new List<CYEConditionBase>();
	
	bool WasAwake;
	bool WasSomeUpdateShowState;

	public void Awake()
	{
		// The guard makes repeated calls do the setup only once, including direct calls, since
		// Awake is public.
		if (WasAwake)
			return;

		WasAwake = true;
		WasShow = false;

		Conditions.Clear();
		var comps = GetComponents<CYEConditionBase>();
		foreach (var comp in comps)
		{
			// Only components enabled at this moment are collected; ones enabled later are never
			// checked.
			if (comp.enabled)
				Conditions.Add(comp);
		}
	}

	public void UpdateShowState()
	{
		// Already recorded items start as shown, with PrevWasShow also set, so Update neither
		// records nor queues them again.
		if (ShowOnlyOnce && CYEWorldController.Get().CheckWasShown(name, IsGlobalStuff))
		{
            WasShow = true;
            PrevWasShow = true;
		}

		WasSomeUpdateShowState = true;
	}

	public void Start()
	{
		if (!WasSomeUpdateShowState)
			UpdateShowState();

		foreach (var c in Conditions)
		{
			c.IniCondition();
		}
	}

	public void Update()
	{
		if (!WasAwake)
			return;

		// While paused with OnlyDuringGame set, no conditions are checked.
		if (WasShow || (OnlyDuringGame && Time.timeScale <= 0))
		{
			// This runs once, on the first Update after WasShow became true.
			if (WasShow && !PrevWasShow)
			{
				if (!ShowAlways && !CYEWorldController.Get().CheckWasShown(name, IsGlobalStuff))
				{
					if (IsGlobalStuff)
						CYEGameStateController.Get().GameState.ShownGlobalStuff.Add(name);
					else
						CYEGameStateController.Get().CurrentCampaign.ShownStuff.Add(name);
				}

                PrevWasShow = true;
                if (NextStuffToShow)
				{
					Debug.Log("NextStuffToShow " + NextStuffToShow);
					CYEWorldController.Get().QueueStuffToShow(NextStuffToShow);
				}

                // Clearing both flags makes the conditions be checked again on the next frame.
                if (ShowAlways)
                {
                    WasShow = false;
                    PrevWasShow = false;
                }
            }

			return;
		}
		if (ShowOnlyInMainBattle && CYEWorldController.Get().BattleState != null && CYEWorldController.Get().BattleState.WasWon)
		{
			WasShow = true;

			Debug.Log("" + name + " - WasShow 2");
            PrevWasShow = true;
            return;
        }

		var WillCount = 0;
		var HasCount = 0;

		foreach (var item in Conditions)
		{
			if (!item.isActiveAndEnabled || !item.WasIni)
				continue;
			
			WillCount ++;

			if (item.CheckCondition())
				HasCount ++;
		}

		// With 3 counted conditions, all 3 must pass; with none counted, HasCount stays 0 and
		// nothing is shown.
		if (HasCount > 0 && HasCount >= WillCount)
		{
			CanShow = true;
			CYEWorldController.Get().ShowUIStuff(this);

			WasShow = true;
		}
	}
}
