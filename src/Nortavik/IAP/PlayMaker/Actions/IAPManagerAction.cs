/*
 * A base PlayMaker action that holds the static product tables filled by AddProduct and turns
 * IAPManager's static events into FSM events. _addEvents subscribes every handler once, guarded by
 * _hasEvents, and OnExit unsubscribes them, so events reach a state only while it is active after
 * _addEvents is called. Each handler sends its matching FSM event; the initialized handler first
 * gives subclasses one InitProducts call.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Nortavik.IAP;

namespace Nortavik.IAP.PlayMaker.Actions
{
	public class IAPManagerAction : FsmStateAction
	{
		/// <summary>
		/// Shared by every action instance; this list, productVars and storeProductsRef are created
		/// together by AddProduct and stay null until then.
		/// </summary>
		public static List<IAPProductSetting> productSettings;
		public static IAPAdvancedSetting advancedSetting;
		public static Dictionary<string, IAPProductVariable> productVars;
		public static Dictionary<string, string> storeProductsRef;

		[ActionSection("Events")]
		public FsmEvent Initialized;
		public FsmEvent InitializeFailed;
		public FsmEvent PurchaseStart;
		public FsmEvent ProcessPurchase;
		public FsmEvent PurchaseFailed;
		public FsmEvent PurchaseDeferred;
		public FsmEvent TransactionsRestored;

		/// <summary>
		/// Prevents the handlers from being subscribed twice, which would deliver each IAPManager
		/// event twice.
		/// </summary>
		bool _hasEvents;
		/// <summary>
		/// Set after the first initialization, so InitProducts runs at most once per action
		/// instance even if IAPManager reports initialization again.
		/// </summary>
		bool _inited;

		public override void Reset()
		{
			Initialized = null;
			InitializeFailed = null;
			PurchaseStart = null;
			ProcessPurchase = null;
			PurchaseFailed = null;
			PurchaseDeferred = null;
			TransactionsRestored = null;
		}

		/// <summary>
		/// Unsubscribing on exit stops the static events from calling into this action after its
		/// state ends.
		/// </summary>
		public override void OnExit()
		{
			_removeEvents();
		}

		protected void _addEvents()
		{
			if (!_hasEvents)
			{
				IAPManager.OnIAPInitialized += handleOnIAPInitialized;
				IAPManager.OnIAPInitializeFailed += handleOnIAPInitializeFailed;
				IAPManager.OnIAPPurchaseStart += handleOnIAPPurchaseStart;
				IAPManager.OnIAPProcessPurchase += handleOnIAPProcessPurchase;
				IAPManager.OnIAPPurchaseFailed += handleOnIAPPurchaseFailed;
				IAPManager.OnIAPPurchaseDeferred += handleOnIAPPurchaseDeferred;
				IAPManager.OnIAPTransactionsRestored += handleOnIAPTransactionsRestored;
				_hasEvents = true;
			}
		}

		protected void _removeEvents()
		{
			if (_hasEvents)
			{
				IAPManager.OnIAPInitialized -= handleOnIAPInitialized;
				IAPManager.OnIAPInitializeFailed -= handleOnIAPInitializeFailed;
				IAPManager.OnIAPPurchaseStart -= handleOnIAPPurchaseStart;
				IAPManager.OnIAPProcessPurchase -= handleOnIAPProcessPurchase;
				IAPManager.OnIAPPurchaseFailed -= handleOnIAPPurchaseFailed;
				IAPManager.OnIAPPurchaseDeferred -= handleOnIAPPurchaseDeferred;
				IAPManager.OnIAPTransactionsRestored -= handleOnIAPTransactionsRestored;
				_hasEvents = false;
			}
		}

		/// <summary>
		/// An empty hook for subclasses; it receives the products dictionary from the first
		/// successful initialization.
		/// </summary>
		protected virtual void InitProducts(Dictionary<string, IAPProduct> products) {
		}

		public virtual void handleOnIAPInitialized(Dictionary<string, IAPProduct> products)
		{
			if (!_inited) {
				InitProducts(products);
			}
			_inited = true;
			Fsm.Event(Initialized);
		}

		public virtual void handleOnIAPInitializeFailed(string error)
		{
			Fsm.Event(InitializeFailed);
		}

		public virtual void handleOnIAPPurchaseStart(IAPProduct product)
		{
			Fsm.Event(PurchaseStart);
		}

		public virtual void handleOnIAPProcessPurchase(IAPProduct product, string transactionID, string receipt)
		{
			Fsm.Event(ProcessPurchase);
		}

		public virtual void handleOnIAPPurchaseFailed(IAPProduct product, string failureReason)
		{
			Fsm.Event(PurchaseFailed);
		}

		public virtual void handleOnIAPPurchaseDeferred(IAPProduct product)
		{
			Fsm.Event(PurchaseDeferred);
		}

		public virtual void handleOnIAPTransactionsRestored(bool success)
		{
			Fsm.Event(TransactionsRestored);
		}
	}
}
