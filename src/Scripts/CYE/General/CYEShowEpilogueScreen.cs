/*
 * On enable, shows the story map's epilogue screen if it exists and is hidden, then deactivates
 * itself as a one-shot trigger.
 */
using UnityEngine;

public class CYEShowEpilogueScreen : MonoBehaviour
{
	//---------------------------------------------------------------------------------------
	void OnEnable()
	{
		if(CYEStoryMapUI.Get() && CYEStoryMapUI.Get().EpilogueScreen && !CYEStoryMapUI.Get().EpilogueScreen.GetActive())
			CYEStoryMapUI.Get().EpilogueScreen.SetActive(true);
		gameObject.SetActive(false);
	}
}
