/*
 * Serializable dialogue line: speaking actor, sprite name, statement text and side.
 */
using UnityEngine;

[System.Serializable]
public class CYEDialogueChunk
{
    public string ActorID;
    [HideInInspector]
	public int ActorIDByList;
	public string SpriteName;
	public string Statement;
	public CYEDialogueActorSet.E_SIDE Side;
}
