using System;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;


public class Purchaser : MonoBehaviour, IStoreListener
{
	private static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	private IGooglePlayStoreExtensions m_GooglePlayStoreExtensions;
	private IAppleExtensions m_AppleExtensions;
	private Dictionary<string, SubscriptionInfo> SubscriptionInfos = new Dictionary<string, SubscriptionInfo>();
	public delegate void PurchaserNotification(string msg, Purchaser purchaser, string details);
	public static event PurchaserNotification onNotification;

	public static Purchaser instance { get; private set; }


	private void Awake()
	{
		instance = this;
	}


	private bool userinteraction = false;

	/// <summary>
	/// Must run after Awake has set instance; repeated calls do nothing once a controller exists.
	/// </summary>
	public static void buildStore(List<Feature> products)
	{

		if (m_StoreController == null)
		{
			// Begin to configure our connection to Purchasing
			instance.InitializePurchasing(products);
		}

	}

	public void InitializePurchasing(List<Feature> products)
	{
		// If we have already connected to Purchasing ...
		if (IsInitialized())
		{
			// ... we are done here.
			return;
		}

		// Create a builder, first passing in a suite of Unity provided stores.
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		// Add a product to sell / restore by way of its identifier, associating the general identifier
		// with its store-specific identifiers.


		foreach (Feature f in products)
		{
			builder.AddProduct(f.name, f.productType, f.idList);
		}

		// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
		// and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public ProductCollection GetProducts()
	{
		if (m_StoreController != null)
		{
			return m_StoreController.products;
		}
		Debug.Log("storecontroller not initialized");
		return null;
	}


	public void BuyProductID(string productId)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized())
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("product", productId);
			AppAnalytics.Report("iap.purchase", dict);


			UIMessage.DisplayTop("iap.msg.begin", 3);

			// ... look up the Product reference with the general product identifier and the Purchasing 
			// system's products collection.
			Product product = m_StoreController.products.WithID(productId);

			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				// Marks this purchase as user-started so ProcessPurchase shows a success message;
				// restored purchases leave it false.
				userinteraction = true;
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
				// asynchronously.
				m_StoreController.InitiatePurchase(product);
			}
			// Otherwise ...
			else
			{
				// ... report the product look-up failure situation  
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				UIMessage.DisplayCentered("iap.msg.failed.id-not-found");
				AppAnalytics.Report("iap.failed.id-not-found");

			}
		}
		// Otherwise ...
		else
		{
			AppAnalytics.Report("iap.failed.init");

			// ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
			// retrying initiailization.
			Debug.Log("BuyProductID FAIL. Not initialized.");
			UIMessage.DisplayTop("iap.msg.not.initialized", 3);
		}

	}


	// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
	// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}


		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			 Application.platform == RuntimePlatform.OSXPlayer)
		{
			// ... begin restoring purchases
			Debug.Log("RestorePurchases started ...");
			UIMessage.DisplayCentered("ui.settings.store.restore.start", 3);

			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) =>
			{
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		// Otherwise ...
		else
		{
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	public SubscriptionInfo GetSubscriptionInfo(string productId)
	{
		return SubscriptionInfos.ContainsKey(productId) ? SubscriptionInfos[productId] : null;
	}


	//  
	// --- I Store Callback Interface methods ---
	//

	// This is called when Unity IAP has finished initializing.
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");

		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;

		m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
		m_GooglePlayStoreExtensions = extensions.GetExtension<IGooglePlayStoreExtensions>();

		// Deferred 'Ask to buy' purchases are ignored here; their final result arrives through the
		// normal purchase events.
		m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

		var dic = m_AppleExtensions.GetIntroductoryPriceDictionary();

		Debug.Log("**** Available items INFO ****");

		foreach (var item in controller.products.all)
		{
			if (item.availableToPurchase)
			{
				Debug.Log(string.Join(" - ",
					new[]
					{
						item.metadata.localizedTitle,
						item.metadata.localizedDescription,
						item.metadata.isoCurrencyCode,
						item.metadata.localizedPrice.ToString(),
						item.metadata.localizedPriceString,
						item.transactionID,
						item.receipt
					}));

				//The item has been bought before and we can obtain subscription information.
				if (item.receipt != null)
				{
					if (item.definition.type == ProductType.Subscription)
					{
						if (checkIfProductIsAvailableForSubscriptionManager(item.receipt))
						{
                            // Introductory price data is keyed by the store-specific id, while the
                            // stored info is keyed by the general product id.
                            string intro_json = (dic == null || !dic.ContainsKey(item.definition.storeSpecificId)) ? null : dic[item.definition.storeSpecificId];
                            SubscriptionManager p = new SubscriptionManager(item, intro_json);
							SubscriptionInfo info = p.getSubscriptionInfo();
							// Only subscriptions with a usable receipt get an entry;
							// GetSubscriptionInfo returns null for every other product.
							SubscriptionInfos[item.definition.id] = info;
							Debug.Log("product id is: " + info.getProductId());
							Debug.Log("purchase date is: " + info.getPurchaseDate());
							Debug.Log("subscription next billing date is: " + info.getExpireDate());
							Debug.Log("is subscribed? " + info.isSubscribed().ToString());
							Debug.Log("is expired? " + info.isExpired().ToString());
							Debug.Log("is cancelled? " + info.isCancelled());
							Debug.Log("product is in free trial peroid? " + info.isFreeTrial());
							Debug.Log("product is auto renewing? " + info.isAutoRenewing());
							Debug.Log("subscription remaining valid time until next billing date is: " + info.getRemainingTime());
							Debug.Log("is this product in introductory price period? " + info.isIntroductoryPricePeriod());
							Debug.Log("the product introductory localized price is: " + info.getIntroductoryPrice());
							Debug.Log("the product introductory price period is: " + info.getIntroductoryPricePeriod());
							Debug.Log("the number of product introductory price period cycles is: " + info.getIntroductoryPricePeriodCycles());
						}
						else
						{
							Debug.Log("This product is not available for SubscriptionManager class, only products that are purchase by 1.19+ SDK can use this class.");
						}
					}
					else
					{
						Debug.Log("the product is not a subscription product");
					}
				}
				else
				{
					Debug.Log("the product should have a valid receipt");
				}
			}
		}

		if (onNotification != null)
			onNotification("ready", this, string.Empty);

	}

	private bool checkIfProductIsAvailableForSubscriptionManager(string receipt)
	{
		// The Unity receipt wrapper must name its store and carry a payload before any
		// store-specific check.
		var receipt_wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(receipt);
		if (!receipt_wrapper.ContainsKey("Store") || !receipt_wrapper.ContainsKey("Payload"))
		{
			Debug.Log("The product receipt does not contain enough information");
			return false;
		}
		var store = (string)receipt_wrapper["Store"];
		var payload = (string)receipt_wrapper["Payload"];

		if (payload != null)
		{
			switch (store)
			{
				// Google receipts nest JSON three deep; the trial flags in developerPayload are
				// required by SubscriptionManager.
				case GooglePlay.Name:
					{
						var payload_wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
						if (!payload_wrapper.ContainsKey("json"))
						{
							Debug.Log("The product receipt does not contain enough information, the 'json' field is missing");
							return false;
						}
						var original_json_payload_wrapper = (Dictionary<string, object>)MiniJson.JsonDecode((string)payload_wrapper["json"]);
						if (original_json_payload_wrapper == null || !original_json_payload_wrapper.ContainsKey("developerPayload"))
						{
							Debug.Log("The product receipt does not contain enough information, the 'developerPayload' field is missing");
							return false;
						}
						var developerPayloadJSON = (string)original_json_payload_wrapper["developerPayload"];
						var developerPayload_wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(developerPayloadJSON);
						if (developerPayload_wrapper == null || !developerPayload_wrapper.ContainsKey("is_free_trial") || !developerPayload_wrapper.ContainsKey("has_introductory_price_trial"))
						{
							Debug.Log("The product receipt does not contain enough information, the product is not purchased using 1.19 or later");
							return false;
						}
						return true;
					}
				// These stores are accepted without inspecting the payload.
				case AppleAppStore.Name:
				case AmazonApps.Name:
				case MacAppStore.Name:
					{
						return true;

					}
				default:
					{
						return false;
					}
			}
		}
		return false;
	}

	/// <summary>
	/// iOS Specific.
	/// This is called as part of Apple's 'Ask to buy' functionality,
	/// when a purchase is requested by a minor and referred to a parent
	/// for approval.
	/// 
	/// When the purchase is approved or rejected, the normal purchase events
	/// will fire.
	/// </summary>
	/// <param name="obj">Item.</param>
	private void OnDeferred(Product obj)
	{
	}




	// This is called when a connection to Unity IAP has failed
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Purchasing has failed to initialize. Check InitializationFailureReason for more information.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);

		if (onNotification != null)
			onNotification("failed", this, string.Empty);

	}


	/// <summary>
	/// Completing at once means the store will not re-deliver this purchase on the next launch.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("product", args.purchasedProduct.definition.id);
		AppAnalytics.Report("iap.purchase.ok", dict);


		if (onNotification != null)
			onNotification("purchase-ok", this, args.purchasedProduct.definition.id);
		if (userinteraction == true)
		{
			UIMessage.DisplayCentered("iap.msg.pruchase-ok", 2);
		}


		// Cleared after every purchase so later restored purchases show no message.
		userinteraction = false;
		// Return a flag indicating wither this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		UIMessage.DisplayCentered("iap.msg.pruchase-failed", failureReason.ToString());

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("reason", failureReason.ToString());
		AppAnalytics.Report("iap.purchase.failed", dict);


		if (onNotification != null)
			onNotification("purchase-failed", this, failureReason.ToString());
	}
}
