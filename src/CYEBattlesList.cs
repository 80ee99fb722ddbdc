/*
 * Battle descriptions of one campaign, counted for its respect total.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEBattlesList : MonoBehaviour {

	public List<CYEBattleDescription> Battles = new List<CYEBattleDescription>();

}
