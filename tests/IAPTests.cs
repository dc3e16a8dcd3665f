/*
 * Checks the IAP actions against one store set up by Store. xunit builds that fixture once and
 * shares it across IAPTests, so IAPManager.products and the fixture's variables keep what its
 * constructor left. Purchase tests queue the store's answer with StandInStore.AnswerNextPurchase,
 * then put Decline back.
 */
using HutongGames.PlayMaker;
using Nortavik.IAP;
using Nortavik.IAP.PlayMaker.Actions;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The store is set up once, as in a game: first InitIAPManager alone, which fails, then AddProduct
/// (coins, coins again, one without an id, noads) and InitIAPManager in one state.
/// </summary>
public class Store
{
	public readonly string failedEnd;
	public readonly Fsm fsm = Host.NewFsm ();
	public readonly string end;

	static AddProduct Add (Fsm fsm, string id, string variable)
	{
		var action = new AddProduct ();
		action.Reset ();
		action.productId = new FsmString { Value = id };
		// Only coins gets a Google Play id; the others pass null.
		action.googleProductId = new FsmString { Value = id == "coins" ? "gp.coins.100" : null };
		action.storeProduct = fsm.GetFsmObject (variable);
		action.storeProductTitle = fsm.GetFsmString (variable + "Title");
		action.storeProductPrice = fsm.GetFsmString (variable + "Price");
		return action;
	}

	static InitIAPManager Init ()
	{
		var action = new InitIAPManager ();
		action.Reset ();
		action.receiptValidation = new FsmBool { Value = true };
		return action;
	}

	public Store ()
	{
		// This runs first, before any product is registered, so InitializeFailed is the expected
		// end.
		failedEnd = Host.Run (Host.NewFsm (), null, Init ());
		// The second coins entry writes to the again variables. AddProduct_RegistersEachIdOnce
		// expects neither it nor the null id to be registered, which leaves againTitle null.
		end = Host.Run (fsm, null, Add (fsm, "coins", "coins"), Add (fsm, "coins", "again"), Add (fsm, null, "none"), Add (fsm, "com.example.noads", "noads"), Init ());
	}
}

public class IAPTests : IClassFixture<Store>
{
	readonly Store store;

	public IAPTests (Store store)
	{
		this.store = store;
	}

	[Fact]
	public void AddProduct_RegistersEachIdOnce ()
	{
		// Of the four AddProduct actions, only the two distinct non-null ids become keys.
		Assert.Equal (new[] { "coins", "com.example.noads" }, IAPManager.products.Keys);
		Assert.Equal ("100 Coins", store.fsm.GetFsmString ("coinsTitle").Value);
		Assert.Null (store.fsm.GetFsmString ("againTitle").Value);
	}

	[Fact]
	public void InitIAPManager_FillsTheProductVariables_AndFailsWithoutAddProduct ()
	{
		Assert.Equal ("InitializeFailed", store.failedEnd);
		Assert.Equal ("Initialized", store.end);
		// Assert.Same checks that the variable holds the very product object stored in
		// IAPManager.products.
		Assert.Same (IAPManager.products ["coins"], store.fsm.GetFsmObject ("coins").Value);
		Assert.Equal ("$0.99", store.fsm.GetFsmString ("coinsPrice").Value);
		Assert.Equal ("No Ads", store.fsm.GetFsmString ("noadsTitle").Value);
		Assert.Equal ("$2.99", store.fsm.GetFsmString ("noadsPrice").Value);
	}

	[Theory]
	[InlineData ("title", "100 Coins")]
	[InlineData ("priceString", "$0.99")]
	public void GetProductProperty_ReadsTheStoresString (string property, string value)
	{
		var action = new GetProductProperty ();
		action.Reset ();
		action.targetProperty.TargetObject = store.fsm.GetFsmObject ("coins");
		action.targetProperty.PropertyName = property;
		action.targetProperty.StringParameter = store.fsm.GetFsmString ("read");

		Host.Run (store.fsm, null, action);
		Assert.Equal (value, store.fsm.GetFsmString ("read").Value);
	}

	[Theory]
	[InlineData ("coins", PurchaseAnswer.Decline, true, "PurchaseFailed")]
	[InlineData ("coins", PurchaseAnswer.Approve, true, "ProcessPurchase")]
	[InlineData ("com.example.noads", PurchaseAnswer.Defer, true, "PurchaseDeferred")]
	[InlineData ("gems", PurchaseAnswer.Approve, false, "PurchaseFailed")]
	public void PurchaseProduct_SendsTheStoresAnswer (string id, PurchaseAnswer answer, bool started, string end)
	{
		StandInStore.AnswerNextPurchase (answer);
		Fsm fsm = Host.NewFsm ();
		var action = new PurchaseProduct { productId = new FsmString { Value = id } };
		action.Reset ();
		// Setting PurchaseStart here keeps Host.Run from giving it a state. Sending it therefore
		// does not end the run, and it shows up only as the first entry of EventLog.
		action.PurchaseStart = new FsmEvent ("PurchaseStart");

		Assert.Equal (end, Host.Run (fsm, null, action));
		// Puts Decline back so the next purchase test starts from it.
		StandInStore.AnswerNextPurchase (PurchaseAnswer.Decline);
		// gems was never added, so its first logged event must not be PurchaseStart.
		Assert.Equal (started, fsm.EventLog [0] == "PurchaseStart");
	}

	[Fact]
	public void RestorePurchases_SendsTransactionsRestored ()
	{
		Fsm fsm = Host.NewFsm ();
		var action = new RestorePurchases { storeRestoreSuccess = fsm.GetFsmBool ("restored") };

		Assert.Equal ("TransactionsRestored", Host.Run (fsm, null, action));
		Assert.True (fsm.GetFsmBool ("restored").Value);
	}
}
