/*
 * On state entry, subscribes the base action's events, then asks IAPManager to buy the product
 * with the given id.
 */
using HutongGames.PlayMaker;

namespace Nortavik.IAP.PlayMaker.Actions
{
	[ActionCategory("IAP Manager")]
	[Tooltip("Purchasing Product with productID")]
	public class PurchaseProduct : IAPManagerAction
	{
		public FsmString productId;

		public override void OnEnter()
		{
			_addEvents();
			IAPManager.PurchaseProduct(productId.Value);
		}
	}
}
