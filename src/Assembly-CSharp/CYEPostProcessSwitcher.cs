/*
 * Switches between named groups of image effects and scene objects, selected by the string
 * CurrrentPostProcessSetID. It also scales the volume of child audio sources by the game's SFX
 * volume every frame. Update does the switch only when the ID differs from the last one handled.
 * It then enables the effects and shows the objects that belong to the matching set, and disables
 * or hides those listed in every other set. Start records each child AudioSource's starting volume
 * once, so scaling always starts from that value and never compounds.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class CYEPostProcessSwitcher : MonoBehaviour {

	[System.Serializable]
	public class PostProcessSet
	{
		/// <summary>
		/// Compared with CurrrentPostProcessSetID; if several sets share a name, the last one in
		/// the list wins.
		/// </summary>
		public string NameID = string.Empty;
		public List<PostEffectsBase> PostEffects = new List<PostEffectsBase>();
		public List<GameObject> ObjectsToShow = new List<GameObject>();
	}

	public class AmbientAudioSet
	{
		public AudioSource MyAudioSource;
		public float DefaultVolume = 1.0f;
	}

	PostProcessSet PreviousPostProcessSet;
	PostProcessSet CurrrentPostProcessSet;
	/// <summary>
	/// The starting value differs from both "none" and the empty default, so the first Update
	/// always performs a switch.
	/// </summary>
	string PreviousPostProcessSetID = "none_was_choosed";
	/// <summary>
	/// Other code can set this; the change takes effect on the next Update.
	/// </summary>
	public string CurrrentPostProcessSetID = string.Empty;

	public List<PostProcessSet> PostProcessSets = new List<PostProcessSet>();
	List<AmbientAudioSet> AmbientAudioSets = new List<AmbientAudioSet>();

	void Start ()
	{
		if (CYEMainMenuUI.Get())
		{
			// In the main menu the ID is forced to "none". Unless some set has that NameID,
			// nothing matches and every listed effect and object is turned off.
			CurrrentPostProcessSetID = "none";
		}
		InitAudioSources();
		UpdateVolumes();
	}

	void Update()
	{
		UpdateVolumes();

		if (CurrrentPostProcessSetID != PreviousPostProcessSetID)
		{
			if (PostProcessSets.Count > 0)
			{
				// Cleared first so that an ID with no matching set gives null, which turns
				// everything off below.
				CurrrentPostProcessSet = null;
				foreach (var post_process_set in PostProcessSets)
				{
					if (post_process_set == null) continue;
					if (CurrrentPostProcessSetID == post_process_set.NameID)
					{
						CurrrentPostProcessSet = post_process_set;
					}
				}
				// If the ID changed but resolves to the same set, nothing is toggled.
				if (CurrrentPostProcessSet != PreviousPostProcessSet)
				{
					foreach (var post_process_set in PostProcessSets)
					{
						if (post_process_set == null) continue;

						// Each effect is checked against the current set, not the set being
						// iterated. An effect listed in several sets therefore stays on whenever
						// the current set contains it.
						foreach (var post_effect in post_process_set.PostEffects)
						{
							if (post_effect != null)
							{
								bool shouldEnable = false;
								if (CurrrentPostProcessSet != null)
								{
									foreach (var c_post_effect in CurrrentPostProcessSet.PostEffects)
									{
										if (c_post_effect != null)
										{
											if (post_effect == c_post_effect)
											{
												shouldEnable = true;
												break;
											}
										}
									}
								}
								if (shouldEnable)
								{
									if (!post_effect.enabled) post_effect.enabled = true;
								}
								else
								{
									if (post_effect.enabled) post_effect.enabled = false;
								}
							}
						}
						foreach (var game_object in post_process_set.ObjectsToShow)
						{
							if (game_object != null)
							{
								bool shouldShow = false;
								if (CurrrentPostProcessSet != null)
								{
									foreach (var c_game_object in CurrrentPostProcessSet.ObjectsToShow)
									{
										if (c_game_object != null)
										{
											if (game_object == c_game_object)
											{
												shouldShow = true;
												break;
											}
										}
									}
								}
								if (shouldShow)
								{
									if (!game_object.GetActive()) game_object.SetActive(true);
								}
								else
								{
									if (game_object.GetActive()) game_object.SetActive(false);
								}
							}
						}
					}
					PreviousPostProcessSet = CurrrentPostProcessSet;
				}
			}
			// Recorded even when PostProcessSets is empty, so the search is not repeated every
			// frame.
			PreviousPostProcessSetID = CurrrentPostProcessSetID;
		}
	}

	void InitAudioSources()
	{
		AmbientAudioSets.Clear();
		// Includes inactive children; the root's own transform is skipped.
		Transform[] objects = GetComponentsInChildren<Transform>(true);
		foreach (Transform item in objects)
		{
			if (item == transform) continue;
			AudioSource a_s = item.GetComponent<AudioSource>();
			if (a_s)
			{
				AmbientAudioSet NewSet = new AmbientAudioSet();
				NewSet.MyAudioSource = a_s;
				NewSet.DefaultVolume = a_s.volume;
				AmbientAudioSets.Add(NewSet);
			}
		}
	}

	void UpdateVolumes()
	{
		foreach (AmbientAudioSet set in AmbientAudioSets)
		{
			if (set.MyAudioSource == null) continue;

			// Example: DefaultVolume 0.5 and SFXVolume 0.4 give a volume of 0.2.
			set.MyAudioSource.volume = set.DefaultVolume * CYEGameStateController.Get().GameState.SFXVolume;
		}
	}
}
