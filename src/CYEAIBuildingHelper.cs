using UnityEngine;

/// <summary>
/// Holds only a flat BasicInfluence value; nothing in this class scales it by health or ownership.
/// </summary>
public class CYEAIBuildingHelper : MonoBehaviour {

	// Use this for initialization
	void Start () {		
	}
	
	// Update is called once per frame
	void Update () {	
	}

	/// <summary>
	/// Flat value; whoever reads it applies any ownership or health scaling.
	/// </summary>
	public float BasicInfluence;

}
