using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Added by the actions whose "Auto Login" is on: initializes the SDK if needed and logs the player
	/// in with read permissions.
	/// </summary>
	public class fbAutoLogin : MonoBehaviour
	{
		void Awake ()
		{
			if (!Facebook.Unity.FB.IsInitialized) {
				Facebook.Unity.FB.Init (logIn);
			} else {
				logIn ();
			}
		}

		void logIn ()
		{
			Facebook.Unity.FB.LogInWithReadPermissions (new List<string> () { "public_profile", "user_friends" }, handleResult);
		}

		void handleResult (Facebook.Unity.ILoginResult result)
		{
			if (!string.IsNullOrEmpty (result.Error) || result.Cancelled) {
				Debug.Log ("[fbAutoLogin] Login failed: " + (result.Error ?? "cancelled"));
			}
		}
	}
}
