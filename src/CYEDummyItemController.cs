/*
 * Creates a decoy item that works in one of two modes. With SquadPrefab set, it spawns and rides a
 * one-person squad and keeps that squad blocked. Without it, the item sits on a tile with
 * HPQunatity as its life, and a single enemy squad on the tile wears it down on combat ticks.
 * Start does one-time setup, guarded by wasFirstIni. When a network army controller exists, the
 * destroy, merge and damage logic in Update runs only on the master client. HP loss, destruction
 * and merged state are mirrored through CYENetArmyController, and the byNet flags stop a received
 * change from being sent again.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEDummyItemController : MonoBehaviour {
	#region Inspector Settings
	public bool CanBePlacedOnSquads;
	public Animator MyAnimator;
	public GameObject SquadPrefab;
	public float HPQunatity;
	public float PrevHPQunatity;
	public float MorphingSpeedPerSingleItem = 10f;
	public float OperatingTime = 10f;
	public float EnemyDefenseDivider = 3f;
	public bool EnemyFreezing = true;
	public float MyDefenseAgainstMelee = 1f;
	private float TimeToNextAttack;
	/// <summary>
	/// Set after the first Start, so an item that already has it set skips spawning a squad or
	/// attaching to a tile.
	/// </summary>
	[HideInInspector] public bool wasFirstIni = false;

	/// <summary>
	/// Copied into the squad's NetID every frame by UpdatePlayerForMySquad.
	/// </summary>
	[HideInInspector] public int MySquadNetId = -1;
	#endregion

	#region Logic Varibles Founded In Real Time
	private bool IsCombat;
	#endregion

	#region Var Settings
	[HideInInspector] public float OperatingCounter = 0f;
	[HideInInspector] public GameObject ConnectedObject = null;

	private TextMesh[] TextElements;
	[HideInInspector] public CYEItem HelperItem;
	[HideInInspector] public CYESquadController MySquad;
	private bool IsMySquadAttackedFromDistant;
	#endregion

	#region Effects
	public GameObject DummyItemEffect;
	private GameObject DummyItemEffectObject;
	#endregion

	private void Awake() {
		HelperItem = GetComponent<CYEItem>();
		MySquad = null;
	}

	void Start() {
		gameObject.transform.position = CYEWorldController.Get().SnapToEveryTile(gameObject.transform.position);

		// LateUpdate compares against this value to detect an HP drop since the previous frame.
		PrevHPQunatity = HPQunatity;

		if (!wasFirstIni) {
			if (SquadPrefab) {
				int peopleCount = 1;
				GameObject SquadGO = Instantiate(SquadPrefab, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
				CYESquadController newSquad = SquadGO.GetComponent<CYESquadController>();
				// The new squad is placed under the scene object named "Squads", which
				// GameObject.Find requires to exist.
				SquadGO.transform.SetParent(GameObject.Find("Squads").transform);

				CYESquadController.SquadInitData data = new CYESquadController.SquadInitData();
				data.Player = HelperItem.OwnerPlayer;
				data.FromSquad = newSquad;
				data.ShouldGo = false;
				data.PeopleCount = 0f;
				newSquad.MorphingSpeedMult = MorphingSpeedPerSingleItem;

				List<CYESquadPersonController> people = new List<CYESquadPersonController>();
				float leftPeopleCount = (float)peopleCount;
				for (int i = 0; i < peopleCount; i++) {
					if (leftPeopleCount <= 0f) {
						break;
					}
					GameObject PersonInstance = newSquad.InstantiateNewPerson();
					CYESquadPersonController controller = PersonInstance.GetComponent<CYESquadPersonController>();

					controller.IsActive = true;
					controller.SetPlayer(data.Player);

					people.Add(controller);
				}

				data.People = people;

				// SendMessage delivers the init data to the squad, which receives the single
				// active person created above.
				SquadGO.SendMessage("InitSquad", data);
				if (CYENetArmyController.Get()) {
					newSquad.NetID = CYENetArmyController.Get().GetNextSquadNetId(HelperItem.OwnerPlayer);
				}

				// In squad mode, the item becomes a child of its own squad. Update treats a parent
				// tagged "Squad" as the connection.
				transform.SetParent(SquadGO.transform);
				ConnectedObject = SquadGO.gameObject;
			} else {
				CYETileController tileController = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);
				transform.SetParent(tileController.gameObject.transform);
				ConnectedObject = tileController.gameObject;

				if (DummyItemEffect) {
					DummyItemEffectObject = Instantiate(DummyItemEffect, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
					DummyItemEffectObject.transform.parent = gameObject.transform;
				}
			}

			wasFirstIni = true;
		}

		// forceReload reapplies the owner even when the squad's player already matches.
		UpdatePlayerForMySquad(true);
		UpdateVis();
	}

	public void SetNewNetIdForSquadInDummyItem(int newSquadId) {
		// The id is stored even when there is no squad yet, so the next UpdatePlayerForMySquad
		// applies it.
		if (GetMySquad() && MySquad) {
			MySquad.NetID = newSquadId;
		}

		MySquadNetId = newSquadId;
	}

	public CYESquadController GetMySquad() {
		// The lookup is lazy: it searches the children once and is repeated whenever the cached
		// squad has been destroyed.
		if (!MySquad) {
			MySquad = GetComponentInChildren<CYESquadController>();
		}
		return MySquad;
	}

	void UpdatePlayerForMySquad(bool forceReload = false) {
		// Reset on every call and raised only while the squad is under an active distant attack;
		// LateUpdate feeds it to the animator.
		IsMySquadAttackedFromDistant = false;
		if (GetMySquad()) {
			MySquad.NetID = MySquadNetId;
			if (forceReload || MySquad.Player != HelperItem.OwnerPlayer) {
				MySquad.SetPlayer(HelperItem.OwnerPlayer);
			}

			if(MySquad.IsUnderActiveDistantAttack()) {
				IsMySquadAttackedFromDistant = true;
			}
		}
	}

	void Update() {
		bool runLogic = true;
		// Non-master clients still update visuals, and for a tile decoy they still run the tick
		// timer, but damage, merges and destruction reach them only through the network calls.
		if (CYENetArmyController.Get() && !PhotonNetwork.isMasterClient) {
			runLogic = false;
		}

		CYETileController tileController = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);

		UpdatePlayerForMySquad();
		List<CYESquadController> squadsAtPlayerTile = tileController.SquadsList;
		IsCombat = false;
		if (runLogic && squadsAtPlayerTile.Count > 0) {
			foreach (CYESquadController squad in squadsAtPlayerTile) {
				// A friendly squad that still has people on the tile removes the decoy.
				if (squad && squad.Player == HelperItem.OwnerPlayer && squad.People.Count > 0) {
					DestroyDummyItem();
					return;
				}
			}
		}

		if (SquadPrefab && runLogic) {
			if (transform.parent && transform.parent.tag.Equals("Squad")) {
				ConnectedObject = transform.parent.transform.gameObject;
			} else if (ConnectedObject)  {
				Debug.Log(transform.parent.tag);
				DestroyDummyItem();
				return;
			} else {
				ConnectedObject = null;
			}

			// If another living squad already carries a decoy and this one is loose, this decoy
			// adds its morphing speed to that squad (for example, 10 + 10 = 20) and goes away. If
			// both are connected and share a player, the two sides take the larger speed. A loose
			// decoy that finds no carrier attaches to the squad.
			if (squadsAtPlayerTile.Count > 0) {
				foreach (CYESquadController squad in squadsAtPlayerTile) {
					if(squad.PeopleHPSumValue > 0f) {
						CYEDummyItemController dummyItem = squad.GetComponentInChildren<CYEDummyItemController>();
						if (dummyItem && !ConnectedObject) {
							squad.MorphingSpeedMult += MorphingSpeedPerSingleItem;
							DestroyDummyItem();

							return;
						} else if (dummyItem && ConnectedObject && ConnectedObject.GetComponent<CYESquadController>().Player == squad.Player) {
							MorphingSpeedPerSingleItem = squad.MorphingSpeedMult = Mathf.Max(squad.MorphingSpeedMult, MorphingSpeedPerSingleItem);
						} else if (!ConnectedObject) {
							transform.SetParent(squad.transform);
							ConnectedObject = squad.gameObject;
						}
					}
				}
			}

			// The carried squad is kept blocked every frame, and only this decoy is kept under it.
			if (ConnectedObject) {
				ConnectedObject.GetComponent<CYESquadController>().NotifyUnderBlocking();
				CYEDummyItemController[] dummyItems = ConnectedObject.GetComponentsInChildren<CYEDummyItemController>();
				if (dummyItems.Length > 1) {
					foreach (CYEDummyItemController dummyItem in dummyItems ) {
						if (dummyItem != this) {
							dummyItem.DestroyDummyItem();
						}
					}
				}
			}
		} else if (ConnectedObject && squadsAtPlayerTile.Count == 1) {
			CYESquadController squad = squadsAtPlayerTile[0];
			if (squad && squad.Player != HelperItem.OwnerPlayer) {
				if (EnemyFreezing) {
					squad.NotifyUnderBlocking();
				}
				if (squad.People.Count > 0 && !squad.IsUnderBlockingDistantAttack()) {
					if (squad.ThisDragon == null || !squad.ThisDragon.IsExhausted) {
						IsCombat = true;
						bool shouldAttackNow = false;

						// The interval is added rather than assigned, so overshoot carries over.
						// For example, with an interval of 1, a timer at −0.02 resets to 0.98.
						TimeToNextAttack -= Time.deltaTime;
						if (TimeToNextAttack <= 0f) {
							TimeToNextAttack += CYEMainConfig.Get().CombatSettings.CombatTickInterval;
							shouldAttackNow = true;
						}
						if (runLogic && shouldAttackNow) {

							CYEBuildingController building = tileController.BuildingOnTile;
							float boosterAttackMult = 1f;
							if (building) {
								CYEBoostBuilding h_Boost = building.HelperBoostBuilding;
								if (h_Boost) {
									boosterAttackMult = h_Boost.GetAttackMultBoost(squad);
								}
							}
							float distantAttackMult = squad.GetUpgradeData().DistantAttackForceMultiplier;

							squad.UpdateAttackMultiplier();
							float killingForce = squad.AttackMult * boosterAttackMult * distantAttackMult;

							// With one squad here, the counter grows by force × 2 × dt. For
							// example, a force of 1.5 and a dt of 0.02 add 0.06.
							OperatingCounter += squadsAtPlayerTile.Count * killingForce * 2f * Time.deltaTime;

							float tmpBoosterAttackMult = 1f;
							if (building) { //second time for net synchro for eaxmple booster on other tile
								CYEBoostBuilding h_Boost = building.HelperBoostBuilding;
								if (h_Boost) {
									tmpBoosterAttackMult = h_Boost.GetAttackMultBoost(squad);
								}
							}

							float tickMultiplier = CYEMainConfig.Get().CombatSettings.CombatTickPowerMultiplier;
							float massEffectConst = CYEMainConfig.Get().CombatSettings.MassEffectConst;
							// The second pass uses AttackForceMultiplier instead of the distant
							// one and looks up the booster again.
							distantAttackMult = squad.GetUpgradeData().AttackForceMultiplier;
							killingForce = squad.AttackMult * tmpBoosterAttackMult * distantAttackMult;

							// Damage is ActiveCount × tick × force × mass + force × (1 − mass),
							// with force first divided by a positive MyDefenseAgainstMelee. For
							// example, 4 people, a tick of 0.5, a force of 2 and a mass of 0.8
							// give 3.2 + 0.4 = 3.6. This is rounded to hundredths and logged
							// before it is capped to the remaining HP.
							float avargeForce = killingForce;
							if (MyDefenseAgainstMelee > 0f) {
								avargeForce /= MyDefenseAgainstMelee;
							}
							float totalForce = 0f;
							totalForce = (float)squad.ActiveCount * tickMultiplier * avargeForce * massEffectConst 
								+ avargeForce * (1f - massEffectConst);
							totalForce = Mathf.Round(totalForce * 100f) / 100f;
							squad.LastEnemyKillingForce += totalForce;

							totalForce = Mathf.Min(totalForce, HPQunatity);
							TakeLifeInDummyItem(totalForce);
						}
						// Runs every combat frame, not only on ticks, so the squad's multiplier
						// does not stay modified.
						squad.ResetAttackMultiplier();
						squad.NotifyResourcesExtracting();
					}
				}
			}
		}
		
		UpdateVis();

		if (runLogic && ConnectedObject) {
			if (!SquadPrefab) {
				// Another same-owner decoy on the same tile and the same connected object absorbs
				// this one. Its counter is reduced by this item's remaining time (for example, 10
				// − 4 = 6), it gains this item's HP, its morphing speed is halved with a floor of
				// 0.0001, and its defense divider is multiplied by this item's.
				List<CYEItem> itemsAtMyTile = CYEWorldController.Get().GetItemsAt(transform.position);
				if (itemsAtMyTile != null) {
					foreach (CYEItem otherItem in itemsAtMyTile) {
						CYEDummyItemController otherDummyItem = otherItem.GetComponent<CYEDummyItemController>();
						if (otherDummyItem != null && otherDummyItem != this && otherDummyItem.HelperItem.OwnerPlayer == HelperItem.OwnerPlayer
							&& ConnectedObject == otherDummyItem.ConnectedObject) { //make sure we not destroying item we are conection for eaxmple we can connect to benches and here 2nd item does not have ConnectedObject but first one has.

							if (OperatingTime > 0f) {
								otherDummyItem.OperatingCounter -= OperatingTime - OperatingCounter;
							}
							otherDummyItem.HPQunatity += HPQunatity;
							otherDummyItem.MorphingSpeedPerSingleItem /= 2f;
							otherDummyItem.MorphingSpeedPerSingleItem = Mathf.Max(0.0001f, otherDummyItem.MorphingSpeedPerSingleItem);
							otherDummyItem.EnemyDefenseDivider *= EnemyDefenseDivider;

							// Sends the merged values so that clients match the master.
							if (CYENetArmyController.Get()) {
								CYENetArmyController.Get().UpdateDummyItemState(otherDummyItem.OperatingCounter, otherDummyItem.HPQunatity, otherDummyItem.MorphingSpeedPerSingleItem, otherDummyItem.EnemyDefenseDivider, otherDummyItem.HelperItem.NetID);
							}

							DestroyDummyItem();
							return;
						}
					}
				}
			}
			// While connected, the counter also advances by real time on top of the combat
			// increase.
			OperatingCounter += Time.deltaTime;
		}

		// An OperatingTime of zero or less means no time limit, so only HP ends the decoy.
		// Non-master clients never destroy it here.
		if ((OperatingTime > 0f && OperatingCounter >= OperatingTime) || HPQunatity <= 0f) {
			if (runLogic) {
			DestroyDummyItem();
			return;
			}
		}
	}

	public void UpdateDummyItemState(float operatingCounter, float hp_qunatity, float morphingSpeedPerSingleItem, float enemyDefenseDivider) {
		OperatingCounter = operatingCounter;
		HPQunatity = hp_qunatity;
		MorphingSpeedPerSingleItem = morphingSpeedPerSingleItem;
		EnemyDefenseDivider = enemyDefenseDivider;
	}

	/// <summary>
	/// Local calls send the damage to the network first; byNet marks a received message, so it is
	/// applied without being sent again.
	/// </summary>
	public void TakeLifeInDummyItem(float amount, bool byNet = false) {
		if (!byNet && CYENetArmyController.Get()) {
			CYENetArmyController.Get().TakeLifeInDummyItem(amount, HelperItem.NetID);
		}

		HPQunatity -= amount;
	}

	void LateUpdate() {
		if (HelperItem) {
			// Runs after Update, so when a CYEItem is present this overrides the flag position
			// that UpdateVis set.
			transform.position = HelperItem.StartPos;
		}

		if (MyAnimator) {
			// The combat animation also plays when HP fell since the last frame or when the squad
			// is under a distant attack.
			MyAnimator.SetBool("IsCombat", IsCombat || PrevHPQunatity > HPQunatity || IsMySquadAttackedFromDistant);
		}
		PrevHPQunatity = HPQunatity;
	}

	public void DestroyDummyItem(bool byNet = false) {
		if (!byNet && CYENetArmyController.Get()) {
			CYENetArmyController.Get().DestroyDummyItem(HelperItem.NetID);
		}

		// In squad mode, the spawned squad is removed together with the decoy.
		if(SquadPrefab) {
			Destroy(ConnectedObject);
		}

		if (DummyItemEffectObject) {
			Destroy(DummyItemEffectObject);
		}

		Destroy(gameObject);
	}
	
	void UpdateVis() {
		if (ConnectedObject) {
			if (SquadPrefab) {
				CYESquadController squad = ConnectedObject.GetComponent<CYESquadController>();
				if (squad && squad.SquadFlag) {
					transform.position = squad.SquadFlag.gameObject.transform.position;
				}
			}

			if (DummyItemEffect) {
				DummyItemEffect.SetActive(true);
			}
		} else {
			if (DummyItemEffect) {
				DummyItemEffect.SetActive(false);
			}
		}
		
		UpdateTextElements();
	}

	void UpdateTextElements() {
		TextElements = gameObject.GetComponentsInChildren<TextMesh>();
		if(TextElements != null && TextElements.Length > 0) {
			for(int i = 0; i < TextElements.Length; i++) {
				TextMesh current = TextElements[i];
				if(current.name.Contains("DebugText")) {
					continue;
				}

				// When debug text is off, every non-debug text is hidden. Otherwise, timed decoys
				// show the remaining seconds rounded up, and untimed ones show HP rounded up, for
				// example 7.2 as 8.
				if(!CYEMainConfig.Get().DebugSettings.ShowItemDebugText) {
					current.gameObject.SetActive(false);
				} else if (OperatingTime > 0f && current.name.Equals("CountText")) {
					current.text = Mathf.CeilToInt(OperatingTime - OperatingCounter).ToString();
				} else if (OperatingTime > 0f && current.name.Equals("TypeText")) {
					current.text = string.Empty;
				} else if (OperatingTime <= 0f && HPQunatity > 0f) {
					if (current.name.Equals("CountText")) {
						current.text = (HPQunatity > 0f ? Mathf.CeilToInt(HPQunatity).ToString() : string.Empty);
					} else {
						current.text = string.Empty;
					}
				} else {
					current.text = string.Empty;
				}
			}
		}
	}
}
