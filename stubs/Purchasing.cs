// Stand-in for Unity IAP (UnityEngine.Purchasing) and its store: only the members that IAPManager
// calls. It plays the one store named in purchasing-catalog.json beside this file (or the file that
// PURCHASING_CATALOG names), which holds each product's title and price under its id for that store.
// It answers unpaid: a purchase is declined unless a test's own call to
// StandInStore.AnswerNextPurchase approves or defers it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum InitializationFailureReason { NoProductsAvailable }
	public enum PurchaseFailureReason { PaymentDeclined }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseAnswer { Decline, Approve, Defer }

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class AmazonApps { public const string Name = "AmazonAppStore"; }
	public static class MacAppStore { public const string Name = "MacAppStore"; }
	public static class SamsungApps { public const string Name = "SamsungApps"; }
	public static class TizenStore { public const string Name = "TizenStore"; }
	public static class MoolahAppStore { public const string Name = "MoolahAppStore"; }

	/// <summary>A product's ids by store name.</summary>
	public class IDs
	{
		internal readonly Dictionary<string, string> byStore = new Dictionary<string, string> ();

		public void Add (string id, params string[] stores)
		{
			foreach (string store in stores) {
				byStore [store] = id;
			}
		}
	}

	public class StandardPurchasingModule
	{
		public bool useFakeStoreAlways;

		public static StandardPurchasingModule Instance ()
		{
			// Unity returns one shared module on each call; this returns a new one every time.
			return new StandardPurchasingModule ();
		}
	}

	public interface IStoreConfiguration { }

	public interface ITizenStoreConfiguration : IStoreConfiguration
	{
		void SetGroupId (string group);
	}

	public class ConfigurationBuilder
	{
		internal StandInStore store;

		public static ConfigurationBuilder Instance (StandardPurchasingModule module)
		{
			return new ConfigurationBuilder { store = new StandInStore (module.useFakeStoreAlways) };
		}

		public T Configure<T> () where T : IStoreConfiguration
		{
			return (T)(IStoreConfiguration)store;
		}

		public void AddProduct (string id, ProductType type, IDs storeIDs)
		{
			store.Add (id, type, storeIDs);
		}
	}

	public class ProductDefinition
	{
		public string id;
		public string storeSpecificId;
		public ProductType type;
	}

	public class ProductMetadata
	{
		public string localizedTitle;
		public string localizedPriceString;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
		public bool availableToPurchase;
		public string transactionID;
		public string receipt;
	}

	public class ProductCollection
	{
		public Product[] all;

		public Product WithID (string id)
		{
			return Array.Find (all, product => product.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public interface IStoreListener
	{
		void OnInitialized (IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed (InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e);
		void OnPurchaseFailed (Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase (Product product);
	}

	public interface IStoreExtension { }

	public interface IExtensionProvider
	{
		T GetExtension<T> () where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions (Action<bool> callback);
		void RegisterPurchaseDeferredListener (Action<Product> callback);
	}

	public static class UnityPurchasing
	{
		public static void Initialize (IStoreListener listener, ConfigurationBuilder builder)
		{
			builder.store.Initialize (listener);
		}
	}

	/// <summary>The store this stand-in plays, as its catalog describes it.</summary>
	public class StandInStore : ITizenStoreConfiguration, IStoreController, IExtensionProvider, IAppleExtensions
	{
		static PurchaseAnswer nextAnswer;
		static int lastTransaction;
		internal static readonly HashSet<string> issuedReceipts = new HashSet<string> ();

		readonly bool fake;
		readonly JsonElement catalog;
		readonly List<Product> added = new List<Product> ();
		IStoreListener listener;
		Action<Product> deferredListener;

		/// <summary>For tests only: how the store answers the next purchase.</summary>
		public static void AnswerNextPurchase (PurchaseAnswer answer)
		{
			nextAnswer = answer;
		}

		internal StandInStore (bool fake)
		{
			this.fake = fake;
			string path = Environment.GetEnvironmentVariable ("PURCHASING_CATALOG");
			if (string.IsNullOrEmpty (path)) {
				path = Path.Combine (AppContext.BaseDirectory, "purchasing-catalog.json");
			}
			catalog = JsonDocument.Parse (File.ReadAllText (path)).RootElement;
		}

		string Name { get { return fake ? "fake store" : catalog.GetProperty ("store").GetString (); } }

		public ProductCollection products { get { return new ProductCollection { all = added.ToArray () }; } }

		/// <summary>
		/// Only logs the group id; nothing here reads it again.
		/// </summary>
		public void SetGroupId (string group)
		{
			Debug.Log ("[Purchasing] Tizen group id: " + group);
		}

		internal void Add (string id, ProductType type, IDs storeIDs)
		{
			string storeId;
			if (fake || !storeIDs.byStore.TryGetValue (Name, out storeId)) {
				storeId = id;
			}
			added.Add (new Product { definition = new ProductDefinition { id = id, storeSpecificId = storeId, type = type } });
		}

		internal void Initialize (IStoreListener storeListener)
		{
			listener = storeListener;
			foreach (Product product in added) {
				JsonElement entry;
				product.availableToPurchase = catalog.GetProperty ("products").TryGetProperty (product.definition.storeSpecificId, out entry);
				if (product.availableToPurchase) {
					product.metadata = new ProductMetadata { localizedTitle = entry.GetProperty ("title").GetString (), localizedPriceString = entry.GetProperty ("price").GetString () };
				}
				Debug.Log ("[Purchasing] " + Name + ": " + product.definition.storeSpecificId + (product.availableToPurchase ? " available" : " unavailable"));
			}
			if (added.Exists (product => product.availableToPurchase)) {
				listener.OnInitialized (this, this);
			} else {
				listener.OnInitializeFailed (InitializationFailureReason.NoProductsAvailable);
			}
		}

		public T GetExtension<T> () where T : IStoreExtension
		{
			return (T)(IStoreExtension)this;
		}

		/// <summary>
		/// Unity IAP answers a purchase later, after the platform's own purchase dialog; here the
		/// answer comes inside this call: Approve makes a receipt and calls ProcessPurchase, Defer
		/// calls the registered deferred listener, and anything else is declined, after which the
		/// next answer is reset to Decline.
		/// </summary>
		public void InitiatePurchase (Product product)
		{
			PurchaseAnswer answer = nextAnswer;
			nextAnswer = PurchaseAnswer.Decline;
			Debug.Log ("[Purchasing] " + Name + ": purchase of " + product.definition.storeSpecificId + ", answer: " + answer);
			if (answer == PurchaseAnswer.Approve) {
				product.transactionID = "transaction-" + ++lastTransaction;
				product.receipt = JsonSerializer.Serialize (new Dictionary<string, string> { { "Store", Name }, { "TransactionID", product.transactionID }, { "Payload", product.definition.storeSpecificId } });
				issuedReceipts.Add (product.receipt);
				listener.ProcessPurchase (new PurchaseEventArgs { purchasedProduct = product });
			} else if (answer == PurchaseAnswer.Defer) {
				deferredListener (product);
			} else {
				listener.OnPurchaseFailed (product, PurchaseFailureReason.PaymentDeclined);
			}
		}

		public void RestoreTransactions (Action<bool> callback)
		{
			Debug.Log ("[Purchasing] " + Name + ": restore, nothing to restore");
			// Unity's restore reports success when the store answers and sends restored purchases
			// to ProcessPurchase; this always reports true at once and restores nothing.
			callback (true);
		}

		public void RegisterPurchaseDeferredListener (Action<Product> callback)
		{
			deferredListener = callback;
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
	}

	/// <summary>Accepts only the receipts that the store issued.</summary>
	public class CrossPlatformValidator
	{
		/// <summary>
		/// Unity's validator takes the store keys when it is made and returns the parsed receipts;
		/// this one takes none, returns nothing and accepts only receipts this store issued.
		/// </summary>
		public void Validate (string unityIAPReceipt)
		{
			if (unityIAPReceipt == null || !StandInStore.issuedReceipts.Contains (unityIAPReceipt)) {
				throw new IAPSecurityException ();
			}
		}
	}
}
