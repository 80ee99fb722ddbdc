/*
 * Runs a landmine that sits on one tile, arms after TimeToActivate seconds and then explodes when
 * a squad stands on it, damaging squads and dummy items in the 3x3 block of tiles around it. Start
 * places it on a tile and stores that tile as ConnectedTile. Update advances the arming counter,
 * blinks the sprite and lights, watches for a triggering squad and counts down a started
 * detonation. BeginDetonateLandmineItem starts that countdown, and DetonateLandmineItem does the
 * damage through TryKillSquad, sets off nearby mines, spawns the effect and destroys the object.
 * In a networked match only the master client triggers and detonates, and each local action is
 * relayed through CYENetArmyController.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYELandmineItemController : MonoBehaviour {
	public float TimeToActivate = 3f;
	public SpriteRenderer MySpriteRenderer;
	public Sprite ActiveSprite;
	public Sprite InactiveSprite;
	public Sprite WaitingSprite;
	public GameObject InactiveLightObject;
	public GameObject ActiveLightObject;
	public AudioClip[] CountDownSounds;
	[HideInInspector]
	public float ActivatingCounter;
	[HideInInspector]
	public bool IsDuringDetonate = false;
	private float BeginTimeToDetonateOffset = 0;
	/// <summary>
	/// Records which player's squad set the mine off; MAX means nobody has yet.
	/// </summary>
	private CYE_PLAYER DetonatedByPlayer = CYE_PLAYER.MAX;
	/// <summary>
	/// Seconds left until detonation; a negative value means no countdown is running.
	/// </summary>
	private float TimeToDetonate = -1;
	public float TakingLifeMultiplier = 1.0f;
	/// <summary>
	/// Set once in Start and cleared on detonation; arming, blinking and the effect only run while
	/// it is set.
	/// </summary>
	private CYETileController ConnectedTile = null;
	[HideInInspector]
	public bool wasFirstIni = false;
	public GameObject LandmineItemEffect;
	private GameObject LandmineItemEffectObject;

	private TextMesh[] TextElements = null;

	[HideInInspector]
	public CYEItem HelperItem = null;


	private void Awake() {
		HelperItem = GetComponent<CYEItem>();

	}

	// Use this for initialization
	void Start() {
		if (!wasFirstIni) {
			gameObject.transform.position = CYEWorldController.Get().SnapToEveryTile(gameObject.transform.position);
			// While the helper item is still travelling (StartPos differs from DestPos), the mine
			// starts at StartPos instead of the snapped point, and LateUpdate eases it in.
			if (HelperItem && HelperItem.StartPos != HelperItem.DestPos) {
				gameObject.transform.position = HelperItem.StartPos;
			}
			// Assumes a tile exists at the snapped position, since it is used without a null
			// check.
			ConnectedTile = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);
			if (ConnectedTile.TileSpriteObject) {
				transform.SetParent(ConnectedTile.TileSpriteObject.transform);
			} else {
				transform.SetParent(ConnectedTile.gameObject.transform);
			}

			ConnectedTile.DoUpdateGrass = true;
			CYESoundManager.Get().SpawnRandomSound(CountDownSounds, transform.position);
			wasFirstIni = true;
		}
		UpdateVis();
	}

	// Update is called once per frame
	void Update() {

		bool doAlgoritm = true;
		// Non-master clients in a networked game only run the countdown and visuals; detonations
		// reach them through the byNet calls.
		if (CYENetArmyController.Get() && PhotonNetwork.isMasterClient == false) {
			doAlgoritm = false;
		}

		CYETileController tile = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);

		List<CYESquadController> _squadsList = tile.SquadsList;
		bool _isEmptyCopy = false;

		if (TimeToDetonate > 0) {
			TimeToDetonate -= Time.deltaTime;
			// The timer is clamped to 0 so this branch fires only once. For example, a chained
			// mine starts at 0.15 + 0.05 = 0.2 s and detonates on the first frame after 0.2 s have
			// passed.
			if (TimeToDetonate <= 0) {
				TimeToDetonate = 0;
				if (doAlgoritm) {
					DetonateLandmineItem();
				}
			}
		}


		if (doAlgoritm) {
			if (IsDuringDetonate == false) {
				// Only an armed mine can trigger, and only the first squad in the tile's list is
				// checked.
				if (ConnectedTile && ActivatingCounter >= TimeToActivate) {
					if (_squadsList.Count >= 1) {
						CYESquadController _mySquad0 = _squadsList[0];

						Vector3 _difPosition = _mySquad0.AvargeActivePeoplePosition - transform.position;
						_difPosition.z = 0;
						float _scoreDist = _difPosition.magnitude;

						if (_mySquad0) {
							// Triggers if the squad has active people, or if its average active
							// position is within 0.15 units in the XY plane. The return skips this
							// frame's visual update.
							if (_mySquad0.People.Count > 0 || _scoreDist < 0.15f) {
								DetonatedByPlayer = _mySquad0.Player;
								BeginDetonateLandmineItem(0);
								return;
							}
						}
					}
				}
			}
		}


		UpdateVis();
		if (ConnectedTile) {

			// Keeps growing after arming, so ActivatingCounter >= TimeToActivate stays true.
			ActivatingCounter += Time.deltaTime;

			if (MySpriteRenderer && ActiveSprite && InactiveSprite) {
				bool justChanged = false;

				bool flag = false;
				if (TimeToActivate > 0) {
					// Blinks while arming. At counter 1.5, ceil 2 minus 1.5 gives 0.5, so the
					// inactive sprite shows; at 1.9 the gap is 0.1, so the active one shows. The
					// active look fills the last 0.2 s of each second and stays on once armed.
					if ((ActivatingCounter < TimeToActivate) && (Mathf.CeilToInt(ActivatingCounter) - ActivatingCounter) > 0.2f) {
						flag = true;
					}
				} else {
					flag = false;
				}

				if (flag) {
					if (MySpriteRenderer.sprite != InactiveSprite) {
						MySpriteRenderer.sprite = InactiveSprite;
					}
					if (InactiveLightObject && !InactiveLightObject.GetActive()) {
						InactiveLightObject.SetActive(true);
					}
					if (ActiveLightObject && ActiveLightObject.GetActive()) {
						ActiveLightObject.SetActive(false);
					}
				} else {

					if (MySpriteRenderer.sprite != ActiveSprite) {
						MySpriteRenderer.sprite = ActiveSprite;
						justChanged = true;
					}
					if (InactiveLightObject && InactiveLightObject.GetActive()) {
						InactiveLightObject.SetActive(false);
					}
					if (ActiveLightObject && !ActiveLightObject.GetActive()) {
						ActiveLightObject.SetActive(true);
					}
				}

				// The sound plays on each switch to the active sprite, so once a second while
				// arming.
				if (justChanged) {
					CYESoundManager.Get().SpawnRandomSound(CountDownSounds, transform.position);
				}
			}

		}
	}

	private void LateUpdate() {
		if (HelperItem) {
			// Moves the mine a fraction deltaTime*40 of the way toward StartPos - DestPos each
			// frame, about two thirds at 60 fps. It settles on the parent's origin once the two
			// positions match.
			transform.localPosition = Vector3.Lerp(transform.localPosition, HelperItem.StartPos - HelperItem.DestPos, Time.deltaTime * 40f);
		}
	}

	public void BeginDetonateLandmineItem(float timeOffset = 0, bool byNet = false) {
		// Local calls are ignored while already detonating or before arming. A network call always
		// (re)starts the timer.
		if ((IsDuringDetonate == false && ActivatingCounter >= TimeToActivate) || byNet) {
			BeginTimeToDetonateOffset = timeOffset;
			IsDuringDetonate = true;
			// The delay is a 0.15 s base plus the offset, so chained mines at 0.05 go off 0.2 s
			// after being triggered.
			TimeToDetonate = 0.15f + timeOffset;

			if ((byNet == false) && CYENetArmyController.Get()) {
				CYENetArmyController.Get().BeginDetonateLandmineItem(timeOffset, HelperItem.NetID);

			}
		}
	}

	/// <summary>
	/// Works out the mine's damage against one squad, applies it when isRealSquad is true and
	/// returns the capped amount either way.
	/// </summary>
	private float TryKillSquad(CYESquadController squad, bool isRealSquad = true) {
		float _mineCivillianKillPower = 0;
		if (squad) {
			float _damageMultiplier = 1;

			float _HPCoeffToUse = 1;


			// With M = CombatTickPowerMultiplier, C = MassEffectConst, T = TakingLifeMultiplier
			// and D = squad defence, the power is M*(T+1)/D*C + (T+1)/D*(1-C). For example, T=1,
			// D=2, M=3, C=0.5 gives 1.5 + 0.5 = 2.
			_mineCivillianKillPower = CYEMainConfig.Get().CombatSettings.CombatTickPowerMultiplier *
									   (TakingLifeMultiplier + 1) / squad.MyDefenseAgainstMelee *
									   CYEMainConfig.Get().CombatSettings.MassEffectConst + (TakingLifeMultiplier + 1) / squad.MyDefenseAgainstMelee *
									   (1.0f - CYEMainConfig.Get().CombatSettings.MassEffectConst);

			if (_mineCivillianKillPower > 0) {
				// Sets a floor for positive power: with a minimum of 3 and power 2 the result is
				// max(2, 3.2) = 3.2.
				_mineCivillianKillPower = Mathf.Max(_mineCivillianKillPower, CYEMainConfig.Get().GameplaySettings.MinimumKillCountPerSquad + _mineCivillianKillPower * 0.1f);
			}

			_mineCivillianKillPower = Mathf.Round(_mineCivillianKillPower * _damageMultiplier * 100) / 100;
			float _howMuchToKill = _mineCivillianKillPower * _HPCoeffToUse;
			// _howMuchToKill keeps the uncapped value, while the power is capped at the total HP
			// of active plus inactive people.
			_mineCivillianKillPower = Mathf.Min(_mineCivillianKillPower, squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue);
			if (isRealSquad) //not a dummy
          {
				// Movement flags are saved here and restored after KillPeople so the blast leaves
				// them unchanged.
				bool _isDuringMovement = squad.IsDuringMovement;
				bool _waitForTileSeizure = squad.WaitForTileSeizure;
				// Pushes people away from the mine on x; -666 is passed when the x positions are
				// equal.
				float _peopleVelocityXToSet = -666;
				if (squad.transform.position.x > transform.position.x) {
					_peopleVelocityXToSet = 10;
				} else if (squad.transform.position.x < transform.position.x) {
					_peopleVelocityXToSet = -10;
				}



				bool _mineCivillianKillPowerGiven = true;
				if (CYENetArmyController.Get()) {
					// Applied locally only to the leading player's squads, or to neutral squads on
					// the master; other squads get a request through PleaseKillPeopleComplex. A
					// lethal amount is rounded up to a whole number before it is sent.
					_mineCivillianKillPowerGiven = ((squad.Player == CYEWorldController.Get().GetLeadingPlayer()) || (squad.Player == CYE_PLAYER.NONE && PhotonNetwork.isMasterClient));
					if (_mineCivillianKillPower >= squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue) {
						_mineCivillianKillPower = Mathf.Ceil(_mineCivillianKillPower);
					}
					if (!_mineCivillianKillPowerGiven) {
						CYENetArmyController.Get().PleaseKillPeopleComplex(squad.NetID, _mineCivillianKillPower,
												_howMuchToKill, true, true, _peopleVelocityXToSet, -666, false);
					} else {
						CYENetArmyController.Get().KillPeopleComplex(squad.NetID, _mineCivillianKillPower,
												_howMuchToKill, true, true, _peopleVelocityXToSet, -666, false);
					}
				}
				if (_mineCivillianKillPowerGiven) {
					squad.KillPeople(_mineCivillianKillPower, _howMuchToKill, true, true, _peopleVelocityXToSet, -6666);
					squad.SetDuringMovement(_isDuringMovement);
					squad.WaitForTileSeizure = _waitForTileSeizure;

				}

			}
		}



		return _mineCivillianKillPower;
	}

	public void DetonateLandmineItem(bool byNet = false) {




		// Set first so the chain reaction below can't start this mine again.
		IsDuringDetonate = true;



		if (byNet == false) {

			float _totalKillsCount = 0;

			// Visits the mine's own tile and the eight around it, one world unit per step.
			for (int x = -1; x <= 1; x++) {
				for (int y = -1; y <= 1; y++) {

					Vector3 newPos = transform.position;
					newPos.x += x;
					newPos.y += y;


					CYETileController tile = CYEWorldController.Get().GetTileControllerAt(newPos);
					if (tile) {
						foreach (CYESquadController squad in tile.SquadsList) {

							float _mineCivillianKillPower = TryKillSquad(squad);
							// Only damage to squads that are neither the leading player's nor
							// neutral counts toward the 40 needed for the achievement.
							if (squad.Player != CYEWorldController.Get().GetLeadingPlayer() && squad.Player != CYE_PLAYER.NONE) {
								_totalKillsCount += _mineCivillianKillPower;
							}
						}

						// Items on the mine's own tile are not touched.
						if (tile != ConnectedTile) {
							List<CYEItem> _tempItemsList = CYEWorldController.Get().GetItemsAt(tile.transform.position);
							if (_tempItemsList != null && _tempItemsList.Count > 0) {
								foreach (CYEItem item in _tempItemsList) {
									CYELandmineItemController _landmineController = item.GetComponent<CYELandmineItemController>();
									// Starts other mines with a 0.05 s offset. An unarmed mine
									// ignores the call inside BeginDetonateLandmineItem.
									if (_landmineController && _landmineController.ConnectedTile && _landmineController != this && _landmineController.IsDuringDetonate == false) {
										_landmineController.BeginDetonateLandmineItem(0.05f);
									} else {
										CYEDummyItemController _dummyItemController = item.GetComponent<CYEDummyItemController>();
										if (_dummyItemController) {

											if (_dummyItemController.MySquad) {
												// A dummy with a squad takes 50 times the power
												// computed for that squad, which is not itself
												// damaged. Without a squad it takes
												// TakingLifeMultiplier*50, for example 50 at 1.0.
												float _mineCivillianKillPower = TryKillSquad(_dummyItemController.MySquad, false);
												if (_mineCivillianKillPower > 0) {
													_dummyItemController.TakeLifeInDummyItem(_mineCivillianKillPower*50);
												}
											} else {
												_dummyItemController.TakeLifeInDummyItem(TakingLifeMultiplier*50);
											}

										}
									}
								}
							}
						}
					}





				}
			}

			if (AchieveThat.Get()) {
				if (_totalKillsCount >= 40) {
					AchieveThat.Get().Achievements.Unlock("EXPLODE_YOUR_ENEMIES");
				}
			}
		}

		if (LandmineItemEffect) {
			LandmineItemEffectObject = Instantiate(LandmineItemEffect, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
		}

		// Cleared before Destroy, so for the rest of this frame the mine counts as unplaced.
		ConnectedTile = null;

		// Only local detonations are relayed, which stops a network call from echoing back.
		if ((byNet == false) && CYENetArmyController.Get()) {
			CYENetArmyController.Get().DetonateLandmineItem(HelperItem.NetID);
		}
		Destroy(gameObject);
	}

	private void UpdateVis() {
		if (ConnectedTile) {
			if (LandmineItemEffect) {
				LandmineItemEffect.SetActive(true);
			}
		} else {
			if (LandmineItemEffect) {
				LandmineItemEffect.SetActive(false);
			}
		}
		UpdateTextElements();
	}

	private void UpdateTextElements() {
		TextElements = gameObject.GetComponentsInChildren<TextMesh>();
		if (TextElements != null) {
			foreach (var item in TextElements) {
				if (item.name.Contains("DebugText"))
					continue;
				// CountText shows whole seconds left, rounded up. TimeToActivate 3 with counter
				// 0.4 leaves 2.6 and shows "3", and the text is blank once armed. Texts are left
				// alone when TimeToActivate <= 0.
				if (TimeToActivate > 0) {
					if (item.name.Equals("CountText")) {

						float left = TimeToActivate - ActivatingCounter;
						if (left >= 0) {
							item.text = Mathf.CeilToInt(left).ToString();
						} else {
							item.text = string.Empty;
						}
					} else if (item.name.Equals("TypeText")) {
						item.text = string.Empty;
					} else {
						item.text = string.Empty;
					}
				}
			}

		}
	}
}
