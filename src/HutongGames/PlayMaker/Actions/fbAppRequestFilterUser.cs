/*
 * Sends a Facebook game request to friends chosen in a custom friend dialog, with a title, a
 * message, optional data and a maximum recipient count. Once logged in, OnUpdate calls _function
 * each frame; if auto login is on and the player is logged out, it first adds an fbAutoLogin
 * component once. _function steps from creating an fbCustomFriend loader to polling it, showing
 * its dialog and, after selection, calling appRequest. handleResult then maps the SDK reply to
 * events, splitting the comma-separated recipient ids into an FSM array and storing the request
 * id.
 */
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook")]
	[Tooltip ("Facebook App Request Filter User")]
	public class fbAppRequestFilterUser : FsmStateAction
	{
		#region Auto Login
		[ActionSection ("Auto Login")]

		public FsmBool fbAutoLogin;
		#endregion
		#region Inputs
		[ActionSection ("Inputs")]
		public typeFilter.Filter filterType;

		[RequiredField]
		public FsmString fbAppReqUserTitle;

		[RequiredField]
		public FsmString fbAppReqUserMessage;

		public FsmString fbAppReqUserData;

		/// <summary>
		/// Passed to FB.AppRequest as the maximum number of recipients.
		/// </summary>
		public FsmInt fbAppReqUserRecipient;
		#endregion

		#region Results
		[ActionSection ("Results")]

		[UIHint (UIHint.Variable)]
		[RequiredField]
		public FsmArray fbResultRequestTo;

		[UIHint (UIHint.Variable)]
		public FsmString fbResultRequest;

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
		public string FilterUserDes = "Prompts the someone using your app to send game requests , short messages between users. Allow a player to recommend your game to friends who not play or also play your game using the Facebook-provided friend picker dialog.";
		#endregion
		fbCustomFriend customFriend = null;

		bool loadFriend = true;
		float nextTime;
		float timeRate = 0.5f;
		bool loadFinish = false;
		bool isSend = false;
		bool autoLogFace = true;
		bool run_func = true;
		bool isLogin = true;

		public override void Reset()
		{
			fbAppReqUserTitle = null;
			fbAppReqUserMessage = null;
			fbAppReqUserData = null;
			fbAppReqUserRecipient = null;
			fbResultRequestTo = null;
			fbResultRequest = null;
			fbRawResult = null;
			successEvent = null;
			errorEvent = null;
			cancelEvent = null;
			loadFriend = true;
			nextTime = 0;
			fbAutoLogin = null;
			loadFinish = false;
			isSend = false;
			autoLogFace = true;
			run_func = true;
		}

		public override void OnEnter()
		{
			// Each entry restarts the steps with a new loader.
			loadFriend = true;
			loadFinish = false;
			isSend = false;
		}

		public override void OnUpdate()
		{
			// While logged in, _function takes one step each update until the request is sent and
			// the action finishes.
			if ((Facebook.Unity.FB.IsLoggedIn) && (isLogin) && (run_func)) {
				_function ();
			} else if (run_func) {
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
					}
				}
			}
		}

		void _function()
		{
			if (loadFriend) {
				customFriend = Fsm.GameObject.AddComponent<fbCustomFriend> ();
				// FilterUserOutApp selects the invitable friends endpoint; FilterUserInApp, or any
				// other value, selects the friends endpoint.
				switch (filterType.ToString ()) {
				case "FilterUserOutApp":
					customFriend.apiFriend = "me/invitable_friends";
					break;
				default:
					customFriend.apiFriend = "me/friends";
					break;
				}
				customFriend.start ();
				loadFriend = false;
			}

			// Polling example: with a rate of 0.5 and nextTime at 4.0, frames before 4.0 skip, and
			// a frame at 4.2 copies the loader's loadFinish and sets nextTime to 4.7.
			if (!loadFinish) {
				if (UnityEngine.Time.time > nextTime) {
					loadFinish = customFriend.loadFinish;
					nextTime = UnityEngine.Time.time + timeRate;
				}
			} else {
				// The dialog is activated once; later frames only wait for selectFinish.
				if (!isSend) {
					customFriend.objCustomDialog.SetActive (true);
					isSend = true;
				}

				if (customFriend.selectFinish) {
					appRequest ();
				}
			} 
		}

		void appRequest ()
		{
			string[] invitableFriends = null;
			// If no ids were picked, null is sent rather than an empty array.
			if (customFriend.listID.Length > 0) {
				invitableFriends = customFriend.listID;
			}

			// Arguments in order are: message, recipients, no filters, no excluded ids, maximum
			// recipients, data, title and callback.
			Facebook.Unity.FB.AppRequest (
				fbAppReqUserMessage.Value,
				invitableFriends,
				null,
				null,
				fbAppReqUserRecipient.Value,
				fbAppReqUserData.Value,
				fbAppReqUserTitle.Value,
				handleResult
			);

			// Finish follows the request call directly; handleResult later sets results and events
			// but does not call Finish.
			Finish ();
		}

		void handleResult (Facebook.Unity.IResult result)
		{
			// The checks run in order: error text first, then cancel, then a non-empty raw result.
			// An empty reply records placeholder text and fires nothing.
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

				// The reply is parsed as a JSON object; its to and request keys are each copied
				// only when present.
				var json = Facebook.MiniJSON.Json.Deserialize (result.RawResult) as Dictionary<string, object>;

				if (json.ContainsKey ("to")) {
					string stringToSplit = json ["to"].ToString ();
					strSplit (stringToSplit);
				}

				if (json.ContainsKey ("request")) {
					fbResultRequest.Value = json ["request"].ToString ();
				}

				// Display the result
				if (!FsmEvent.IsNullOrEmpty (successEvent)) {
					Fsm.Event (successEvent);
				} 
			} else {
				fbRawResult = "Empty Response";
			}
		}

		void strSplit (string stringToSplit)
		{
			var delimiterChars = ",".ToCharArray (); 

			// Example: "5,6" splits into two elements; each is trimmed of commas and written back
			// with Set before SaveChanges commits.
			fbResultRequestTo.stringValues = stringToSplit.Split (delimiterChars);

			for (int i = 0; i < fbResultRequestTo.stringValues.Length; i++) {
				string word = fbResultRequestTo.stringValues [i];
				fbResultRequestTo.Set (i, word.Trim (delimiterChars));
			}

			fbResultRequestTo.SaveChanges ();
		}

		public class typeFilter
		{
			public enum Filter
			{
				FilterUserInApp,
				FilterUserOutApp
			}
		}
	}
}
