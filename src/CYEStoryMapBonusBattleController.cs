/*
 * A Unity component whose Start and Update callbacks have empty bodies, so it adds no per-frame
 * behaviour.
 */
using UnityEngine;

public class CYEStoryMapBonusBattleController : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
