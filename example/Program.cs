// The host's part, as Unity and PlayMaker would play it: one GameObject with a state machine that runs
// every Facebook and in-app purchase job in turn, frame by frame, and plays the player at the friend
// picker. The Facebook account and the store's catalog are the files that ship in stubs/.
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Nortavik.IAP;
using Nortavik.IAP.PlayMaker.Actions;
using UnityEngine;

class Program
{
	/// <summary>
	/// The one machine that both Main and PlayFriendPicker use; PlayFriendPicker looks for
	/// fbCustomFriend components on its GameObject, so a picker has to sit on this object to be
	/// answered.
	/// </summary>
	static Fsm fsm = new Fsm (new GameObject ("Player"));

	/// <summary>
	/// Reset runs before set, so the caller's values land on top of whatever defaults Reset gives
	/// instead of being overwritten by them.
	/// </summary>
	static T Make<T> (Action<T> set) where T : FsmStateAction, new()
	{
		T action = new T ();
		action.Reset ();
		set (action);
		return action;
	}

	/// <summary>
	/// These wrap constants in variables that have no name and are not registered with the machine,
	/// so nothing can read them back by name; values shared or printed later go through fsm.GetFsm*
	/// instead.
	/// </summary>
	static FsmString Text (string value) { return new FsmString { Value = value }; }
	static FsmBool Flag (bool value) { return new FsmBool { Value = value }; }


	static void Main ()
	{
		var ok = new FsmEvent ("success");
		var error = new FsmEvent ("error");
		var cancel = new FsmEvent ("cancel");

		fsm.AddState ("AccessToken", Make<fbAccessToken> (a => {
			a.fbAutoLogin = Flag (true);
			// GetFsmString makes the named variable on first use and returns that same object
			// afterwards, so what the action writes here is what gets printed at the end.
			a.fbResultAccessToken = fsm.GetFsmString ("accessToken");
			a.successEvent = ok; a.errorEvent = error;
		}));
		fsm.AddState ("AppEvent", Make<fbAppEvent> (a => {
			a.fbAppEventTitle = Text ("First win");
			a.fbResultGameAnalytics = fsm.GetFsmString ("analytics");
			a.successEvent = ok; a.errorEvent = error;
		}));
		var appLink = Make<fbAppLink> (a => { a.successEvent = ok; a.errorEvent = error; a.cancelEvent = cancel; });
		fsm.AddState ("AppLink", appLink);
		var appInvite = Make<fbAppInvite> (a => {
			a.fbAppInviteImageURL = Text ("https://example.com/invite.png");
			a.successEvent = ok; a.errorEvent = error; a.cancelEvent = cancel;
		});
		fsm.AddState ("AppInvite", appInvite);
		fsm.AddState ("RequestFilterNone", Make<fbAppRequestFilterNone> (a => {
			a.fbAppReqNoneMessage = Text ("Come and play!");
			a.fbResultRequestTo = fsm.GetFsmArray ("requestTo");
			a.fbResultRequest = fsm.GetFsmString ("request");
			a.successEvent = ok; a.errorEvent = error; a.cancelEvent = cancel;
		}));
		fsm.AddState ("RequestFilterUser", Make<fbAppRequestFilterUser> (a => {
			a.filterType = fbAppRequestFilterUser.typeFilter.Filter.FilterUserOutApp;
			a.fbAppReqUserTitle = Text ("Invite");
			a.fbAppReqUserMessage = Text ("Try this game");
			a.fbAppReqUserData = Text ("level=3");
			a.fbAppReqUserRecipient = new FsmInt { Value = 5 };
			a.fbResultRequestTo = fsm.GetFsmArray ("userRequestTo");
			a.fbResultRequest = fsm.GetFsmString ("userRequest");
			a.successEvent = ok; a.errorEvent = error; a.cancelEvent = cancel;
		}));
		// Enter calls OnEnter in the order given, so both AddProduct actions enter before
		// InitIAPManager does.
		fsm.AddState ("InitIAP",
			Make<AddProduct> (a => {
				a.productId = Text ("coins");
				// IAPManager files this under the GooglePlay store name; any other store looks the
				// product up as "coins".
				a.googleProductId = Text ("gp.coins.100");
				a.storeProduct = fsm.GetFsmObject ("coins");
				a.storeProductTitle = fsm.GetFsmString ("coinsTitle");
				a.storeProductPrice = fsm.GetFsmString ("coinsPrice");
			}),
			Make<AddProduct> (a => {
				a.productId = Text ("com.example.noads");
				a.productType = IAPProductType.NonConsumable;
				a.storeProduct = fsm.GetFsmObject ("noads");
				a.storeProductTitle = fsm.GetFsmString ("noadsTitle");
				a.storeProductPrice = fsm.GetFsmString ("noadsPrice");
			}),
			Make<InitIAPManager> (a => {
				a.receiptValidation = Flag (true);
				a.Initialized = new FsmEvent ("Initialized"); a.InitializeFailed = new FsmEvent ("InitializeFailed");
			}));
		fsm.AddState ("GetProductProperty", Make<GetProductProperty> (a => {
			// GetValue finds priceString as a public string field of the object held in noads and
			// copies it into noadsPriceRead; if noads holds nothing, the string is left as it was.
			a.targetProperty.TargetObject = fsm.GetFsmObject ("noads");
			a.targetProperty.PropertyName = "priceString";
			a.targetProperty.StringParameter = fsm.GetFsmString ("noadsPriceRead");
		}));
		fsm.AddState ("PurchaseProduct", Make<PurchaseProduct> (a => {
			// Nothing here calls StandInStore.AnswerNextPurchase, so the store's next answer is
			// still Decline when this purchase reaches it.
			a.productId = Text ("coins");
			a.PurchaseStart = new FsmEvent ("PurchaseStart"); a.PurchaseFailed = new FsmEvent ("PurchaseFailed");
			a.ProcessPurchase = new FsmEvent ("ProcessPurchase"); a.PurchaseDeferred = new FsmEvent ("PurchaseDeferred");
		}));
		fsm.AddState ("RestorePurchases", Make<RestorePurchases> (a => {
			a.storeRestoreSuccess = fsm.GetFsmBool ("restored");
			a.TransactionsRestored = new FsmEvent ("TransactionsRestored");
		}));
		// With no actions, Array.TrueForAll over the empty list is true, so IsRunning is false
		// once Done is active: entering it sends FINISHED, which has no transition, and the frame
		// loop stops.
		fsm.AddState ("Done");

		string[] order = { "AccessToken", "AppEvent", "AppLink", "AppInvite", "RequestFilterNone", "RequestFilterUser", "InitIAP", "GetProductProperty", "PurchaseProduct", "RestorePurchases", "Done" };
		// Runs up to the next-to-last index, so Done gets no outgoing transitions.
		for (int i = 0; i + 1 < order.Length; i++) {
			// Every event name leads to the next state, so a job that succeeds, fails or is
			// cancelled moves the chain on alike; FINISHED covers a state whose actions all finish
			// without sending an event.
			foreach (string e in new[] { "success", "error", "cancel", "FINISHED", "Initialized", "InitializeFailed", "PurchaseFailed", "ProcessPurchase", "PurchaseDeferred", "TransactionsRestored" }) {
				fsm.AddTransition (order [i], e, order [i + 1]);
			}
		}

		// Fsm.Event switches state at once, so actions that answer during OnEnter can carry the
		// machine through several states before Start returns.
		fsm.Start (order [0]);
		// 200 frames at 0.1 s each cap the run at 20 s of game time; it ends sooner once Done is
		// reached.
		for (int frame = 0; frame < 200 && fsm.IsRunning; frame++) {
			Time.time += 0.1f;
			fsm.Update ();
			PlayFriendPicker ();
		}

		Console.WriteLine ("Machine rests in state " + fsm.ActiveStateName + " after " + Time.time.ToString ("0.0") + " s");
		Console.WriteLine ("  app link result = " + appLink.fbRawResult);
		Console.WriteLine ("  app invite result = " + appInvite.fbRawResult);
		foreach (string name in new[] { "accessToken", "analytics", "request", "userRequest", "coinsTitle", "coinsPrice", "noadsTitle", "noadsPrice", "noadsPriceRead" }) {
			Console.WriteLine ("  " + name + " = " + fsm.GetFsmString (name).Value);
		}
		Console.WriteLine ("  requestTo = " + string.Join (",", fsm.GetFsmArray ("requestTo").stringValues));
		Console.WriteLine ("  userRequestTo = " + string.Join (",", fsm.GetFsmArray ("userRequestTo").stringValues));
		Console.WriteLine ("  restored = " + fsm.GetFsmBool ("restored").Value);
	}

	/// <summary>The player: at an open friend picker, picks the first two friends and confirms.</summary>
	static void PlayFriendPicker ()
	{
		foreach (fbCustomFriend picker in fsm.GameObject.GetComponents<fbCustomFriend> ()) {
			// The dialog is made hidden in start and hidden again by confirm, so a picker is
			// answered only while its dialog is shown and once per showing.
			if (picker.objCustomDialog.activeSelf) {
				// Every friend is set, not only the first two: with four friends, 0 and 1 are
				// picked, 2 and 3 unpicked, and confirm's listID holds the ids of 0 and 1 in list
				// order.
				for (int i = 0; i < picker.friends.Count; i++) {
					Console.WriteLine ("[Player] " + (i < 2 ? "picks " : "skips ") + picker.friends [i].name);
					picker.pickFriend (i, i < 2);
				}
				picker.confirm ();
			}
		}
	}
}
