using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store.CYEStore
{
	/// <summary>
	/// Listens to the store: whenever the premium item may have changed hands, the account status is checked again
	/// </summary>
	public class CYESoomlaEventHandler
	{
		public CYESoomlaEventHandler()
		{
			StoreEvents.OnSoomlaStoreInitialized += onSoomlaStoreInitialized;
			StoreEvents.OnMarketPurchase += onMarketPurchase;
			StoreEvents.OnMarketPurchaseCancelled += onMarketPurchaseCancelled;
			StoreEvents.OnGoodBalanceChanged += onGoodBalanceChanged;
			StoreEvents.OnRestoreTransactionsFinished += onRestoreTransactionsFinished;
			StoreEvents.OnUnexpectedStoreError += onUnexpectedStoreError;
		}

		public void onSoomlaStoreInitialized()
		{
			Debug.Log("Store: initialized");
			CheckPremiumStatus();
		}

		public void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
		{
			Debug.Log("Store: purchased " + ((pvi != null) ? pvi.ItemId : string.Empty));
			CheckPremiumStatus();
		}

		public void onMarketPurchaseCancelled(PurchasableVirtualItem pvi)
		{
			Debug.Log("Store: purchase cancelled " + ((pvi != null) ? pvi.ItemId : string.Empty));
		}

		public void onGoodBalanceChanged(VirtualGood good, int balance, int amountAdded)
		{
			if (good != null && good.ItemId == CYESoomlaStoreAssets.PREMIUM_STATUS_ITEM_ID)
			{
				CheckPremiumStatus();
			}
		}

		public void onRestoreTransactionsFinished(bool success)
		{
			Debug.Log("Store: restore transactions finished " + success);
			CheckPremiumStatus();
		}

		public void onUnexpectedStoreError(int errorCode)
		{
			Debug.LogError("Store: unexpected error " + errorCode);
		}

		// The status itself is read from the store inventory by the game state controller, at its next update.
		void CheckPremiumStatus()
		{
			if (CYEGameStateController.Get())
			{
				CYEGameStateController.Get().TimeToNextCheckPremium = 0.0f;
			}
		}
	}
}
