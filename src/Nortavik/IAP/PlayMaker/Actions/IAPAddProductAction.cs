/*
 * Registers a product in the static tables of IAPManagerAction when a PlayMaker state is entered.
 * Each product gets three entries: a settings entry with optional per-store ids, a record of the
 * FSM variable names that will hold its store data, and a mapping from the store-product variable
 * name back to the product id. GetProductProperty later finds products through that last mapping.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Nortavik;
using Nortavik.IAP;

namespace Nortavik.IAP.PlayMaker.Actions
{
	/// <summary>
	/// Holds FSM variable names, not values, for a product's store object, title and price.
	/// </summary>
	public class IAPProductVariable {
		public string storeProduct;
		public string storeProductTitle;
		public string storeProductPrice;
	}

	[ActionCategory("IAP Manager")]
	[Tooltip("Purchasing Product with productID")]
	public class AddProduct : FsmStateAction
	{
		[RequiredField]
		public FsmString productId;
		[RequiredField]
		public IAPProductType productType;

		[ActionSection("Override Product Ids")]
		public FsmString appleProductId;
		public FsmString googleProductId;
		public FsmString amazonProductId;
		public FsmString macProductId;
		public FsmString samsungProductId;
		public FsmString tizenProductId;
		public FsmString moolahProductId;

		[ActionSection("Store Variables")]
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject storeProduct;
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmString storeProductTitle;
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmString storeProductPrice;

		public override void Reset()
		{
			productId = null;
			appleProductId = null;
			googleProductId = null;
			amazonProductId = null;
			macProductId = null;
			samsungProductId = null;
			tizenProductId = null;
			moolahProductId = null;
			productType = IAPProductType.Consumable;
		}

		public override void OnEnter()
		{
			DoAddProduct();
			Finish();
		}

		void DoAddProduct()
		{
			if (productId!=null && productId.Value!=null) {
				// All three tables are created together on the first registration, so a null
				// settings list means none of them exist yet.
				if (IAPManagerAction.productSettings == null) {
					IAPManagerAction.productSettings = new List<IAPProductSetting>();
					IAPManagerAction.productVars = new Dictionary<string, IAPProductVariable>();
					IAPManagerAction.storeProductsRef = new Dictionary<string, string>();
				}
				// A product id that is already registered is skipped silently, so its first
				// settings and variables stay in place.
				if (!IAPManagerAction.productVars.ContainsKey(productId.Value)) {
					IAPProductSetting productSetting = new IAPProductSetting(productId.Value, productType);
					// Only overrides whose FsmString object is set are copied; the rest keep
					// whatever the IAPProductSetting constructor gave them.
					if(appleProductId!=null) { productSetting.appleProductId = appleProductId.Value; }
					if(googleProductId!=null) { productSetting.googleProductId = googleProductId.Value; }
					if(amazonProductId!=null) { productSetting.amazonProductId = amazonProductId.Value; }
					if(macProductId!=null) { productSetting.macProductId = macProductId.Value; }
					if(samsungProductId!=null) { productSetting.samsungProductId = samsungProductId.Value; }
					if(tizenProductId!=null) { productSetting.tizenProductId = tizenProductId.Value; }
					if(moolahProductId!=null) { productSetting.moolahProductId = moolahProductId.Value; }
					IAPManagerAction.productSettings.Add(productSetting);

					IAPProductVariable vars = new IAPProductVariable();
					vars.storeProduct = storeProduct.Name;
					vars.storeProductTitle = storeProductTitle.Name;
					vars.storeProductPrice = storeProductPrice.Name;

					IAPManagerAction.productVars.Add(productId.Value, vars);
					// If two products use the same store-product variable, this Add throws an
					// ArgumentException after the settings list and productVars have already been
					// updated.
					IAPManagerAction.storeProductsRef.Add(storeProduct.Name, productId.Value);
				}
			}
		}
	}
}
