/*
 * Reads a string field from a registered product for a PlayMaker state. The target object's name
 * maps through the shared store reference table to a product id. The product stored in
 * IAPManager.products under that id then supplies the named field by reflection.
 */
using System;
using HutongGames.PlayMaker;
using Nortavik.IAP;

namespace Nortavik.IAP.PlayMaker.Actions
{
	[ActionCategory("IAP Manager")]
	[Tooltip("Get the property of an IAPProduct")]
	[ActionTarget(typeof(IAPProduct), "targetProperty", false)]
	public class GetProductProperty : FsmStateAction
	{
		public FsmProperty targetProperty;
		public bool everyFrame;

		public override void Reset()
		{
			targetProperty = new FsmProperty { setProperty = false };
			everyFrame = false;
		}

		public override void OnEnter()
		{
			targetProperty.GetValue();
			if (targetProperty.PropertyType == typeof(System.String)) {
				// Throws if AddProduct never registered this object name, because the dictionary
				// indexer has no fallback.
				string productId = IAPManagerAction.storeProductsRef[targetProperty.TargetObject.Name];
				IAPProduct iapProduct = IAPManager.products[productId];
				targetProperty.StringParameter.Value = (System.String)iapProduct.GetType().GetField(targetProperty.PropertyName).GetValue(iapProduct);
			}
			if (!everyFrame) {
				Finish();
			}
		}

		public override void OnUpdate()
		{
			targetProperty.GetValue();
		}
	}
}
