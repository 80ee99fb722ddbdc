/*
 * Common base for conditions: IniCondition marks the condition initialized, and CheckCondition
 * returns false until the setup-phase controller reports the game started, unless IgnoreSetupPhase
 * is set or no such controller exists.
 */
using UnityEngine;

public class CYEConditionBase : MonoBehaviour {

	public bool IgnoreSetupPhase = false;
	[HideInInspector]
	public bool IsCompleted = false;
	[HideInInspector]
	public bool WasCompleted = false;
	[HideInInspector]
	public bool WasIni = false;

    void Awake()
    {
    }
	
	// Update is called once per frame
	void Update () {
	}

	public virtual void IniCondition(){
		WasIni = true;
	}
	public virtual bool CheckCondition(){
		if (!IgnoreSetupPhase && CYEMainSetupPhaseController.Get() && !CYEMainSetupPhaseController.Get().IsGameStarted) {
			return false;
		}
        return true;
	}
}
