// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers on the next frame and declines payment unless a test approves one purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// These enums hold only some of Unity's values: ProductType lacks NonConsumable and
	/// Subscription, PurchaseProcessingResult lacks Pending, and InitializationFailureReason is
	/// empty.
	/// </summary>
	public enum ProductType { Consumable }
	public enum PurchaseProcessingResult { Complete }
	public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }
	public enum InitializationFailureReason { }

	public interface IPurchasingModule { }
	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

	/// <summary>
	/// Unity's IStoreListener also declares OnInitializeFailed; this one does not, and
	/// initialization here always reports success.
	/// </summary>
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public sealed class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
		public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
		public string id { get; }
		public string storeSpecificId { get; }
		public ProductType type { get; }
	}

	public sealed class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString; localizedTitle = title; localizedDescription = description;
			isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
		}
		public string localizedPriceString { get; }
		public string localizedTitle { get; }
		public string localizedDescription { get; }
		public string isoCurrencyCode { get; }
		public decimal localizedPrice { get; }
	}

	public sealed class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase => true;
		public string receipt { get; internal set; }
	}

	public sealed class ProductCollection
	{
		readonly List<Product> list;
		internal ProductCollection(IEnumerable<Product> products) { list = products.ToList(); }
		public Product WithStoreSpecificID(string id) => list.FirstOrDefault(p => p.definition.storeSpecificId == id);
	}

	public sealed class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; }
	}

	public sealed class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public sealed class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		/// <summary>
		/// The modules are ignored.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
		public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products) { this.products.AddRange(products); return this; }
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var defs = builder.products.ToList();
			Engine.Post(() => listener.OnInitialized(new StandInStore(listener, defs), new StandInStore.Extensions()));
		}
	}

	// The store behind UnityPurchasing here. Prices are 0 with no currency.
	public sealed class StandInStore : IStoreController
	{
		static int approvals;
		readonly IStoreListener listener;

		public static void ApproveNextPurchase() => approvals++;

		internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> defs)
		{
			this.listener = listener;
			products = new ProductCollection(defs.Select(d => new Product(d, new ProductMetadata("", "", "", "", 0m))));
		}

		public ProductCollection products { get; }

		public void InitiatePurchase(Product product) => Engine.Post(() =>
		{
			if (approvals == 0) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
			approvals--;
			string token = Guid.NewGuid().ToString("N");
			var payload = new JObject
			{
				["json"] = new JObject
				{
					["orderId"] = "GPA." + token.Substring(0, 16), ["packageName"] = Application.identifier,
					["productId"] = product.definition.storeSpecificId, ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
					["purchaseState"] = 0, ["purchaseToken"] = token
				}.ToString(Newtonsoft.Json.Formatting.None),
				["signature"] = ""
			};
			// The receipt follows the Unity IAP Google Play layout, with Store, TransactionID, and
			// a Payload that holds json and signature, but its signature is empty, so it cannot
			// pass an RSA check like a real store receipt.
			product.receipt = new JObject { ["Store"] = "GooglePlay", ["TransactionID"] = token, ["Payload"] = payload.ToString(Newtonsoft.Json.Formatting.None) }
				.ToString(Newtonsoft.Json.Formatting.None);
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		});

		internal sealed class Extensions : IExtensionProvider, IAppleExtensions
		{
			public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default;
			public void RestoreTransactions(Action<bool> callback) => Engine.Post(() => callback?.Invoke(false));
		}
	}
}
