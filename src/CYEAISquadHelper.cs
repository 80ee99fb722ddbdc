/*
 * Holds per-squad AI state and tuning read by the army AI. Update ages TimeSinceTacticFail each
 * frame and ends dragon-tamer regeneration once the owner's dragon energy exceeds 0.95.
 */
using UnityEngine;

public class CYEAISquadHelper : MonoBehaviour {

	public enum TASK
	{
		NONE,
		FIGHT,
		SPAWN,
		WATCHTOWER,
		MERGING,
		WAITFORMERGE,
		GATHERRES,
		BOOST
	}
	public float BasicInfluence;
	public float BasicInfluenceForMorph;

	public TASK CurrentTask = TASK.NONE;
	public float DecisionTimer = 0.00f;
	public float TimeSinceTacticFail = 1000.0f;

	public float MultiplierForEnemySquadInfluence = 1.00f;

	public bool ChaseArchers = false;

	public bool IsDragonTamer;
	public bool IsDragonTamerRegenerating;

	public bool ShouldBeBoosted = true;

	CYESquadController Owner = null;

	// Use this for initialization
	void Start () 
	{
		// Each squad starts with a random timer in [0, 0.5]. Owner is fetched here and read by
		// Update when regeneration is on.
		DecisionTimer = Random.RandomRange(0.00f, 0.50f);

		Owner = GetComponent<CYESquadController>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		TimeSinceTacticFail += Time.deltaTime;

		if (IsDragonTamerRegenerating == true)
		{
			if (Owner.ThisDragon.GetEnergy() > 0.95f)
			{
				IsDragonTamerRegenerating = false;
			}
		}
	}



}
