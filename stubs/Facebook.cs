// Stand-in for the Facebook SDK for Unity and its servers: only the members that the actions,
// fbAutoLogin and fbCustomFriend call. The servers' side is one account file, facebook-account.json
// beside this file (or the file that FACEBOOK_ACCOUNT names): the app id, the player's access token,
// the data of each Graph path, and an optional deferred app link. Every answer is made from the call
// and that file, and every call is written to the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate ();

	public delegate void FacebookDelegate<T> (T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IAppInviteResult : IResult { }
	public interface IAppLinkResult : IResult { }

	class Result : ILoginResult, IGraphResult, IAppRequestResult, IAppInviteResult, IAppLinkResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }

		public static Result Of (Dictionary<string, object> answer)
		{
			return new Result { RawResult = JsonSerializer.Serialize (answer) };
		}
	}

	public enum HttpMethod
	{
		/// <summary>
		/// Only GET here; the SDK's HttpMethod also has POST and DELETE.
		/// </summary>
		GET
	}

	public class AccessToken
	{
		public string TokenString;

		public static AccessToken CurrentAccessToken { get; internal set; }
	}

	public static class AppEventName
	{
		public const string UnlockedAchievement = "fb_mobile_achievement_unlocked";
	}

	public static class AppEventParameterName
	{
		public const string Description = "fb_description";
	}

	public static class FB
	{
		static int lastRequestId;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static string AppId { get { return Account ("appId").GetString (); } }

		static JsonElement Account (string key)
		{
			string path = Environment.GetEnvironmentVariable ("FACEBOOK_ACCOUNT");
			if (string.IsNullOrEmpty (path)) {
				path = Path.Combine (AppContext.BaseDirectory, "facebook-account.json");
			}
			JsonElement value;
			JsonDocument.Parse (File.ReadAllText (path)).RootElement.TryGetProperty (key, out value);
			return value;
		}

		/// <summary>
		/// Sets IsInitialized and calls onInitComplete before returning, whereas the SDK finishes
		/// initializing asynchronously.
		/// </summary>
		public static void Init (InitDelegate onInitComplete)
		{
			Debug.Log ("[FB] Init");
			IsInitialized = true;
			onInitComplete ();
		}

		/// <summary>
		/// Answers at once from the account file's accessToken, with no login dialog and no check
		/// of the permissions, unlike the SDK; a missing or non-string token gives an error result,
		/// not a cancel.
		/// </summary>
		public static void LogInWithReadPermissions (IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Debug.Log ("[FB] LogInWithReadPermissions " + string.Join (",", permissions));
			JsonElement account = Account ("accessToken");
			string token = account.ValueKind == JsonValueKind.String ? account.GetString () : "";
			if (token == "") {
				callback (new Result { Error = "The account has no access token." });
				return;
			}
			AccessToken.CurrentAccessToken = new AccessToken { TokenString = token };
			callback (Result.Of (new Dictionary<string, object> { { "access_token", token }, { "permissions", permissions } }));
		}

		public static void LogOut ()
		{
			Debug.Log ("[FB] LogOut");
			AccessToken.CurrentAccessToken = null;
		}

		public static void API (string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Debug.Log ("[FB] API " + method + " " + query);
			JsonElement graph = Account ("graph"), data;
			if (graph.ValueKind == JsonValueKind.Object && graph.TryGetProperty (query, out data)) {
				callback (new Result { RawResult = data.GetRawText () });
			} else {
				callback (new Result { Error = "Unknown path: " + query });
			}
		}

		/// <summary>
		/// The SDK shows its request dialog even when to is null; this stub treats an empty
		/// recipient list as the player closing it, and otherwise succeeds with the next request
		/// number while ignoring filters, excludeIds and maxRecipients.
		/// </summary>
		public static void AppRequest (string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			string recipients = to == null ? "" : string.Join (",", to);
			Debug.Log ("[FB] AppRequest message=" + message + " to=" + recipients + " maxRecipients=" + maxRecipients + " data=" + data + " title=" + title);
			if (recipients == "") {
				// With nobody to send to, the player closes the request dialog.
				callback (new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" });
				return;
			}
			lastRequestId++;
			callback (Result.Of (new Dictionary<string, object> { { "request", lastRequestId.ToString () }, { "to", recipients } }));
		}

		public static void LogAppEvent (string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log ("[FB] LogAppEvent " + logEvent + " " + JsonSerializer.Serialize (parameters));
		}

		public static class Mobile
		{
			public static void AppInvite (Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
			{
				Debug.Log ("[FB] AppInvite " + appLinkUrl + " " + previewImageUrl);
				callback (Result.Of (new Dictionary<string, object> { { "app_link_url", appLinkUrl.ToString () }, { "preview_image_url", previewImageUrl == null ? null : previewImageUrl.ToString () } }));
			}

			public static void FetchDeferredAppLinkData (FacebookDelegate<IAppLinkResult> callback)
			{
				Debug.Log ("[FB] FetchDeferredAppLinkData");
				JsonElement link = Account ("deferredAppLink");
				callback (link.ValueKind == JsonValueKind.String ? Result.Of (new Dictionary<string, object> { { "url", link.GetString () } }) : new Result { RawResult = "" });
			}
		}
	}
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;; null for text that is not JSON.</summary>
		public static object Deserialize (string json)
		{
			try {
				using (JsonDocument document = JsonDocument.Parse (json)) {
					return Convert (document.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static object Convert (JsonElement element)
		{
			switch (element.ValueKind) {
			case JsonValueKind.Object:
				var dictionary = new Dictionary<string, object> ();
				foreach (JsonProperty property in element.EnumerateObject ()) {
					dictionary [property.Name] = Convert (property.Value);
				}
				return dictionary;
			case JsonValueKind.Array:
				var list = new List<object> ();
				foreach (JsonElement item in element.EnumerateArray ()) {
					list.Add (Convert (item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString ();
			case JsonValueKind.Number:
				long whole;
				return element.TryGetInt64 (out whole) ? (object)whole : element.GetDouble ();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}
}
