/*
 * Base AI tactic: CanBeApplied tests a squad and target tile, and Apply acts on them; the defaults
 * refuse and do nothing.
 */
using UnityEngine;

public class CYEAITactic {

	protected CYEAIArmyController MyController;
	
	public CYEAITactic(CYEAIArmyController controller)
	{
		MyController = controller;
	}
	
	public virtual bool CanBeApplied(CYESquadController squad, CYETileController destCell)
	{
		return false;
	}

	public virtual void Apply(CYESquadController squad, CYETileController destCell)
	{
	}
	
}
