/*
 * Adds a timed attack boost to a friendly squad that stands on this item's tile. Each frame,
 * Update works out which squad the item belongs to from its parent transform, merges it with any
 * other boost item on that squad, and holds the squad's AttackMultByBoozeItem at ForceMultiplier
 * until OperatingCounter reaches OperatingTime; the item then destroys itself. LateUpdate keeps
 * the item on the squad, tints the squad's people, picks a visual effect by the squad's total HP,
 * fades the sprite and refreshes the countdown text. ConnectedSquad is the shared link, and only
 * SetNewConnectedSquad changes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEBoozeItemController : MonoBehaviour {
	public GameObject[] BoozeEffects;
	private GameObject BoozeEffectObject;
	private SpriteRenderer MySpriteRenderer;
	[HideInInspector] public float OperatingCounter = 0f;
	[HideInInspector] public CYESquadController ConnectedSquad = null;
	private TextMesh[] TextElements;
	public float ForceMultiplier = 2f;
	public float OperatingTime = 5f;
	private int CurrentBoozeEffectID = -1;
	private CYEItem HelperItem;

	void Awake() {
		MySpriteRenderer = gameObject.GetComponent<SpriteRenderer>();

		// Snaps the spawn point to the tile grid, but Start moves it to HelperItem.StartPos when a
		// CYEItem is present.
		gameObject.transform.position = CYEWorldController.Get().SnapToEveryTile(gameObject.transform.position);
	}

	void OnDisable() {
		SetNewConnectedSquad(null);
	}

	void Start() {
		HelperItem = GetComponent<CYEItem>();
		UpdateTextElements();

		if (HelperItem) {
			transform.position = HelperItem.StartPos;
		}
	}


	void UpdateSquadColor(CYESquadController squad) {
		if (squad) {
			squad.SetDefaultPersonsColor(new Color(1f, 0.5f, 0.5f, 1f));
		}
	}

	/// <summary>
	/// Acts only when the squad actually changes. It restores the old squad's default colour before
	/// tinting the new one, so a squad does not keep the tint after it loses the item.
	/// </summary>
	void SetNewConnectedSquad(CYESquadController newSquad) {
		if (ConnectedSquad != newSquad) {
			if (ConnectedSquad) {
				ConnectedSquad.ResetDefaultPersonsColor();
			}

			if (newSquad) {
				UpdateSquadColor(newSquad);
			}

			ConnectedSquad = newSquad;
		}

	}

	void OnDestroy() {
		// Releases the squad only once the world has been awake for more than 3 seconds.
		if (CYEWorldController.Get() && CYEWorldController.Get().TimeSinceAwake > 3f) {
			SetNewConnectedSquad(null);
		}
	}

	void Update() {
		// The parent transform decides the connection. If the item was connected but is no longer
		// under a squad, it is destroyed rather than left loose.
		if (transform.parent && transform.parent.GetComponent<CYESquadController>()) {
			SetNewConnectedSquad(transform.parent.GetComponent<CYESquadController>());
		} else if (ConnectedSquad) {
			if (transform.parent) {
				Debug.Log(transform.parent.tag);
			}
			Destroy(gameObject);
			return;
		} else {
			SetNewConnectedSquad(null);
		}

		List<CYESquadController> squads = CYEWorldController.Get().GetSquadAt(gameObject.transform.position);

		if (squads != null && squads.Count > 0) {
			foreach (CYESquadController squad in squads) {
				// Only squads owned by the item's owner can pick it up or merge with it.
				if (squad && squad.Player == HelperItem.OwnerPlayer) {
					CYEBoozeItemController[] boozeItems = squad.GetComponentsInChildren<CYEBoozeItemController>();
					CYEBoozeItemController firstBoozeItem = null;
					foreach(CYEBoozeItemController otherBoozeItem in boozeItems) {
						if (!firstBoozeItem) {
							firstBoozeItem = otherBoozeItem;
						}
						// A loose item that reaches a squad already carrying a boost adds its
						// strength to that boost and disappears. For example, a force of 2 plus 2
						// gives 4, and the merged boost keeps the smaller elapsed counter and the
						// longer time.
						if (otherBoozeItem != this && otherBoozeItem && !ConnectedSquad) {
							otherBoozeItem.ForceMultiplier += ForceMultiplier;
							otherBoozeItem.OperatingCounter = Mathf.Min(otherBoozeItem.OperatingCounter, OperatingCounter);
							otherBoozeItem.OperatingTime = Mathf.Max(otherBoozeItem.OperatingTime, OperatingTime);
							Destroy(gameObject);

							return;
						} else if (otherBoozeItem != this && otherBoozeItem && ConnectedSquad && ConnectedSquad.Player == squad.Player) {
							otherBoozeItem.ForceMultiplier = ForceMultiplier = Mathf.Max(otherBoozeItem.ForceMultiplier, ForceMultiplier);
							otherBoozeItem.OperatingCounter = OperatingCounter = Mathf.Min(otherBoozeItem.OperatingCounter, OperatingCounter);
							otherBoozeItem.OperatingTime = OperatingTime = Mathf.Max(otherBoozeItem.OperatingTime, OperatingTime);
							if (otherBoozeItem != firstBoozeItem && squad == ConnectedSquad) {			
								Destroy(gameObject);
								return;
							}
						}
					}

					// If no merge happened, the item attaches to this squad; the world position is
					// kept and LateUpdate then moves it.
					if (!ConnectedSquad) {
						transform.SetParent(squad.transform, true);
						SetNewConnectedSquad(squad);
					}
				}
			}
		}

		if (ConnectedSquad) {
			// Only one boost may remain under a squad, so this instance removes every other one.
			CYEBoozeItemController[] boozeItems = ConnectedSquad.GetComponentsInChildren<CYEBoozeItemController>();
			if(boozeItems.Length > 1) {
				foreach(CYEBoozeItemController boozeItem in boozeItems) {
					if(boozeItem != this) {
						Destroy(boozeItem.gameObject);
					}
				}
			}

			OperatingCounter += Time.deltaTime;

			// The previous value is kept so that UpdateAttackMultiplier runs only when the
			// multiplier changes. For example, with a time of 5 the counter goes from 4.99 to
			// 5.01, the multiplier drops from ForceMultiplier to 1, and a recalculation is
			// triggered.
			float boozeMult = ConnectedSquad.AttackMultByBoozeItem;
			if (OperatingCounter < OperatingTime) {
				ConnectedSquad.AttackMultByBoozeItem = ForceMultiplier;
			} else {
				ConnectedSquad.AttackMultByBoozeItem = 1f;
			}

			if (boozeMult != ConnectedSquad.AttackMultByBoozeItem) {
				ConnectedSquad.UpdateAttackMultiplier();
			}
		}

		// When connected, the multiplier has already been set back to 1 above in this frame, so
		// destroying the item here does not leave the squad boosted.
		if (OperatingCounter >= OperatingTime) {
			Destroy(gameObject);
			return;
		}
	}

	void LateUpdate() {
		if (ConnectedSquad) {
			if (ConnectedSquad) {
				transform.position = ConnectedSquad.AvargePeoplePosition;
				transform.rotation = Quaternion.identity;
				UpdateSquadColor(ConnectedSquad);

				int boozeID = -1;
				// Active and inactive HP are summed to choose the effect tier. A total above 32
				// gives tier 2, above 16 gives tier 1, and any positive total gives tier 0; for
				// example, 20 selects tier 1. A total of zero or less removes the effect.
				float totalSquadHP = ConnectedSquad.PeopleHPSumValue + ConnectedSquad.InactivePeopleHPSumValue;
				if (totalSquadHP > 0) {
					if (totalSquadHP > 32f) {
						boozeID = 2;
					} else if (totalSquadHP > 16f) {
						boozeID = 1;
					} else {
						boozeID = 0;
					}
				}

				if (boozeID >= 0) {
					boozeID = Mathf.Clamp(boozeID, 0, BoozeEffects.Length - 1);
					// When the tier changes, the old effect instance is destroyed so that the
					// matching prefab can be spawned below.
					if (BoozeEffectObject && boozeID != CurrentBoozeEffectID) {
						Destroy(BoozeEffectObject);
						BoozeEffectObject = null;
					}
					if (!BoozeEffectObject && BoozeEffects.Length > 0 && BoozeEffects[boozeID]) {
						CurrentBoozeEffectID = boozeID;
						BoozeEffectObject = Instantiate(BoozeEffects[boozeID], ConnectedSquad.AvargeInactivePeoplePosition, transform.rotation) as GameObject;
						BoozeEffectObject.transform.SetParent(transform, true);
					}
				} else if (BoozeEffectObject) {
					Destroy(BoozeEffectObject);
					BoozeEffectObject = null;
				}

				if (BoozeEffectObject) {
					BoozeEffectObject.transform.position = ConnectedSquad.AvargeInactivePeoplePosition;
				}
			}
		}

		if (MySpriteRenderer) {
			// Lerping toward 0 by deltaTime multiplies alpha by (1 − dt) each frame, which is
			// about 1.7% per frame at 60 fps.
			float newA = Mathf.Lerp(MySpriteRenderer.color.a, 0f, Time.deltaTime);
			MySpriteRenderer.color = new Color(MySpriteRenderer.color.r, MySpriteRenderer.color.g, MySpriteRenderer.color.b, newA);
		}

		UpdateTextElements();
	}

	void UpdateTextElements() {
		TextElements = gameObject.GetComponentsInChildren<TextMesh>();
		foreach (TextMesh current in TextElements) {
			if (current.name.Contains("DebugText")) {
				continue;
			}

			if (current.name.Equals("CountText")) {
				// Shows the remaining whole seconds, rounded up. For example, a time of 5 with a
				// counter of 3.2 displays 2.
				current.text = Mathf.CeilToInt(OperatingTime - OperatingCounter).ToString();
			} else if (current.name.Equals("TypeText")) {
				current.text = string.Empty;
			}
		}
	}

}
