// Stand-in for Facebook.Unity.FB (Facebook SDK for Unity): initialisation succeeds with nobody logged in; a login
// (which the user asks for) succeeds as a stand-in identity, an id and a name with no friends, whose access token is
// "<id>:<secret>" (the meta server stand-in reads the id from it). Graph API calls answer from that identity
// ("/me", "/me/friends"; "/app/purchases" has none), other calls and payments with an error; app events go to the log.
// Answers come in the next frame, on the player loop's thread.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public sealed class FB
	{
		const string Unavailable = "Facebook is not available";
		public const string UserId = "100000000000001";
		public const string UserName = "Facebook User";

		FB() { }

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		public static string ClientToken { get { return string.Empty; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			SdkCallbacks.Next(() =>
			{
				IsInitialized = true;
				if (onInitComplete != null)
					onInitComplete();
			});
		}

		public static void ActivateApp()
		{
			Debug.Log("FB.ActivateApp");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			AccessToken.CurrentAccessToken = new AccessToken(UserId + ":" + System.Guid.NewGuid().ToString("N"), UserId);
			Answer(callback, new FacebookResult(false, null, "{\"user_id\":\"" + UserId + "\"}", AccessToken.CurrentAccessToken));
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			string path = query.Split('?')[0].Trim('/');
			string answer = null;
			if (path == "me")
				answer = "{\"id\":\"" + UserId + "\",\"name\":\"" + UserName + "\"}";
			else if (path == "me/friends" || path == "app/purchases")
				answer = "{\"data\":[]}";
			Answer(callback, IsLoggedIn && answer != null ? new FacebookResult(false, null, answer) : new FacebookResult(false, Unavailable, null));
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("FB.LogAppEvent " + logEvent + " " + valueToSum + Describe(parameters));
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("FB.LogPurchase " + logPurchase + " " + currency + Describe(parameters));
		}

		static string Describe(Dictionary<string, object> parameters)
		{
			if (parameters == null)
				return "";
			var parts = new List<string>();
			foreach (var pair in parameters)
				parts.Add(pair.Key + "=" + pair.Value);
			return " {" + string.Join(", ", parts) + "}";
		}

		static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
		{
			if (callback != null)
				SdkCallbacks.Next(() => callback(result));
		}

		public sealed class Canvas
		{
			Canvas() { }

			public static void PayWithProductId(string productId, string action = "purchaseiap", int? quantity = null, int? quantityMin = null,
				int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null,
				FacebookDelegate<IPayResult> callback = null)
			{
				Answer(callback, new FacebookResult(true, Unavailable, null));
			}
		}
	}
}
