/*
 * Serializable holder for a 2D offset used by distant attacks.
 */
using UnityEngine;
using System;

[Serializable]
public class CYESquadDistantAttackEntry
{
	public Vector2 Offset;
}
