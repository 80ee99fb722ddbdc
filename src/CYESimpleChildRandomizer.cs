/*
 * Keeps one randomly picked child of this object active and either hides or destroys the others.
 * When hiding, a fresh pick can run each time the object is enabled. Recent picks are kept out of
 * the draw to avoid repeats, and the chosen child's localized text is refreshed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CYESimpleChildRandomizer : MonoBehaviour {
    public bool HideYourKids = false;
    public bool OnlyOnce = true;
    public float NonRepeatRatio = 0.5f;
    List<int> LastIDs = new List<int>();
    
	void Start () {
        PickYourFavKid();
    }

    void OnEnable () {
        // Picking again only works when the siblings were hidden rather than destroyed.
        if(!OnlyOnce && this.HideYourKids) {
            PickYourFavKid();
        }
    }

    void PickYourFavKid() {
        int targetID = Random.Range(0, transform.childCount);
        NonRepeatRatio = Mathf.Clamp(NonRepeatRatio, 0.0f, 0.9f);
        if (NonRepeatRatio > 0.0f && transform.childCount > 1) {
            // Sets how many recent picks are excluded: 4 children at ratio 0.5 exclude the last 2.
            // The cap of childCount-1 always leaves at least one candidate.
            int MaxReptead = (int)Mathf.Min(transform.childCount * NonRepeatRatio, transform.childCount - 1);
            List<int> AllowedBase = new List<int>();
            for (int i = 0; i < transform.childCount; ++i) {
                bool isIn = false;
                foreach(int ID in LastIDs) {
                    if(i == ID) {
                        isIn = true;
                        break;
                    }
                }
                if(!isIn) {
                    AllowedBase.Add(i);
                }
            }

            if(AllowedBase.Count > 0) {
                int randID = Random.Range(0, AllowedBase.Count);
                targetID = AllowedBase[randID];
            }

            // LastIDs works as a queue: once it is full, the oldest pick is dropped as the new one
            // is added.
            if(LastIDs.Count < MaxReptead) {
                LastIDs.Add(targetID);
            } else {
                LastIDs.Add(targetID);
                LastIDs.RemoveAt(0); 
            }

        }
        int id = 0;
        foreach (Transform child in transform) {
            if (id != targetID) {
                if(HideYourKids) {
                    child.gameObject.SetActive(false);
                } else {
                    // Destroy takes effect at the end of the frame, so it does not disturb the
                    // foreach over the children.
                    Destroy(child.gameObject);
                }

            } else {
                child.gameObject.SetActive(true);
                // If the chosen child has an I2 Localize component, its Text is set directly from
                // that term's translation.
                I2.Loc.Localize locc = child.gameObject.GetComponent<I2.Loc.Localize>();
                if (locc) {
                    Text textObj = locc.GetComponent<Text> ();
                    if (textObj) {
                        textObj.text = I2.Loc.ScriptLocalization.Get (locc.Term, false);
                    }
                }

            }
            id++;
        }
    }

	void Update () {
	
	}
}
