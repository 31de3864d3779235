// Stand-in for the Unity IAP package (UnityEngine.Purchasing, incl. MiniJson and the store name constants): a store on this machine
// that initialises at once with the game's product list (price "0.99 €", no receipts) and answers unpaid: a purchase fails with
// PaymentDeclined unless a test sets StandInStore.PurchasesSucceed (stand-in only), then ProcessPurchase gets it with a "fake" receipt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Purchase outcomes hinge on the static flag here, which nothing in this stub resets. The
	/// store answers at once, on the caller's stack, whereas Unity's stores answer later through
	/// the listener.
	/// </summary>
	public static class StandInStore
	{
		public static bool PurchasesSucceed;
	}

	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum InitializationFailureReason { PurchasingUnavailable }
	public enum PurchaseFailureReason { PurchasingUnavailable, PaymentDeclined }
	public enum PurchaseProcessingResult { Complete }
	public enum Result { True, False }

	public class AppleAppStore { public const string Name = "AppleAppStore"; }
	public class GooglePlay { public const string Name = "GooglePlay"; }
	public class AmazonApps { public const string Name = "AmazonAppStore"; }
	public class MacAppStore { public const string Name = "MacAppStore"; }

	public interface IPurchasingModule { }
	public interface IStoreExtension { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string s in stores) ids[s] = id;
		}

		internal string SpecificIDForStore(string store, string defaultValue) => ids.TryGetValue(store, out string id) ? id : defaultValue;
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => ids.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; }
		public string storeSpecificId { get; }
		public ProductType type { get; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata { localizedPriceString = "0.99 €", localizedTitle = definition.id, localizedDescription = "",
				isoCurrencyCode = "EUR", localizedPrice = 0.99m };
		}

		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public bool availableToPurchase => true;
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt => receipt != null;
	}

	public class ProductCollection
	{
		internal ProductCollection(Product[] products) { all = products; }

		public Product[] all { get; }
		public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		/// <summary>
		/// The modules are ignored, and the builder only collects product definitions.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// Store-specific IDs are looked up under the store name "fake". IDs added for Apple,
			// Google or other stores are never used, and the product keeps its own id.
			products.Add(new ProductDefinition(id, storeIDs == null ? id : storeIDs.SpecificIDForStore(StandInController.StoreName, id), type));
			return this;
		}
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
		void RegisterPurchaseDeferredListener(Action<Product> callback);
		Dictionary<string, string> GetIntroductoryPriceDictionary();
	}

	public interface IGooglePlayStoreExtensions : IStoreExtension { }

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var controller = new StandInController(listener, builder.products.Select(d => new Product(d)).ToArray());
			// OnInitialized is called synchronously inside Initialize, and OnInitializeFailed is
			// never called, whereas Unity initialises asynchronously.
			listener.OnInitialized(controller, controller);
		}
	}

	class StandInController : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
	{
		internal const string StoreName = "fake";
		readonly IStoreListener listener;

		internal StandInController(IStoreListener listener, Product[] products)
		{
			this.listener = listener;
			this.products = new ProductCollection(products);
		}

		public ProductCollection products { get; }

		public void InitiatePurchase(Product product)
		{
			if (!StandInStore.PurchasesSucceed)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			product.transactionID = Guid.NewGuid().ToString();
			product.receipt = MiniJson.JsonEncode(new Dictionary<string, object>
				{ ["Store"] = StoreName, ["TransactionID"] = product.transactionID, ["Payload"] = "ThisIsFakeReceiptData" });
			// The listener's return value is ignored, whereas Unity keeps a purchase pending until
			// the listener completes it.
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;
		/// <summary>
		/// Restoring always reports false, and a registered deferred-purchase listener is never
		/// called.
		/// </summary>
		public void RestoreTransactions(Action<bool> callback) => callback(false);
		public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
		public Dictionary<string, string> GetIntroductoryPriceDictionary() => new Dictionary<string, string>();
	}

	public class SubscriptionManager
	{
		readonly Product product;

		public SubscriptionManager(Product product, string intro_json) { this.product = product; }

		public SubscriptionInfo getSubscriptionInfo()
		{
			// Unity throws its own NullReceiptException type here. This stub throws
			// InvalidOperationException, so catch clauses written for Unity's type won't match.
			if (product.receipt == null) throw new InvalidOperationException("NullReceiptException: the product has no receipt");
			return new SubscriptionInfo(product.definition.storeSpecificId);
		}
	}

	// The stand-in store sells no subscription time: an info reports "not subscribed, expired".
	public class SubscriptionInfo
	{
		readonly string productId;

		internal SubscriptionInfo(string productId) { this.productId = productId; }

		public string getProductId() => productId;
		public DateTime getPurchaseDate() => DateTime.MinValue;
		public DateTime getExpireDate() => DateTime.MinValue;
		public Result isSubscribed() => Result.False;
		public Result isExpired() => Result.True;
		public Result isCancelled() => Result.False;
		public Result isFreeTrial() => Result.False;
		public Result isAutoRenewing() => Result.False;
		public TimeSpan getRemainingTime() => TimeSpan.Zero;
		public Result isIntroductoryPricePeriod() => Result.False;
		public string getIntroductoryPrice() => "not available";
		public TimeSpan getIntroductoryPricePeriod() => TimeSpan.Zero;
		public long getIntroductoryPricePeriodCycles() => 0;
	}

	public static class MiniJson
	{
		public static object JsonDecode(string json)
		{
			try { using var doc = JsonDocument.Parse(json); return Convert(doc.RootElement); }
			catch (JsonException) { return null; }
		}

		public static string JsonEncode(object json) => JsonSerializer.Serialize(json);

		static object Convert(JsonElement e) => e.ValueKind switch
		{
			JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value)),
			JsonValueKind.Array => e.EnumerateArray().Select(Convert).ToList(),
			JsonValueKind.String => e.GetString(),
			JsonValueKind.Number => e.TryGetInt64(out long l) ? (object)l : e.GetDouble(),
			JsonValueKind.True => true,
			JsonValueKind.False => false,
			_ => null
		};
	}
}
