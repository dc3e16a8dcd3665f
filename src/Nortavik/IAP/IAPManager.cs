/*
 * Registers products with Unity IAP and turns the store listener's callbacks into the static
 * events below. Create builds the configuration from each IAPProductSetting and starts
 * initialization. The nested StoreListener's OnInitialized then stores the controller and
 * extensions and rebuilds products from the available ones, which PurchaseProduct and
 * RestorePurchases need before they can reach the store. Purchase answers come back through
 * ProcessPurchase or OnPurchaseFailed, which look the product up in products by its id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Nortavik.IAP
{
	/// <summary>
	/// Sets up Unity IAP from the product settings and raises the store's answers as static events.
	/// </summary>
	public static class IAPManager
	{
		/// <summary>
		/// Raised from the listener's callbacks and from PurchaseProduct and RestorePurchases when
		/// those stop early; each raise checks for null first, so having no subscriber is allowed.
		/// </summary>
		public static event Action<Dictionary<string, IAPProduct>> OnIAPInitialized;
		public static event Action<string> OnIAPInitializeFailed;
		public static event Action<IAPProduct> OnIAPPurchaseStart;
		public static event Action<IAPProduct, string, string> OnIAPProcessPurchase;
		public static event Action<IAPProduct, string> OnIAPPurchaseFailed;
		public static event Action<IAPProduct> OnIAPPurchaseDeferred;
		public static event Action<bool> OnIAPTransactionsRestored;

		/// <summary>The products the store has, by their own id, once initialized.</summary>
		public static Dictionary<string, IAPProduct> products = new Dictionary<string, IAPProduct> ();

		/// <summary>
		/// Null until StoreListener.OnInitialized sets it; IsInitialized reads only this.
		/// </summary>
		static IStoreController controller;
		static IExtensionProvider extensions;
		/// <summary>
		/// ProcessPurchase reads receiptValidation from here, so Create has to have run before a
		/// purchase is processed.
		/// </summary>
		static IAPAdvancedSetting advancedSetting;

		public static bool IsInitialized ()
		{
			return controller != null;
		}

		public static void Create (List<IAPProductSetting> settings, IAPAdvancedSetting advanced)
		{
			advancedSetting = advanced;
			StandardPurchasingModule module = StandardPurchasingModule.Instance ();
			module.useFakeStoreAlways = advanced.testMode;
			ConfigurationBuilder builder = ConfigurationBuilder.Instance (module);
			builder.Configure<ITizenStoreConfiguration> ().SetGroupId (advanced.TizenGroupId);
			// A null list registers no products.
			foreach (IAPProductSetting setting in settings ?? new List<IAPProductSetting> ()) {
				IDs ids = new IDs ();
				addStoreId (ids, setting.appleProductId, AppleAppStore.Name);
				addStoreId (ids, setting.googleProductId, GooglePlay.Name);
				addStoreId (ids, setting.amazonProductId, AmazonApps.Name);
				addStoreId (ids, setting.macProductId, MacAppStore.Name);
				addStoreId (ids, setting.samsungProductId, SamsungApps.Name);
				addStoreId (ids, setting.tizenProductId, TizenStore.Name);
				addStoreId (ids, setting.moolahProductId, MoolahAppStore.Name);
				// Both enums list the same types in the same order.
				builder.AddProduct (setting.productId, (ProductType)setting.productType, ids);
			}
			UnityPurchasing.Initialize (new StoreListener (), builder);
		}

		static void addStoreId (IDs ids, string storeId, string store)
		{
			// Without an override the store uses the product's own id.
			if (!string.IsNullOrEmpty (storeId)) {
				ids.Add (storeId, store);
			}
		}

		public static void PurchaseProduct (string productId)
		{
			IAPProduct product;
			// An unknown id, a null id or a call before initialization raises the failed event
			// with a null product and the reason "ProductUnavailable", so handlers must accept a
			// null product.
			if (!IsInitialized () || productId == null || !products.TryGetValue (productId, out product)) {
				Debug.Log ("[IAPManager] Cannot purchase " + productId + ": not initialized or unknown product.");
				if (OnIAPPurchaseFailed != null) OnIAPPurchaseFailed (null, "ProductUnavailable");
				return;
			}
			// Start is raised before InitiatePurchase, so handlers see it ahead of any answer the
			// store gives during that call.
			if (OnIAPPurchaseStart != null) OnIAPPurchaseStart (product);
			controller.InitiatePurchase (controller.products.WithID (productId));
		}

		public static void RestorePurchases ()
		{
			if (!IsInitialized ()) {
				if (OnIAPTransactionsRestored != null) OnIAPTransactionsRestored (false);
				return;
			}
			// Restoring goes through the Apple extension only; before initialization the event is
			// raised at once with false.
			extensions.GetExtension<IAppleExtensions> ().RestoreTransactions (success => {
				if (OnIAPTransactionsRestored != null) OnIAPTransactionsRestored (success);
			});
		}

		class StoreListener : IStoreListener
		{
			public void OnInitialized (IStoreController storeController, IExtensionProvider storeExtensions)
			{
				controller = storeController;
				extensions = storeExtensions;
				extensions.GetExtension<IAppleExtensions> ().RegisterPurchaseDeferredListener (product => {
					if (OnIAPPurchaseDeferred != null) OnIAPPurchaseDeferred (products [product.definition.id]);
				});
				// A new dictionary each time; products the store marks unavailable are left out,
				// so PurchaseProduct refuses them.
				products = new Dictionary<string, IAPProduct> ();
				foreach (Product product in controller.products.all) {
					if (product.availableToPurchase) {
						products [product.definition.id] = new IAPProduct () {
							name = product.definition.id,
							productId = product.definition.id,
							title = product.metadata.localizedTitle,
							priceString = product.metadata.localizedPriceString
						};
					}
				}
				if (OnIAPInitialized != null) OnIAPInitialized (products);
			}

			public void OnInitializeFailed (InitializationFailureReason error)
			{
				Debug.Log ("[IAPManager] Initialize failed: " + error);
				if (OnIAPInitializeFailed != null) OnIAPInitializeFailed (error.ToString ());
			}

			public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e)
			{
				Product product = e.purchasedProduct;
				// A receipt that fails validation raises the failed event with "InvalidReceipt"
				// and is still returned as Complete, so the store treats that transaction as
				// finished.
				if (advancedSetting.receiptValidation) {
					try {
						new CrossPlatformValidator ().Validate (product.receipt);
					} catch (IAPSecurityException) {
						OnPurchaseFailed (product, "InvalidReceipt");
						return PurchaseProcessingResult.Complete;
					}
				}
				if (OnIAPProcessPurchase != null) OnIAPProcessPurchase (products [product.definition.id], product.transactionID, product.receipt);
				return PurchaseProcessingResult.Complete;
			}

			public void OnPurchaseFailed (Product product, PurchaseFailureReason reason)
			{
				// The enum's name becomes the reason, e.g. PaymentDeclined gives
				// "PaymentDeclined".
				OnPurchaseFailed (product, reason.ToString ());
			}

			static void OnPurchaseFailed (Product product, string reason)
			{
				Debug.Log ("[IAPManager] Purchase of " + product.definition.id + " failed: " + reason);
				if (OnIAPPurchaseFailed != null) OnIAPPurchaseFailed (products [product.definition.id], reason);
			}
		}
	}
}
