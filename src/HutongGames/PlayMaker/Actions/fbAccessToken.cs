/*
 * Reads the current Facebook access token string into an FSM variable and sends a success or error
 * event. OnEnter reads it at once when auto login is off. When it is on, OnUpdate adds an
 * fbAutoLogin component once and checks FB.IsLoggedIn each frame, calling _function once login is
 * seen. _function stores the token, fires the event and finishes the action.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook")]
	[Tooltip ("Facebook AccessToken")]
	public class fbAccessToken : FsmStateAction
	{
		#region Auto Login
		[ActionSection ("Auto Login")]

		public FsmBool fbAutoLogin;
		#endregion
		#region Results
		[ActionSection ("Results")]

		[UIHint (UIHint.Variable)]
		public FsmString fbResultAccessToken;
		#endregion

		#region Events
		[ActionSection("Events")]

		public FsmEvent successEvent;
		public FsmEvent errorEvent;
		#endregion

		/// <summary>
		/// While logged out, nextTime is moved timeRate seconds past the current time each time it
		/// lapses; the login checks in OnUpdate do not read it.
		/// </summary>
		float nextTime;
		float timeRate = 1.2f;
		bool autoLogFace = true;
		bool run_func = true;
		bool isLogin = true;

		public override void Reset ()
		{
			fbResultAccessToken = null;
			successEvent = null;
			errorEvent = null;
			fbAutoLogin = null;
			timeRate = 0.2f;
			nextTime = 0;
			autoLogFace = true;
			run_func = true;
		}
			

		public override void OnUpdate()
		{
			// Clearing both flags makes the token be read only once per entry.
			if ((Facebook.Unity.FB.IsLoggedIn) && (isLogin) && (run_func)) {
				_function ();	
				run_func = false;
				isLogin = false;
			}

			if (run_func) {
				//Auto Login Facebook
				if (fbAutoLogin.Value) {
				if (autoLogFace) {
					// autoLogFace limits this to one added component per action instance; Reset
					// sets it back, OnEnter does not.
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
			if (!fbAutoLogin.Value) {
				_function ();
			}
		}

		void _function()
		{
			// When not logged in, only errorEvent fires and the token is not read, so the result
			// variable keeps its previous value.
			if (!Facebook.Unity.FB.IsLoggedIn) {
				if (!FsmEvent.IsNullOrEmpty (errorEvent)) {
					Fsm.Event (errorEvent);
				}
			} else {
				fbResultAccessToken.Value = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;

				if (!FsmEvent.IsNullOrEmpty (successEvent)) {
					Fsm.Event (successEvent);
				}
			}

			// Finish runs on both paths, so OnUpdate stops after a single attempt.
			Finish ();
		}
	}
}
