/*
 * Holds serializable actor definitions and a scene component listing them, which callers reach
 * through a lazily cached static lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CYEDialogueActor
{
	public enum LabelColor
	{
        RED,
        BLUE
    };

	public List<Sprite> ActorAlternativeSprite = new List<Sprite>();
	public CYEDialogueActorSet.E_SIDE DefaultSide = CYEDialogueActorSet.E_SIDE.LEFT;
	public Vector2 SpeechBubbleOffset = Vector2.zero;

	/// <summary>
	/// Looks up the localized term "Actors/" plus ActorID and falls back to ActorName when that
	/// lookup returns an empty string.
	/// </summary>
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

public class CYEDialogueActors : MonoBehaviour
{
	public List<CYEDialogueActor> Actors = new List<CYEDialogueActor>();

	/// <summary>
	/// Caches the first instance FindObjectOfType finds; while none exists, each call searches
	/// again and returns null.
	/// </summary>
	public static CYEDialogueActors Get(){
		if(m_Instance == null){
			m_Instance = (CYEDialogueActors)FindObjectOfType(typeof(CYEDialogueActors));
		}
		return m_Instance;
	}
	static CYEDialogueActors m_Instance = null;


	void Start()
	{
	
	}

	void Update()
	{
	
	}
}
