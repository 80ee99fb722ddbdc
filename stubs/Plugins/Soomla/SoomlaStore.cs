// Stand-in for the Soomla store (namespaces Soomla.Store and Soomla.Store.Example): SoomlaStore,
// IStoreAssets and the virtual item types, StoreInventory, StoreEvents, ExampleWindow.
// A plain stand-in for a billing service that answers UNPAID: the store initialises (with the game's
// IStoreAssets), every balance is 0, a purchase never goes through (BuyItem sends
// OnMarketPurchaseStarted then OnMarketPurchaseCancelled), a restore finds nothing
// (OnRestoreTransactionsStarted, OnRestoreTransactionsFinished(false)).
// Test API: only a test's own call may set a balance:
//   static void StoreInventory.TestSetBalance(string itemId, int balance)
// ExampleWindow.OpenWindow only records that the Soomla example window was asked for (IsOpen).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
	}

	public abstract class VirtualItem
	{
		public string Name;
		public string Description;
		public string ItemId;

		protected VirtualItem(string name, string description, string itemId)
		{
			Name = name;
			Description = description;
			ItemId = itemId;
		}
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId)
			: base(name, description, itemId)
		{
		}
	}

	public class MarketItem
	{
		public string ProductId;
		public double Price;

		public MarketItem(string productId, double price)
		{
			ProductId = productId;
			Price = price;
		}
	}

	public abstract class PurchaseType
	{
	}

	public class PurchaseWithMarket : PurchaseType
	{
		public MarketItem MarketItem;

		public PurchaseWithMarket(string productId, double price)
		{
			MarketItem = new MarketItem(productId, price);
		}
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId)
		{
			PurchaseType = purchaseType;
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}

	// A good bought once and kept for ever (e.g. the premium account).
	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}

	public static class StoreEvents
	{
		public static Action OnSoomlaStoreInitialized = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
		public static Action<PurchasableVirtualItem, string> OnItemPurchased = delegate { };
		public static Action<VirtualGood, int, int> OnGoodBalanceChanged = delegate { };
		public static Action OnRestoreTransactionsStarted = delegate { };
		public static Action<bool> OnRestoreTransactionsFinished = delegate { };
		public static Action<int> OnUnexpectedStoreError = delegate { };
	}

	public static class SoomlaStore
	{
		static IStoreAssets assets;

		public static bool Initialized { get; private set; }

		public static bool Initialize(IStoreAssets storeAssets)
		{
			if (Initialized)
			{
				return false;
			}
			assets = storeAssets;
			Initialized = true;
			StoreEvents.OnSoomlaStoreInitialized();
			return true;
		}

		public static void StartIabServiceInBg()
		{
		}

		public static void StopIabServiceInBg()
		{
		}

		public static void RestoreTransactions()
		{
			StoreEvents.OnRestoreTransactionsStarted();
			StoreEvents.OnRestoreTransactionsFinished(false);
		}

		internal static VirtualGood FindGood(string itemId)
		{
			if (assets == null || assets.GetGoods() == null)
			{
				return null;
			}
			return Array.Find(assets.GetGoods(), g => g != null && g.ItemId == itemId);
		}
	}

	public static class StoreInventory
	{
		static readonly Dictionary<string, int> balances = new Dictionary<string, int>();

		public static int GetItemBalance(string itemId)
		{
			int balance;
			balances.TryGetValue(itemId, out balance);
			return balance;
		}

		// No billing here: the purchase is started and cancelled, the balance stays as it is.
		public static void BuyItem(string itemId, string payload)
		{
			VirtualGood good = SoomlaStore.FindGood(itemId);
			Debug.Log("Store stand-in: purchase of " + itemId + " does not go through (unpaid).");
			StoreEvents.OnMarketPurchaseStarted(good);
			StoreEvents.OnMarketPurchaseCancelled(good);
		}

		// Test API: sets a balance as if bought (sends OnGoodBalanceChanged for a known good).
		public static void TestSetBalance(string itemId, int balance)
		{
			int old = GetItemBalance(itemId);
			balances[itemId] = balance;
			VirtualGood good = SoomlaStore.FindGood(itemId);
			if (good != null)
			{
				StoreEvents.OnGoodBalanceChanged(good, balance, balance - old);
			}
		}
	}
}

namespace Soomla.Store.Example
{
	public static class ExampleWindow
	{
		public static bool IsOpen { get; private set; }

		public static void OpenWindow()
		{
			IsOpen = true;
		}
	}
}
