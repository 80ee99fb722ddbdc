/*
 * Serializable per-line actor setting: actor ID, a screen side choice and a voice-over string.
 */
using UnityEngine;

[System.Serializable]
public class CYEDialogueActorSet
{
	public string ActorID;
    [HideInInspector]
	public int ActorIDByList;
	public E_SIDE Side;
	public string VoiceOver;

    public enum E_SIDE
	{
		DEFAULT,
		LEFT,
		RIGHT,
		FORCE_DEFAULT,
		FORCE_LEFT,
		FORCE_RIGHT,
		FORCE_STOP,
		INSTR_LEFT,
		INSTR_RIGHT
	}
}
