using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Loads the friends of apiFriend for the app-request actions and backs their friend picker
	/// dialog: the dialog picks or unpicks friends and confirms, which fills listID and sets
	/// selectFinish.
	/// </summary>
	public class fbCustomFriend : MonoBehaviour
	{
		public class Friend
		{
			public string id;
			public string name;
			public bool picked;
		}

		public string apiFriend;
		public GameObject objCustomDialog;
		public List<Friend> friends = new List<Friend> ();
		public bool loadFinish;
		public bool selectFinish;
		public string[] listID = new string[0];

		/// <summary>Makes the dialog, hidden, and loads the friend list.</summary>
		public void start ()
		{
			objCustomDialog = new GameObject ("fbCustomFriendDialog");
			objCustomDialog.SetActive (false);
			Facebook.Unity.FB.API (apiFriend, Facebook.Unity.HttpMethod.GET, handleResult);
		}

		void handleResult (Facebook.Unity.IGraphResult result)
		{
			if (!string.IsNullOrEmpty (result.Error)) {
				Debug.Log ("[fbCustomFriend] Loading " + apiFriend + " failed: " + result.Error);
			} else {
				var json = Facebook.MiniJSON.Json.Deserialize (result.RawResult) as Dictionary<string, object>;
				foreach (Dictionary<string, object> friend in (List<object>)json ["data"]) {
					friends.Add (new Friend () { id = friend ["id"].ToString (), name = friend ["name"].ToString () });
				}
			}
			loadFinish = true;
		}

		public void pickFriend (int index, bool picked)
		{
			friends [index].picked = picked;
		}

		/// <summary>Ends the selection with the picked friends' ids and hides the dialog.</summary>
		public void confirm ()
		{
			listID = friends.FindAll (friend => friend.picked).ConvertAll (friend => friend.id).ToArray ();
			selectFinish = true;
			objCustomDialog.SetActive (false);
		}
	}
}
