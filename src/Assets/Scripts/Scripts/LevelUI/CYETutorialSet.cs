/*
 * Data for a tutorial panel: each CYETutorialChunk lists objects to hide and show along with a
 * header, description and image. CYETutorialSet holds these chunks on top of CYEStuffToShow and
 * forwards its Awake, Start and Update to the base class.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CYETutorialChunk {
	public List<GameObject> ObjectsToHide = new List<GameObject>();
	public List<GameObject> ObjectsToShow = new List<GameObject>();

	public string Header;
	public string Description;
	public Sprite ImageSprite = null;

}

public class CYETutorialSet : CYEStuffToShow {

    [HideInInspector]
    public string TutorialSetID;

	public List<CYETutorialChunk> Content = new List<CYETutorialChunk>();

	// Use this for initialization
	void Awake () {
        base.Awake();

		// Stripping "(Clone)" gives instantiated copies the same ID as the object they were made
		// from.
		TutorialSetID = gameObject.name.Replace("(Clone)", string.Empty);
	}
	
	// Use this for initialization
	void Start () {
		base.Start();
	}
	
	// Update is called once per frame
	void Update () {
        base.Update();

        if (WasShow || Time.timeScale <= 0)
        {
            return;
        }
	}
}
