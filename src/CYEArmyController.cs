using UnityEngine;

public class CYEArmyController : MonoBehaviour {

	public CYE_PLAYER Player;
	
	// Use this for initialization
	protected void Start () 
	{
	}
	
	// Update is called once per frame
	protected void Update () 
	{
		
	}

	/// <summary>
	/// The base only stores the new player; overrides may do more.
	/// </summary>
	public virtual void ChangePlayer(CYE_PLAYER newPlayer)
	{
		Player = newPlayer;
	}
}
