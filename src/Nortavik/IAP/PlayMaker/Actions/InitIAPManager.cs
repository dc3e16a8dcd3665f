/*
 * Creates the IAPManager from the product settings gathered earlier and the advanced settings on
 * this action, but only while IAPManager is not yet initialized. OnEnter builds an
 * IAPAdvancedSetting from the test mode, receipt validation and Tizen group inputs, subscribes
 * events, then calls IAPManager.Create. InitProducts, called with the loaded products, copies each
 * store product, title and price into the FSM variables registered for its id, then clears the
 * shared collections.
 */
using HutongGames.PlayMaker;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine;

namespace Nortavik.IAP.PlayMaker.Actions
{
	[ActionCategory("IAP Manager")]
	[Tooltip("Init IAPManager. Should be add once in same project")]
	public class InitIAPManager : IAPManagerAction
	{
		[ActionSection("Advanced Settings")]
		public FsmBool testMode;
		public FsmBool receiptValidation;
		public FsmString TizenGroupId;

		public override void OnEnter()
		{
			if (productSettings == null)
			{
				Debug.Log("[IAPManager] Error: Please use \"AddProduct\" Action first.");
			}

			if(!IAPManager.IsInitialized())
			{
				Debug.Log("[IAPManager] Initialing IAP Manager.");
				advancedSetting = new IAPAdvancedSetting();
				advancedSetting.testMode = testMode.Value;
				advancedSetting.receiptValidation = receiptValidation.Value;
				advancedSetting.TizenGroupId = TizenGroupId.Value;
				_addEvents();
				IAPManager.Create(productSettings, advancedSetting);
			}
		}

		protected override void InitProducts(Dictionary<string, IAPProduct> products)
		{
			foreach (KeyValuePair<string, IAPProduct> kvp in products)
			{			
				IAPProductVariable variable = productVars[kvp.Key];
				Fsm.GetFsmObject(variable.storeProduct).Value = IAPManager.products[kvp.Key];
				Fsm.GetFsmString(variable.storeProductTitle).Value = kvp.Value.title;
				Fsm.GetFsmString(variable.storeProductPrice).Value = kvp.Value.priceString;
			}

			//Reset variable
			productSettings.Clear();
			productVars.Clear();
			productSettings = null;
			productVars = null;
		}
	}
}
