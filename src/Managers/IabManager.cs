/*
 * Maps store SKUs to the rewards they grant and turns a finished purchase into rewards, dialogs
 * and paying-user stats. Store calls are forwarded to an Android billing helper. The SKU table is
 * built only once, the first time InitializeIapTypeValues runs, from remote config values plus
 * fixed starter-bundle contents; it is null before that. A successful purchase goes through
 * OnIapSucceeded. Consumables are consumed on Android or granted at once on iOS through
 * OnIapConsumedSucceeded, while non-consumables open the purchase-complete dialog directly.
 */
using System.Collections.Generic;
using Titan.DialogStates;
using Titan.InAppPurchases;
using Titan.Ui;
using UnityEngine;

namespace Titan.Managers
{
	public class IabManager
	{
		#region singleton

		/// <summary>
		/// Created on first access through a private constructor, so the billing helper exists
		/// exactly once.
		/// </summary>
		private static IabManager instance = null;
		public static IabManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new IabManager();
				}
				return instance;
			}
		}

		#endregion

		private readonly IabHelperAndroid iabHelperAndroid;
		/// <summary>
		/// Null until InitializeIapTypeValues first runs, and SkuToInAppPurchaseContent returns it
		/// as it is.
		/// </summary>
		private Dictionary<string, InAppPurchaseContent> skuToinAppPurchaseContent;
		private IabManager()
		{
			iabHelperAndroid = new IabHelperAndroid();
		}

		public Dictionary<string, InAppPurchaseContent> SkuToInAppPurchaseContent
		{
			get
			{
				return skuToinAppPurchaseContent;
			}
		}

		public void Initialize()
		{
			iabHelperAndroid.Initialize();
		}

		public void RefreshConnection()
		{
			iabHelperAndroid.Refresh();
		}

		public void PurchaseProduct(string sku)
		{
			iabHelperAndroid.PurchaseProduct(sku);
		}

		public void PurchaseAndConsumeProduct(string sku)
		{
		}

		public void ConsumeProduct(string sku)
		{
			iabHelperAndroid.ConsumeProduct(sku);
		}

		public bool IsProductPurchased(string sku)
		{
			return iabHelperAndroid.IsProductPurchased(sku);
		}

		public string GetProductPrice(string sku)
		{
			return iabHelperAndroid.GetProductPrice(sku);
		}

		public float GetProductPriceValue(string sku)
		{
			return iabHelperAndroid.GetProductPriceValue(sku);
		}

		public bool IsBillingAvailable()
		{
			return iabHelperAndroid.IsBillingAvailable();
		}

		public void TryToConsumeUnconsumedProducts()
		{
			iabHelperAndroid.TryToConsumeUnconsumedProducts();
		}

		public void RestoreAllIosNonConsumablePurchases()
		{
		}
		/// <summary>
		/// Makes InitializeIapTypeValues build the table only once. The flag is never reset, so
		/// later remote config updates leave the first values in place.
		/// </summary>
		private bool iapTypeValuesInitialized;
		public void OnRemoteConfigUpdated()
		{
			InitializeIapTypeValues();
		}

		/// <summary>
		/// inAppPurchaseContent is dereferenced without a check, so it must be the non-null table
		/// entry for sku.
		/// </summary>
		public void OnIapSucceeded(string sku, InAppPurchaseContent inAppPurchaseContent)
		{
			if (inAppPurchaseContent.isConsumable)
			{
				if (BuildInfo.IsAndroid())
				{
					// On Android no rewards are granted here; the purchase is only handed to the
					// helper for consumption.
					Instance.ConsumeProduct(sku);
				}
				else if (BuildInfo.IsIos())
				{
					// On iOS this path has no consume step, so the rewards are granted
					// immediately.
					OnIapConsumedSucceeded(inAppPurchaseContent);
				}
			}
			else
			{
				// Both starter bundle SKUs are routed to
				// DialogState_StarterPack.BuyStarterPackContent. Every non-consumable also gets
				// the completion dialog below.
				if (sku == SkuMap.BUNDLE_1_A || sku == SkuMap.BUNDLE_1_B)
				{
					DialogState_StarterPack.BuyStarterPackContent();
				}

				GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_PurchaseComplete);
				((DialogStates.DialogState_PurchaseComplete)GameManager.Instance.CurrentDialogState).SetRewardPositions(inAppPurchaseContent.iapRewards);
			}

			// Stats are updated only when billing is available, and the comparison below reads
			// store prices from the helper.
			if (IsBillingAvailable())
			{
				Player currentPlayer = PlayerManager.Instance.CurrentPlayer;
				currentPlayer.IsPayingUser = true;
				// The stored SKU is replaced only by a strictly higher price. With 4.99 stored,
				// buying a 9.99 item replaces it, while another 4.99 item keeps the first.
				if (currentPlayer.MostExpensiveItemBoughtSKU == string.Empty)
				{
					currentPlayer.MostExpensiveItemBoughtSKU = sku;
				}
				else if (iabHelperAndroid.GetProductPriceValue(sku) > iabHelperAndroid.GetProductPriceValue(currentPlayer.MostExpensiveItemBoughtSKU))
				{
					currentPlayer.MostExpensiveItemBoughtSKU = sku;
				}
			}

			//always turn off the paying user offer once it is bought
			if (sku == SkuMap.BUNDLE_3_A)
			{
				// Buying this bundle ends the special offer for good: it is switched off and
				// marked as over.
				PlayerManager.Instance.CurrentPlayer.PayingUserSpecialOffer_active = false;
				PlayerManager.Instance.CurrentPlayer.PayingUserSpecialOffer_over = true;
			}
		}

		/// <summary>
		/// Grants each reward in array order and saves the game once after all of them. It then
		/// shows the purchase-complete dialog with the same rewards.
		/// </summary>
		public void OnIapConsumedSucceeded(InAppPurchaseContent inAppPurchaseContent)
		{
			// Currency is added through the current game state's UI so the counter animates. The
			// matching shop dialog text is refreshed after each currency reward.
			CurrencyContainerController currencyContainerController = GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController;
			IapReward[] iapRewards = inAppPurchaseContent.iapRewards;
			// Reward types without a branch here, such as PaddleMagnetic, grant nothing on this
			// path.
			for (int i = 0; i < iapRewards.Length; i++)
			{
				if (iapRewards[i].type == IapRewardType.CurrencyPrimary)
				{
					currencyContainerController.AddAnimatedPrimaryCurrency(iapRewards[i].value);
					DialogState_CoinShop.SetDialogPrimaryCurrencyText();
				}
				else if (iapRewards[i].type == IapRewardType.CurrencySecondary)
				{
					currencyContainerController.AddAnimatedSecondaryCurrency(iapRewards[i].value);
					DialogState_GemShop.SetDialogSecondaryCurrencyText();
				}
				else if (iapRewards[i].type == IapRewardType.UnlimitedLivesForXminutes)
				{
					// The reward's value is not read for this type; the duration comes from the
					// called method.
					currencyContainerController.EnergyController.AddUnlimitedLivesFor2Hours();
				}
				else if (iapRewards[i].type == IapRewardType.EachBooster1x)
				{
					// Each of the three boosters gets the reward value cast to byte, so a value
					// above 255 keeps only its low 8 bits; for example, 300 adds 44.
					PlayerManager.Instance.CurrentPlayer.BoosterFireBall += (byte)iapRewards[i].value;
					PlayerManager.Instance.CurrentPlayer.BoosterWreckingBall += (byte)iapRewards[i].value;
					PlayerManager.Instance.CurrentPlayer.BoosterShootingPad += (byte)iapRewards[i].value;
				}
			}

			GameManager.Instance.SaveGame();

			GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_PurchaseComplete);
			((DialogStates.DialogState_PurchaseComplete)GameManager.Instance.CurrentDialogState).SetRewardPositions(iapRewards);
		}

		public void InitializeIapTypeValues()
		{
			if (iapTypeValuesInitialized)
			{
				return;
			}
			else
			{
				iapTypeValuesInitialized = true;
			}

			// A capacity of 50 leaves room above the 16 entries added. Remote config values are
			// read at this moment and not re-read later.
			skuToinAppPurchaseContent = new Dictionary<string, InAppPurchaseContent>(50);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_PRIMARY_1,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencyPrimary, RemoteConfig.Instance.values.currency_primary_1_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_PRIMARY_2,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencyPrimary, RemoteConfig.Instance.values.currency_primary_2_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_PRIMARY_3,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencyPrimary, RemoteConfig.Instance.values.currency_primary_3_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_PRIMARY_4,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencyPrimary, RemoteConfig.Instance.values.currency_primary_4_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_PRIMARY_5,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencyPrimary, RemoteConfig.Instance.values.currency_primary_5_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_PRIMARY_6,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencyPrimary, RemoteConfig.Instance.values.currency_primary_6_value)
					},
					true
					)
				);

			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_SECONDARY_1,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencySecondary, RemoteConfig.Instance.values.currency_secondary_1_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_SECONDARY_2,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencySecondary, RemoteConfig.Instance.values.currency_secondary_2_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_SECONDARY_3,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencySecondary, RemoteConfig.Instance.values.currency_secondary_3_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_SECONDARY_4,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencySecondary, RemoteConfig.Instance.values.currency_secondary_4_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_SECONDARY_5,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencySecondary, RemoteConfig.Instance.values.currency_secondary_5_value)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.CURRENCY_SECONDARY_6,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencySecondary, RemoteConfig.Instance.values.currency_secondary_6_value)
					},
					true
					)
				);
			// Bundles 3 and 2 are consumables, so their multi-part rewards are granted through
			// OnIapConsumedSucceeded.
			skuToinAppPurchaseContent.Add(SkuMap.BUNDLE_3_A,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencySecondary, RemoteConfig.Instance.values.shiny_pack_secondary_currency_amount),
						new IapReward(IapRewardType.UnlimitedLivesForXminutes, RemoteConfig.Instance.values.shiny_pack_unlimited_lives_minutes),
						new IapReward(IapRewardType.EachBooster1x, RemoteConfig.Instance.values.shiny_pack_each_booster_amount)
					},
					true
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.BUNDLE_2_A,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencySecondary, RemoteConfig.Instance.values.upsale_offer_1_secondary_currency_ammount),
						new IapReward(IapRewardType.UnlimitedLivesForXminutes, RemoteConfig.Instance.values.upsale_offer_1_unlimited_lives_minutes)
					},
					true
					)
				);

			// Starter bundles have fixed amounts and are non-consumable. Both variants hold
			// identical content, and OnIapSucceeded routes both to the starter pack dialog's
			// content method.
			skuToinAppPurchaseContent.Add(SkuMap.BUNDLE_1_A,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencyPrimary, 10000),
						new IapReward(IapRewardType.CurrencySecondary, 100),
						new IapReward(IapRewardType.PaddleMagnetic, 1),
						new IapReward(IapRewardType.UnlimitedLivesForXminutes, 120)
					},
					false
					)
				);
			skuToinAppPurchaseContent.Add(SkuMap.BUNDLE_1_B,
				new InAppPurchaseContent(
					new IapReward[]
					{
						new IapReward(IapRewardType.CurrencyPrimary, 10000),
						new IapReward(IapRewardType.CurrencySecondary, 100),
						new IapReward(IapRewardType.PaddleMagnetic, 1),
						new IapReward(IapRewardType.UnlimitedLivesForXminutes, 120)
					},
					false
					)
				);
		}
	}

	/// <summary>
	/// Table entry for one SKU: the rewards it grants and whether it must be consumed after
	/// purchase.
	/// </summary>
	public class InAppPurchaseContent
	{
		public IapReward[] iapRewards;
		public bool isConsumable;


		public InAppPurchaseContent(
			IapReward[] iapRewards, bool isConsumable
			)
		{
			this.iapRewards = iapRewards;
			this.isConsumable = isConsumable;
		}
	}

	/// <summary>
	/// The unit of value depends on type, for example currency units or minutes of unlimited lives.
	/// </summary>
	public class IapReward
	{
		public IapRewardType type;
		public int value;
		public IapReward(IapRewardType type, int value)
		{
			this.type = type;
			this.value = value;
		}
	}


	public static class SkuMap
	{
		public const string CURRENCY_PRIMARY_1 = "currency_primary_1";
		public const string CURRENCY_PRIMARY_2 = "currency_primary_2";
		public const string CURRENCY_PRIMARY_3 = "currency_primary_3";
		public const string CURRENCY_PRIMARY_4 = "currency_primary_4";
		public const string CURRENCY_PRIMARY_5 = "currency_primary_5";
		public const string CURRENCY_PRIMARY_6 = "currency_primary_6";

		public const string CURRENCY_SECONDARY_1 = "currency_secondary_1";
		public const string CURRENCY_SECONDARY_2 = "currency_secondary_2";
		public const string CURRENCY_SECONDARY_3 = "currency_secondary_3";
		public const string CURRENCY_SECONDARY_4 = "currency_secondary_4";
		public const string CURRENCY_SECONDARY_5 = "currency_secondary_5";
		public const string CURRENCY_SECONDARY_6 = "currency_secondary_6";

		public const string BUNDLE_3_A = "bundle_3_a";
		public const string BUNDLE_2_A = "bundle_2_a";
		public const string BUNDLE_1_A = "bundle_1_a";
		public const string BUNDLE_1_B = "bundle_1_b";
		public const string BUNDLE_1_A_FULL = "bundle_1_a_full";


		/// <summary>
		/// Lists every SKU string, including BUNDLE_1_A_FULL, which has no entry in the reward
		/// table.
		/// </summary>
		public static readonly string[] SkuMapArray = new string[]
		{
			CURRENCY_PRIMARY_1
			, CURRENCY_PRIMARY_2
			, CURRENCY_PRIMARY_3
			, CURRENCY_PRIMARY_4
			, CURRENCY_PRIMARY_5
			, CURRENCY_PRIMARY_6

			, CURRENCY_SECONDARY_1
			, CURRENCY_SECONDARY_2
			, CURRENCY_SECONDARY_3
			, CURRENCY_SECONDARY_4
			, CURRENCY_SECONDARY_5
			, CURRENCY_SECONDARY_6

			, BUNDLE_3_A
			, BUNDLE_2_A
			, BUNDLE_1_A
			, BUNDLE_1_B
			, BUNDLE_1_A_FULL
		};
	}
}
