/*
 * Gives one player a set of free inventory items when the scene starts, then removes itself. Awake
 * picks that player's items controller from the in-game UI. Start may bail out depending on the
 * battle result, chooses the item list for free accounts, and adds the items. It then creates an
 * exclamation marker and places it on the first inventory button whose prefab matches a given
 * item. A CYESetObjectVisible helper added to the marker then decides when the marker goes away.
 * If the world or the items controller is missing, nothing is given and the object stays.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CYEFreeItemsGiver : MonoBehaviour {
	#region Inspector Settings
	public CYE_PLAYER ForPlayer;
	public bool OnlyIfBattleWasWon = false;
	public bool FillToThisQuantities = false;
	public bool UseAboveItemsOnFreeAccount = true;
	public List<CYEFreeItemInfoData> FreeItemsToGive = new List<CYEFreeItemInfoData>();
	public List<CYEFreeItemInfoData> FreeItemsToGiveOnFreeAccount = new List<CYEFreeItemInfoData>();
	public GameObject PrefabExclamationMarkToAssign;

	[HideInInspector] public GameObject ExclamationMarkToAssign = null;
	private bool WasInstantiatedExclamationMark = false;

	public List<GameObject> HideObjectsWhenExclamationMarkGone = new List<GameObject>();
	public Vector3 ExclamationMarkOffset = Vector3.zero;
	#endregion
	#region Inner vars
	private CYEItemsController MyItemsController;
	#endregion

	void Awake() {
		if (CYEIngameUI.Get()) {
			// Any value other than PLAYER1 selects Player 2's controller.
			if(ForPlayer == CYE_PLAYER.PLAYER1) {
				MyItemsController = CYEIngameUI.Get().ItemsControllerForPlayer1;
			} else {
				MyItemsController = CYEIngameUI.Get().ItemsControllerForPlayer2;
			}
		}
	}

	void Start() {
		if (OnlyIfBattleWasWon) {
			// Despite its name, the flag ends up false only when BattleState exists and reports
			// WasWon, so items are given only after a won battle.
			bool isVictory = true;
			if (CYEWorldController.Get().BattleState != null && CYEWorldController.Get().BattleState.WasWon) {
				isVictory = false;
			}
			if (isVictory) {
				FreeItemsToGiveOnFreeAccount.Clear();
				FreeItemsToGive.Clear();
				Destroy(gameObject);
				return;
			}
		}

		if (CYEWorldController.Get() && MyItemsController) {
			List<CYEFreeItemInfoData> freeItemsToGive = FreeItemsToGive;
			// The free-account list replaces the normal list only when UseAboveItemsOnFreeAccount
			// is off and the game state reports a free account.
			if (!UseAboveItemsOnFreeAccount && CYEGameStateController.Get() != null && CYEGameStateController.Get().IsFreeAccount()) {
				freeItemsToGive = FreeItemsToGiveOnFreeAccount;
			}

			MyItemsController.AddNewFreeItemsDuringBattle(ForPlayer, freeItemsToGive, FillToThisQuantities);
			// The marker is created at most once. It is placed under the in-game UI or the story
			// map UI only when it carries an Image.
			if (!WasInstantiatedExclamationMark && PrefabExclamationMarkToAssign && !ExclamationMarkToAssign) {
				ExclamationMarkToAssign = Instantiate<GameObject>(PrefabExclamationMarkToAssign);

				if (ExclamationMarkToAssign) {
					Image newImage = ExclamationMarkToAssign.GetComponent<Image>();
					if (newImage) {
						if (CYEIngameUI.Get()) {
							ExclamationMarkToAssign.transform.parent = CYEIngameUI.Get().transform;
						} else if (CYEStoryMapUI.Get()) {
							ExclamationMarkToAssign.transform.parent = CYEStoryMapUI.Get().transform;
						}
					}
				}
				WasInstantiatedExclamationMark = true;
			}
			if (ExclamationMarkToAssign) {
				bool exclamationMarkWasAssigned = false;
				// Items are scanned in list order, and each one is checked against every button.
				// Entries with no prefab or a quantity of zero are skipped, and the first match
				// places the marker and stops both loops.
				foreach (CYEFreeItemInfoData freeItemInfo in freeItemsToGive) {
					if (freeItemInfo != null && freeItemInfo.ItemPrefab != null && freeItemInfo.QuantityToAdd > 0) {
						foreach (GameObject itemGo in MyItemsController.ItemsButtons) {
							CYEInventoryItemController item = itemGo.GetComponent<CYEInventoryItemController>();

							if (item != null && item.ItemPrefab != null && item.ItemPrefab == freeItemInfo.ItemPrefab) {
								ExclamationMarkToAssign.SetActive(true);
								ExclamationMarkToAssign.transform.parent = item.transform;
								// Only the offset's x and y are used as the anchored position; z
								// is ignored.
								ExclamationMarkToAssign.GetComponent<RectTransform>().anchoredPosition = new Vector2(ExclamationMarkOffset.x, ExclamationMarkOffset.y);
								ExclamationMarkToAssign.transform.localScale = itemGo.transform.localScale;
								// The helper destroys the marker when the marker or the button is
								// missing or the button is hidden, and it hides the listed objects
								// when the marker is disabled.
								CYESetObjectVisible setVisibleHelper = ExclamationMarkToAssign.AddComponent<CYESetObjectVisible>();
								setVisibleHelper.ObjectToControll = ExclamationMarkToAssign;
								setVisibleHelper.OtherObject = itemGo;
								setVisibleHelper.DestroyIfObjectToControllMissing = true;
								setVisibleHelper.DestroyIfOtherObjectInvisible = true;
								setVisibleHelper.DestroyIfOtherObjectMissing = true;
								setVisibleHelper.ObjectsToHideOnDisable = HideObjectsWhenExclamationMarkGone;

								// The button's "UISlotCircle" child, if found, is hidden while the
								// marker is active.
								Transform itemImage = item.transform.FindChild("UISlotCircle");
								if (itemImage) {
									setVisibleHelper.HideImageWhenObjectIsActive = itemImage.gameObject;
								}

								exclamationMarkWasAssigned = true;
								break;
							}
						}
					}

					if (exclamationMarkWasAssigned) {
						break;
					}
				}
			}

			// Both lists are emptied before the object is destroyed; this is reached only when the
			// world and the items controller both exist.
			FreeItemsToGiveOnFreeAccount.Clear();
			FreeItemsToGive.Clear();
			Destroy(gameObject);
		}
	}
}
