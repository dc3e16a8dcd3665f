/*
 * Sends a Facebook game request to friends the player picks from a custom friend dialog. Once
 * FB.IsLoggedIn holds, OnUpdate calls _function every frame; if auto login is on, it first adds an
 * fbAutoLogin component once. _function adds an fbCustomFriend component pointed at the taggable
 * friends endpoint, polls its loadFinish flag, shows its dialog, and calls appRequest once
 * selectFinish is set. handleResult parses the SDK reply, splits the comma-separated recipient ids
 * into an FSM array and stores the request id.
 */
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook")]
	[Tooltip ("Facebook App Request Filter None")]
	public class fbAppRequestFilterNone : FsmStateAction
	{
		#region Auto Login
		[ActionSection ("Auto Login")]

		public FsmBool fbAutoLogin;
		#endregion
		#region Inputs
		[ActionSection ("Inputs")]

		[RequiredField]
		public FsmString fbAppReqNoneMessage;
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
		public string FilterNoneDes = "Prompts the someone using your app to send game requests , short messages between users. Allow a player to recommend your game to friends, which he/she will choose from the Facebook-provided friend picker dialog.";
		#endregion
		/// <summary>
		/// Set by _function on the first step of each entry; later steps read its loadFinish,
		/// selectFinish, listID and objCustomDialog.
		/// </summary>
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
			fbAppReqNoneMessage = null;
			fbResultRequestTo = null;
			fbResultRequest = null;
			fbRawResult = null;
			successEvent = null;
			errorEvent = null;
			cancelEvent = null;
			loadFriend = true;
			nextTime = 0;
			loadFinish = false;
			isSend = false;
			fbAutoLogin = null;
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
				// A new fbCustomFriend component is added on every state entry, because OnEnter
				// sets loadFriend back to true.
				customFriend = Fsm.GameObject.AddComponent<fbCustomFriend> ();
				customFriend.apiFriend = "me/taggable_friends";
				customFriend.start ();
				loadFriend = false;
			}

			if (!loadFinish) {
				// Polls the loader at most once every timeRate seconds. With nextTime at 2.0 and a
				// rate of 0.5, a frame at 2.1 reads loadFinish and moves nextTime to 2.6.
				if (UnityEngine.Time.time > nextTime) {
					loadFinish = customFriend.loadFinish;
					nextTime = UnityEngine.Time.time + timeRate;
				}
			} else {
				// isSend limits SetActive(true) to the first frame after loading ends; the
				// selectFinish check then repeats each frame until it is true.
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
			// An empty selection passes null recipients instead of an empty array.
			if (customFriend.listID.Length > 0) {
				invitableFriends = customFriend.listID;
			}

			Facebook.Unity.FB.AppRequest (
				fbAppReqNoneMessage.Value,
				invitableFriends,
				null,
				null,
				null,
				string.Empty,
				string.Empty,
				handleResult
			);

			// Finish runs as soon as the request is issued; handleResult runs later from the SDK
			// callback and does not call Finish.
			Finish ();
		}

		void handleResult (Facebook.Unity.IResult result)
		{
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

				// The to and request keys are optional in the reply; each is copied only when
				// present.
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

			// Example: a to value of "11,22,33" gives three elements, which are written back one
			// by one before SaveChanges commits the array.
			fbResultRequestTo.stringValues = stringToSplit.Split (delimiterChars);

			for (int i = 0; i < fbResultRequestTo.stringValues.Length; i++) {
				string word = fbResultRequestTo.stringValues [i];
				fbResultRequestTo.Set (i, word.Trim (delimiterChars));
			}

			fbResultRequestTo.SaveChanges ();
		}
	}
}
