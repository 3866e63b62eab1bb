/* Stand-in for Prime31's Google Play billing (GoogleIAB, GoogleIABManager events, GooglePurchase, GoogleSkuInfo): billing is supported; the inventory answers the asked SKUs found in the store catalogue billing_catalogue.json under persistentDataPath (SKU to price and currency; the store's catalogue shipped beside the game until then) and the purchases owned in this run (kept in memory only, so only a paid purchase makes one). No payment is ever taken: a purchase fails as not paid, unless a test sets GoogleIAB.paid. Consuming a purchase never made fails. Events come on the main thread a frame later. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Prime31
{
	public class GooglePurchase
	{
		public enum GooglePurchaseState { Purchased }

		public string productId;
		public string developerPayload;
		public GooglePurchaseState purchaseState;
	}

	public class GoogleSkuInfo
	{
		public string productId;
		public string price;
		public long priceAmountMicros;
		public string priceCurrencyCode;
	}

	public static class GoogleIAB
	{
		/* Only tests (InternalsVisibleTo Titan.Tests) may make purchases paid. */
		internal static bool paid;

		public static void init(string publicKey) { GoogleIABManager.Init(); }
		public static void queryInventory(string[] skus) { GoogleIABManager.QueryInventory(skus); }
		public static void purchaseProduct(string sku, string developerPayload) { GoogleIABManager.Purchase(sku, developerPayload, paid); }
		public static void consumeProduct(string sku) { GoogleIABManager.Consume(sku); }
	}

	public static class GoogleIABManager
	{
		class CatalogueItem
		{
			public double price;
			public string currency;
		}

		const string Catalogue = "billing_catalogue.json";
		static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void Init() { PluginCallbacks.Post(() => billingSupportedEvent?.Invoke()); }

		internal static void QueryInventory(string[] skus)
		{
			List<GoogleSkuInfo> found;
			List<GooglePurchase> ownedNow;
			lock (PluginState.Sync)
			{
				Dictionary<string, CatalogueItem> catalogue = PluginState.Load<Dictionary<string, CatalogueItem>>(Catalogue);
				found = skus.Where(catalogue.ContainsKey).Select(sku => new GoogleSkuInfo
				{
					productId = sku, priceAmountMicros = (long)Math.Round(catalogue[sku].price * 1000000), priceCurrencyCode = catalogue[sku].currency,
					price = catalogue[sku].price.ToString("0.00", CultureInfo.InvariantCulture) + " " + catalogue[sku].currency
				}).ToList();
				ownedNow = owned.ToList();
			}
			PluginCallbacks.Post(() => queryInventorySucceededEvent?.Invoke(ownedNow, found));
		}

		internal static void Purchase(string sku, string developerPayload, bool paid)
		{
			string error = null;
			int code = 0;
			GooglePurchase purchase = new GooglePurchase { productId = sku, developerPayload = developerPayload, purchaseState = GooglePurchase.GooglePurchaseState.Purchased };
			lock (PluginState.Sync)
			{
				if (!PluginState.Load<Dictionary<string, CatalogueItem>>(Catalogue).ContainsKey(sku))
					(error, code) = ("Item unavailable: " + sku, 4);
				else if (owned.Any(p => p.productId == sku))
					(error, code) = ("Item already owned: " + sku, 7);
				else if (!paid)
					(error, code) = ("Purchase not paid: " + sku, 1);
				else
				{
					owned.Add(purchase);
				}
			}
			if (error == null)
				PluginCallbacks.Post(() => purchaseSucceededEvent?.Invoke(purchase));
			else
				PluginCallbacks.Post(() => purchaseFailedEvent?.Invoke(error, code));
		}

		internal static void Consume(string sku)
		{
			GooglePurchase purchase;
			lock (PluginState.Sync)
			{
				purchase = owned.Find(p => p.productId == sku);
				owned.Remove(purchase);
			}
			if (purchase != null)
				PluginCallbacks.Post(() => consumePurchaseSucceededEvent?.Invoke(purchase));
			else
				PluginCallbacks.Post(() => consumePurchaseFailedEvent?.Invoke("Item not owned: " + sku));
		}
	}
}
