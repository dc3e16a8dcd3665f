/*
 * Runs each Facebook action through Host.Run, which gives every event field the test left unset
 * its own state named after that field. The returned state name therefore tells which event the
 * action sent, and "FINISHED" means it finished without sending one. Login state is static and
 * shared between tests, so most tests call FB.LogOut first. LogIn adds an fbAutoLogin component,
 * and Host answers any open friend picker with the given indexes.
 */
using System;
using System.IO;
using Facebook.Unity;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

public class FacebookTests
{
	// The account that ships in stubs/.
	const string Token = "EAAtokenOfThePlayer";

	/// <summary>
	/// AddComponent invokes Awake before returning, so this runs without any frame being stepped;
	/// the tests that call it expect to be logged in afterwards.
	/// </summary>
	static void LogIn ()
	{
		new GameObject ("Login").AddComponent<fbAutoLogin> ();
	}

	[Fact]
	public void AccessToken_AutoLoginOn_ReadsTheTokenOnceLoggedIn ()
	{
		// Logging out first keeps a login left over from an earlier test from deciding the result,
		// so with fbAutoLogin on the action has to log in by itself.
		FB.LogOut ();
		Fsm fsm = Host.NewFsm ();
		var action = new fbAccessToken ();
		action.Reset ();
		action.fbAutoLogin = new FsmBool { Value = true };
		action.fbResultAccessToken = fsm.GetFsmString ("token");

		Assert.Equal ("successEvent", Host.Run (fsm, null, action));
		Assert.Equal (Token, fsm.GetFsmString ("token").Value);
	}

	[Fact]
	public void AccessToken_AutoLoginOffAndLoggedOut_SendsError ()
	{
		FB.LogOut ();
		var action = new fbAccessToken ();
		action.Reset ();

		// Nothing sets fbAutoLogin after Reset and the player is logged out, so errorEvent is the
		// expected end.
		Assert.Equal ("errorEvent", Host.Run (Host.NewFsm (), null, action));
	}

	[Theory]
	[InlineData (true, "successEvent")]
	[InlineData (false, "errorEvent")]
	public void AppEvent_IsLoggedOnlyWhenLoggedIn (bool loggedIn, string end)
	{
		FB.LogOut ();
		if (loggedIn) {
			LogIn ();
		}
		Fsm fsm = Host.NewFsm ();
		var action = new fbAppEvent { fbAppEventTitle = new FsmString { Value = "Boss beaten" }, fbResultGameAnalytics = fsm.GetFsmString ("analytics") };

		Assert.Equal (end, Host.Run (fsm, null, action));
		// When logged in, the variable gets the analytics URL with FB.AppId appended; when logged
		// out, it stays null.
		Assert.Equal (loggedIn ? "https://www.facebook.com/analytics/" + FB.AppId : null, fsm.GetFsmString ("analytics").Value);
	}

	[Fact]
	public void AppLink_AnswersTheAccountsLink_OrEmptyResponse ()
	{
		var action = new fbAppLink ();
		action.Reset ();
		Assert.Equal ("successEvent", Host.Run (Host.NewFsm (), null, action));
		Assert.Contains ("https://example.com/app/level/3", action.fbRawResult);

		string account = Path.GetTempFileName ();
		File.WriteAllText (account, "{\"appId\": \"1\", \"accessToken\": \"t\"}");
		// Pointing FACEBOOK_ACCOUNT at a file holding only an appId and a token makes the action
		// end at FINISHED with "Empty Response". The finally block clears the variable and deletes
		// the file so later tests are not affected.
		Environment.SetEnvironmentVariable ("FACEBOOK_ACCOUNT", account);
		try {
			action = new fbAppLink ();
			action.Reset ();
			Assert.Equal ("FINISHED", Host.Run (Host.NewFsm (), null, action));
			Assert.Equal ("Empty Response", action.fbRawResult);
		} finally {
			Environment.SetEnvironmentVariable ("FACEBOOK_ACCOUNT", null);
			File.Delete (account);
		}
	}

	/// <summary>
	/// An empty link makes the action choose a default link by Application.platform, so the Android
	/// row expects a different link from the Linux row.
	/// </summary>
	[Theory]
	[InlineData ("https://example.com/game", RuntimePlatform.LinuxPlayer, "https://example.com/game")]
	[InlineData ("", RuntimePlatform.LinuxPlayer, "https://fb.me/DEFAULT_APP_LINK_ID")]
	[InlineData ("", RuntimePlatform.Android, "https://fb.me/ANDROID_APP_LINK_ID")]
	public void AppInvite_SendsTheLinkAndImage (string link, RuntimePlatform platform, string sentLink)
	{
		Application.platform = platform;
		var action = new fbAppInvite ();
		action.Reset ();
		action.fbAppInviteLinkURL = new FsmString { Value = link };
		action.fbAppInviteImageURL = new FsmString { Value = "https://example.com/invite.png" };
		// Application.platform is static, so it is put back to LinuxPlayer even when the assertion
		// fails.
		try {
			Assert.Equal ("successEvent", Host.Run (Host.NewFsm (), null, action));
		} finally {
			Application.platform = RuntimePlatform.LinuxPlayer;
		}
		Assert.Contains (sentLink, action.fbRawResult);
		Assert.Contains ("https://example.com/invite.png", action.fbRawResult);
	}

	[Fact]
	public void AppInvite_AutoLoginOn_SendsAgainOnEachEntry ()
	{
		FB.LogOut ();
		Fsm fsm = Host.NewFsm ();
		var action = new fbAppInvite ();
		action.Reset ();
		action.fbAutoLogin = new FsmBool { Value = true };

		Assert.Equal ("successEvent", Host.Run (fsm, null, action));
		// Host.Enter restarts the same state without adding events again, and the action must send
		// successEvent a second time.
		Assert.Equal ("successEvent", Host.Enter (fsm, "Run", null));
	}

	/// <summary>
	/// Picks are indexes into the friend list: picks 0 and 2 give tag-101 and tag-103. No picks
	/// confirm an empty choice, which ends at cancelEvent.
	/// </summary>
	[Theory]
	[InlineData (new[] { 0, 2 }, "successEvent", "tag-101,tag-103")]
	[InlineData (new int[0], "cancelEvent", "")]
	public void AppRequestFilterNone_AutoLogin_SendsToThePickedFriends (int[] picks, string end, string to)
	{
		FB.LogOut ();
		Fsm fsm = Host.NewFsm ();
		var action = new fbAppRequestFilterNone ();
		action.Reset ();
		action.fbAutoLogin = new FsmBool { Value = true };
		action.fbAppReqNoneMessage = new FsmString { Value = "Play with me" };
		action.fbResultRequestTo = fsm.GetFsmArray ("to");
		action.fbResultRequest = fsm.GetFsmString ("request");

		Assert.Equal (end, Host.Run (fsm, picks, action));
		Assert.Equal (to, string.Join (",", fsm.GetFsmArray ("to").stringValues));
		// The request string is empty exactly when no friend was picked.
		Assert.Equal (to == "", string.IsNullOrEmpty (fsm.GetFsmString ("request").Value));

		// Entered again, the picker opens anew and the request goes to the new picks.
		Assert.Equal ("successEvent", Host.Enter (fsm, "Run", new[] { 1 }));
		Assert.Equal ("tag-102", string.Join (",", fsm.GetFsmArray ("to").stringValues));
	}

	/// <summary>
	/// With friend index 1 picked, the in-app filter yields 302 and the out-of-app filter yields
	/// inv-202.
	/// </summary>
	[Theory]
	[InlineData (fbAppRequestFilterUser.typeFilter.Filter.FilterUserInApp, "302")]
	[InlineData (fbAppRequestFilterUser.typeFilter.Filter.FilterUserOutApp, "inv-202")]
	public void AppRequestFilterUser_LoggedIn_LoadsTheFiltersList (fbAppRequestFilterUser.typeFilter.Filter filter, string to)
	{
		LogIn ();
		Fsm fsm = Host.NewFsm ();
		var action = new fbAppRequestFilterUser ();
		action.Reset ();
		action.filterType = filter;
		action.fbAppReqUserMessage = new FsmString { Value = "Join us" };
		action.fbResultRequestTo = fsm.GetFsmArray ("to");
		action.fbResultRequest = fsm.GetFsmString ("request");

		Assert.Equal ("successEvent", Host.Run (fsm, new[] { 1 }, action));
		Assert.Equal (new[] { to }, fsm.GetFsmArray ("to").stringValues);
		Assert.NotEmpty (fsm.GetFsmString ("request").Value);
	}
}
