/*
 * Opens a Facebook mobile app invite dialog and turns its outcome into FSM events. With auto login
 * off, OnEnter sends the invite at once. With it on, OnUpdate adds an fbAutoLogin component once,
 * waits until FB.IsLoggedIn is true, then calls _function a single time. _function picks the link
 * and optional image URIs and passes handleResult to the SDK, which stores the raw text, fires
 * error, cancel or success, then finishes.
 */
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook")]
	[Tooltip ("Facebook AppInvite")]
	public class fbAppInvite : FsmStateAction
	{
		#region Auto Login
		[ActionSection ("Auto Login")]

		public FsmBool fbAutoLogin;
		#endregion
		#region Inputs
		[ActionSection ("Inputs")]

		public FsmString fbAppInviteLinkURL;
		public FsmString fbAppInviteImageURL;
		#endregion
		#region Results
		[ActionSection ("Results")]

		[UIHint (UIHint.TextArea)]
		public string fbRawResult;
		#endregion
		#region Events
		[ActionSection ("Events")]

		public FsmEvent successEvent;
		public FsmEvent errorEvent;
		public FsmEvent cancelEvent;
		#endregion
		#region Help
		[UIHint (UIHint.TextArea)]
		public string InviteDes = "Invitation installed application is a personal approach, and rich content to people invite their friends on Facebook using a mobile app.";
		#endregion

		float nextTime;
		float timeRate = 0.2f;
		bool autoLogFace = true;
		bool run_func = true;
		bool isLogin = true;

		public override void Reset()
		{
			fbAppInviteLinkURL = null;
			fbAppInviteImageURL = null;
			fbRawResult = null;
			successEvent = null;
			errorEvent = null;
			cancelEvent = null;
			fbAutoLogin = null;
			timeRate = 0.2f;
			nextTime = 0;
			autoLogFace = true;
			run_func = true;
		}

		public override void OnUpdate()
		{
			// Only with auto login on; clearing both flags makes the invite go out only once per entry.
			if ((fbAutoLogin.Value) && (Facebook.Unity.FB.IsLoggedIn) && (isLogin) && (run_func)) {
				_function ();
				run_func = false;
				isLogin = false;
			}

			if (run_func) {
				//Auto Login Facebook
				if (fbAutoLogin.Value) {
				if (autoLogFace) {
					Fsm.GameObject.AddComponent<fbAutoLogin> ();
					autoLogFace = false;
				}

				if (!Facebook.Unity.FB.IsLoggedIn && UnityEngine.Time.time > nextTime) {
					nextTime = UnityEngine.Time.time + timeRate;
				}

				if (Facebook.Unity.FB.IsLoggedIn) {
					_function ();
					run_func = false;
				}
			}
			}
		}

		public override void OnEnter()
		{
			run_func = true;
			isLogin = true;
			// With auto login on, nothing is sent here; OnUpdate sends the invite after login is
			// seen.
			if (!fbAutoLogin.Value) {
				_function ();
			}
		}

		void _function()
		{
			string strFbAppInviteLinkURL;

			// An empty link input falls back to a fixed link chosen by platform: one for Android
			// and another for every other platform.
			if (string.IsNullOrEmpty (fbAppInviteLinkURL.Value)) {
				if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android) {
					strFbAppInviteLinkURL = "https://fb.me/ANDROID_APP_LINK_ID";
				} else {
					strFbAppInviteLinkURL = "https://fb.me/DEFAULT_APP_LINK_ID";
				}
			} else {
				strFbAppInviteLinkURL = fbAppInviteLinkURL.Value;
			}

			// An empty image input passes null instead of building a Uri, since new Uri throws on
			// an empty string.
			if (string.IsNullOrEmpty (fbAppInviteImageURL.Value)) {
				Facebook.Unity.FB.Mobile.AppInvite (
					new Uri (strFbAppInviteLinkURL),
					null,
					handleResult
				);
			} else {
				Facebook.Unity.FB.Mobile.AppInvite (
					new Uri (strFbAppInviteLinkURL),
					new Uri (fbAppInviteImageURL.Value),
					handleResult
				);
			}
		}

		void handleResult ( Facebook.Unity.IResult result)
		{
			// The checks run in order: error text, then cancel, then a non-empty raw result. A
			// reply that matches none of them stores placeholder text and fires no event, but the
			// action still finishes.
			if (!string.IsNullOrEmpty (result.Error)) {
				fbRawResult = result.Error;
				// Display the error
				if (!FsmEvent.IsNullOrEmpty (errorEvent)) {
					Fsm.Event (errorEvent);
				}
			} else if (result.Cancelled) {
				fbRawResult = result.RawResult;
				// Display the result
				if (!FsmEvent.IsNullOrEmpty (cancelEvent)) {
					Fsm.Event (cancelEvent);
				}
			} else if (!string.IsNullOrEmpty (result.RawResult)) {
				fbRawResult = result.RawResult;
				// Display the result
				if (!FsmEvent.IsNullOrEmpty (successEvent)) {
					Fsm.Event (successEvent);
				}
			} else {
				fbRawResult = "Empty Response";
			}

			Finish ();
		}
	}
}
