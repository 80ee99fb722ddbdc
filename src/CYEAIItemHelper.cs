/*
 * Per-item AI tuning: influence added, passability and path cost multiplier.
 */
using UnityEngine;

public class CYEAIItemHelper : MonoBehaviour {

	public float BasicInfluence = 0.0f;
	public bool CanEnter = true;
	public float EnterCostMultiplier = 1.0f;

}
