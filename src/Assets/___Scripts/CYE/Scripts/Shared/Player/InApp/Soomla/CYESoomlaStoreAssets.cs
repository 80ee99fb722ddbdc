using Soomla.Store;

/// <summary>
/// The goods of the game's store: only the premium account, bought once and kept for ever
/// </summary>
public class CYESoomlaStoreAssets : IStoreAssets
{
	public const string PREMIUM_STATUS_ITEM_ID = "premium_status_ID";
	public const string PREMIUM_STATUS_PRODUCT_ID = "premium_status";

	public static VirtualGood PREMIUM_STATUS = new LifetimeVG(
		"Premium account",
		"All campaigns, battles and online battles",
		PREMIUM_STATUS_ITEM_ID,
		new PurchaseWithMarket(PREMIUM_STATUS_PRODUCT_ID, 4.99));

	public int GetVersion()
	{
		return 1;
	}

	public VirtualCurrency[] GetCurrencies()
	{
		return new VirtualCurrency[] { };
	}

	public VirtualGood[] GetGoods()
	{
		return new VirtualGood[] { PREMIUM_STATUS };
	}
}
