/*
 * Logs one UnlockedAchievement app event to Facebook, with the title input as its description
 * parameter, but only when the SDK is initialized and logged in. It then writes an analytics page
 * address into a result variable, fires successEvent and finishes, all within OnEnter. Otherwise
 * it fires errorEvent and finishes.
 */
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook")]
	[Tooltip ("Facebook AppEvent")]
	public class fbAppEvent : FsmStateAction
	{
		public FsmString fbAppEventTitle;

		#region Results
		[ActionSection ("Results")]

		[UIHint (UIHint.Variable)]
		public FsmString fbResultGameAnalytics;

		#endregion
		#region Events
		[ActionSection("Events")]

		public FsmEvent successEvent;
		public FsmEvent errorEvent;
		#endregion
		#region Help
		[UIHint (UIHint.TextArea)]
		public string InviteDes = "Add events to your app to look at the analysis, evaluate advertising effectiveness and create objects for ad targeting";
		#endregion

		public override void OnEnter()
		{
			if (!Facebook.Unity.FB.IsInitialized || !Facebook.Unity.FB.IsLoggedIn) {
				if (!FsmEvent.IsNullOrEmpty (errorEvent)) {
					Fsm.Event (errorEvent);
				}
			} else {
				Facebook.Unity.FB.LogAppEvent (
					Facebook.Unity.AppEventName.UnlockedAchievement,
					parameters: new Dictionary<string, object>() {
						{ Facebook.Unity.AppEventParameterName.Description , fbAppEventTitle.Value }
					}
				);

				// The address is a fixed prefix followed by FB.AppId.
				fbResultGameAnalytics.Value = "https://www.facebook.com/analytics/" + Facebook.Unity.FB.AppId;

				if (!FsmEvent.IsNullOrEmpty (successEvent)) {
					Fsm.Event (successEvent);
				} 
			}
			Finish ();
		}
	}
}
