namespace Nortavik.IAP
{
	public enum IAPProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	/// <summary>
	/// A product to register with the stores. An empty store override means the product's own id.
	/// </summary>
	public class IAPProductSetting
	{
		public string productId;
		public IAPProductType productType;
		public string appleProductId;
		public string googleProductId;
		public string amazonProductId;
		public string macProductId;
		public string samsungProductId;
		public string tizenProductId;
		public string moolahProductId;

		public IAPProductSetting (string productId, IAPProductType productType)
		{
			this.productId = productId;
			this.productType = productType;
		}
	}

	public class IAPAdvancedSetting
	{
		public bool testMode;
		public bool receiptValidation;
		public string TizenGroupId;
	}

	/// <summary>
	/// A product as the store describes it; its public fields are read by name.
	/// </summary>
	public class IAPProduct : UnityEngine.Object
	{
		public string productId;
		public string title;
		public string priceString;
	}
}
