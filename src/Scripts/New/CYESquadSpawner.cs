using UnityEngine;
/// <summary>
/// Holds only a squad prefab reference; Start and Update do nothing.
/// </summary>
public class CYESquadSpawner : MonoBehaviour {

	public GameObject SquadPrefab;

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
