/*
 * On entry, subscribes the base events and asks IAPManager to restore purchases. The restore
 * callback runs the base handling first, then stores the success flag in an FSM variable.
 */
using HutongGames.PlayMaker;

namespace Nortavik.IAP.PlayMaker.Actions
{
	[ActionCategory("IAP Manager")]
	[Tooltip("Restore Purcahse")]
	public class RestorePurchases : IAPManagerAction
	{
		[UIHint(UIHint.Variable)]
		public FsmBool storeRestoreSuccess;

		public override void OnEnter()
		{
			_addEvents();
			IAPManager.RestorePurchases();
		}

		public override void handleOnIAPTransactionsRestored(bool success)
		{
			base.handleOnIAPTransactionsRestored(success);
			storeRestoreSuccess.Value = success;
		}
	}
}
