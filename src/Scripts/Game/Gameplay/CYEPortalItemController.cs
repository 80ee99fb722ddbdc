/*
 * Links portals in pairs and moves squads from one end to the other. Each new unpaired portal
 * pairs with the same owner's last spawned portal, tracked in static fields, if that one is still
 * unpaired, and takes its colour. While paired, Update teleports eligible squads to the partner's
 * tile and uses LastVisitedPortal to keep them from bouncing straight back. It also removes a
 * duplicate portal of the same owner on one tile and expires the portal when OperatingCounter
 * reaches OperatingTime. LateUpdate pins the position and destroys a portal left with neither a
 * partner nor a HandledItem.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEPortalItemController : MonoBehaviour {
	bool WasFirstUpdateWithPairedPortal = false;
	[HideInInspector]
	public GameObject HandledItem;
	public CYEPortalItemController PairedPortal;
	/// <summary>
	/// Shared by all instances. PLAYER2 portals use the second field, and every other owner uses
	/// the first.
	/// </summary>
	private static CYEPortalItemController LastSpawnedItemForPlayer1 = null;
	private static CYEPortalItemController LastSpawnedItemForPlayer2 = null;
	[HideInInspector]
	public float OperatingCounter = 0;
	public float OperatingTime = 10;
	private CYETileController ConnectedTile = null;
	[HideInInspector]
	public bool wasFirstIni = false;
	public GameObject PortalItemEffect;
	private TextMesh[] TextElements = null;
	[HideInInspector]
	public CYEItem HelperItem = null;

	[HideInInspector]
	public Color ColorForThisPair = Color.white;

	private void Awake() {
		HelperItem = GetComponent<CYEItem>();
	}

	void Start() {
		if (!wasFirstIni) {
			gameObject.transform.position = CYEWorldController.Get().SnapToEveryTile(gameObject.transform.position);
			if (HelperItem) {
				// Making StartPos equal DestPos keeps LateUpdate holding the portal on the snapped
				// point.
				HelperItem.StartPos = HelperItem.DestPos = gameObject.transform.position;
			}
			ConnectedTile = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);
			transform.SetParent(ConnectedTile.gameObject.transform);
			wasFirstIni = true;
		}

		//Random RGB
		if (!PairedPortal) {
			// Each channel is drawn from 0.2 to 1. If all three are below 0.5, red is forced to 1;
			// if their sum exceeds 2.25, red is zeroed, so (0.9, 0.8, 0.7) becomes (0, 0.8, 0.7).
			float _randR = Random.Range(0.2f, 1.0f);
			float _randG = Random.Range(0.2f, 1.0f);
			float _randB = Random.Range(0.2f, 1.0f);
			float _randSum = _randR + _randG + _randB;
			if (_randR < 0.5f && _randG < 0.5f && _randB < 0.5f) {
				_randR = 1;
			} else if (_randSum > (2.25f)) {
				//too white - need to be darker
				_randR = 0;
			}
			ColorForThisPair = new Color(_randR, _randG, _randB, 1);
			SpriteRenderer itemSprite = GetComponentInChildren<SpriteRenderer>();
			if (itemSprite) {
				itemSprite.color = ColorForThisPair;
			}
		}


		// Pairing runs before this portal registers as the last spawned one, so it can't pair with
		// itself.
		UpdatePair();
		if (HelperItem.OwnerPlayer == CYE_PLAYER.PLAYER2) {
			LastSpawnedItemForPlayer2 = this;
		} else {
			LastSpawnedItemForPlayer1 = this;
		}
		UpdateVis();
	}

	public void UpdatePair() {
		if (!PairedPortal) {
			CYEPortalItemController _lastSpawnedItem = HelperItem.OwnerPlayer == CYE_PLAYER.PLAYER2 ? LastSpawnedItemForPlayer2 : LastSpawnedItemForPlayer1;
			if (_lastSpawnedItem && !_lastSpawnedItem.PairedPortal) {
				_lastSpawnedItem.PairedPortal = this;
				PairedPortal = _lastSpawnedItem;

				// The partner takes this portal's counter so both ends expire together.
				PairedPortal.OperatingCounter = OperatingCounter;
				ColorForThisPair = PairedPortal.ColorForThisPair;
			}
			SpriteRenderer itemSprite = GetComponentInChildren<SpriteRenderer>();
			if (itemSprite) {
				itemSprite.color = ColorForThisPair;
			}
		}
	}

	// Update is called once per frame
	void Update() {
        if (CYENetArmyController.Get() && CYENetArmyController.Get().Player == HelperItem.OwnerPlayer) {
            return;
        }


		CYETileController tile = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);
		List<CYESquadController> _squadsList = tile.SquadsList;
		bool _isEmptyCopy = false;

		if (PairedPortal && ConnectedTile && _squadsList.Count >= 1) {
			// Walks the list backwards, so if a teleport removes a squad from this tile's list the
			// remaining indices still hold.
			for (int _i = _squadsList.Count - 1; _i >= 0; _i -= 1) {
				CYESquadController _squad = _squadsList[_i];
				// Only squads with active people and no inactive people are moved.
				if (_squad && _squad.People.Count > 0 && _squad.InactivePeople.Count <= 0) {
					if (PairedPortal && PairedPortal.ConnectedTile) {
						if (PairedPortal.PairedPortal == this) {
							if (_squad.LastVisitedPortal != this && _squad.LastVisitedPortal != PairedPortal) {
								_squad.LastVisitedPortal = this;
								_squad.ResetAllBlockings();
								// The second argument stays true until this portal has had an
								// update with its partner while holding no HandledItem.
								CYESquadController _squadAfterTeleport = _squad.TeleportToTile(PairedPortal.ConnectedTile, !WasFirstUpdateWithPairedPortal);


								if (_squadAfterTeleport) {

									// A squad that landed on the partner's tile is marked with
									// this portal, which both ends check, so it isn't sent back.
									// Otherwise the mark is cleared.
									if (_squadAfterTeleport.SquadTile == PairedPortal.ConnectedTile) {
										_squadAfterTeleport.LastVisitedPortal = this;
										if (PortalItemEffect) {
											Instantiate(PortalItemEffect, PairedPortal.transform.position, Quaternion.identity);
										}
									} else {
										_squadAfterTeleport.LastVisitedPortal = null;
									}
								}
							}
						}
					}
				}
			}
		}

		UpdateVis();
		if (ConnectedTile && PairedPortal) {
			OperatingCounter += Time.deltaTime;

			List<CYEItem> _tempItemsList = CYEWorldController.Get().GetItemsAt(transform.position);

			if (_tempItemsList != null) {
				foreach (CYEItem item in _tempItemsList) {
					CYEPortalItemController _portalController = item.GetComponent<CYEPortalItemController>();
					// A second portal of the same owner on the same tile removes this one and
					// relays the removal.
					if (_portalController != null && _portalController != this &&
						_portalController.HelperItem.OwnerPlayer == HelperItem.OwnerPlayer &&
						ConnectedTile == _portalController.ConnectedTile) {
						DestroyPortalItem();

						if (CYENetArmyController.Get()) {
							CYENetArmyController.Get().DestroyItem(HelperItem.NetID);

						}
						return;
					}
				}
			}
		}

		// An OperatingTime of 0 or less never expires. Note the counter only advances while
		// paired.
		if (OperatingTime > 0 && OperatingCounter >= OperatingTime) {
			DestroyPortalItem();
			if (CYENetArmyController.Get()) {
				CYENetArmyController.Get().DestroyItem(HelperItem.NetID);

			}
			return;
		}

		if (PairedPortal && !HandledItem) {
			WasFirstUpdateWithPairedPortal = true;
		}
	}

	private void LateUpdate() {
		if (HelperItem) {
			transform.position = HelperItem.StartPos;
		}
		// A portal left unpaired with no HandledItem is removed after its first frame.
		if (!PairedPortal && !HandledItem) {
			DestroyPortalItem();
		}
	}

	public void DestroyPortalItem() {
		Destroy(gameObject);
	}

	void OnDestroy() {
	}

	private void UpdateVis() {

		if (ConnectedTile) {
			if (PortalItemEffect) {
				PortalItemEffect.SetActive(true);
			}
		} else {
			if (PortalItemEffect) {
				PortalItemEffect.SetActive(false);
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
				if (OperatingTime > 0) {
					if (item.name.Equals("CountText")) {
						// Shows whole seconds of operation left, rounded up: 10 - 2.3 = 7.7 shows
						// "8".
						item.text = Mathf.CeilToInt(OperatingTime - (OperatingCounter)).ToString();
					} else if (item.name.Equals("TypeText")) {
						item.text = string.Empty;
					} else {
						item.text = string.Empty;
					}
				}
			}

		}
	}

	public CYETileController GetTile() {
		return ConnectedTile;
	}

}
