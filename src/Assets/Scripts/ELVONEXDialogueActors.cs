using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ELVONEXDialogueActor
{
	public enum LabelColor
	{
        RED,
        BLUE
    };

	public List<Sprite> ActorAlternativeSprite = new List<Sprite>();
	public ELVONEXDialogueActorSet.E_SIDE DefaultSide = ELVONEXDialogueActorSet.E_SIDE.LEFT;
	public Vector2 SpeechBubbleOffset = Vector2.zero;

	public string GetActorName(){
		string OutName = I2.Loc.ScriptLocalization.Get("Actors/" + ActorID, false);
		if(OutName == string.Empty){
			OutName = ActorName;
		}
		return OutName;
	}

	public string ActorID;

	public string ActorName;
	public Sprite ActorSprite;

	public string VoiceOver;
	public LabelColor Label;
	public float TimeDelayBetweenVO;
}

public class ELVONEXDialogueActors : MonoBehaviour
{
	public List<ELVONEXDialogueActor> Actors = new List<ELVONEXDialogueActor>();

	public static ELVONEXDialogueActors Get(){
		if(m_Instance == null){
			m_Instance = (ELVONEXDialogueActors)FindObjectOfType(typeof(ELVONEXDialogueActors));
		}
		return m_Instance;
	}
	static ELVONEXDialogueActors m_Instance = null;


	void Start()
	{
	
	}

	void Update()
	{
	
	}
}
