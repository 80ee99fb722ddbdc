using UnityEngine;

[System.Serializable]
public class ELVONEXDialogueChunk
{
    public string ActorID;
    [HideInInspector]
	public int ActorIDByList;
	public string SpriteName;
	public string Statement;
	public ELVONEXDialogueActorSet.E_SIDE Side;
}
