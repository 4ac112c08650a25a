// Stand-in for GameAnalyticsSDK.GameAnalytics (GameAnalytics Unity SDK): initialisation succeeds, events go to the log.
using UnityEngine;

namespace GameAnalyticsSDK
{
	public class GameAnalytics : MonoBehaviour
	{
		public static void Initialize()
		{
			Debug.Log("GameAnalytics: initialized");
		}

		public static void NewDesignEvent(string eventName)
		{
			Debug.Log("GameAnalytics: design event " + eventName);
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
		{
			Debug.Log("GameAnalytics: progression event " + progressionStatus + " " + progression01);
		}

		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
		{
			Debug.Log(string.Format("GameAnalytics: business event {0} {1} {2} {3} {4}", currency, amount, itemType, itemId, cartType));
		}
	}
}
