/*
 * Fetches deferred app link data from the Facebook mobile SDK and reports the outcome through FSM
 * events. OnEnter fetches at once when auto login is off. When it is on, OnUpdate adds an
 * fbAutoLogin component once and fetches after FB.IsLoggedIn turns true, clearing run_func so the
 * fetch happens once per entry. handleResult keeps the error or raw result text and finishes the
 * action.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook")]
	[Tooltip ("Facebook AppLink")]
	public class fbAppLink : FsmStateAction
	{
		#region Auto Login
		[ActionSection ("Auto Login")]

		public FsmBool fbAutoLogin;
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
		public string InviteDes = "App Links is an open cross platform solution for deep linking to content in your mobile app.";
		#endregion

		float nextTime;
		float timeRate = 0.2f;
		bool autoLogFace = true;
		bool run_func = true;
		bool isLogin = true;

		public override void Reset()
		{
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
			// Only with auto login on; clearing both flags makes the fetch run once per entry.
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

				// While logged out, this only moves nextTime timeRate seconds ahead: at Time.time
				// 3.0 with a rate of 0.2, it becomes 3.2. The login check below still runs every
				// frame.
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
			if (!fbAutoLogin.Value) {
				_function ();
			}
		}

		void _function()
		{
			// The action stays unfinished until the SDK calls handleResult.
			Facebook.Unity.FB.Mobile.FetchDeferredAppLinkData (
				handleResult
			);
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
				// Display the result
				if (!FsmEvent.IsNullOrEmpty (successEvent)) {
					Fsm.Event (successEvent);
				}
			} else {
				// With no error, no cancel and an empty raw result, no event fires, but Finish
				// still runs.
				fbRawResult = "Empty Response";
			}

			Finish ();
		}
	}
}
