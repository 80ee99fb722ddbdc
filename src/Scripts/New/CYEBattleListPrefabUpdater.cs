/*
 * Holds a reference to a CYEBattlesList prefab, set in the inspector.
 */
using UnityEngine;

public class CYEBattleListPrefabUpdater : MonoBehaviour 
{
	public CYEBattlesList BattleListPrefab;
}
