// Stand-in for AppsFlyer (AppsFlyer Unity plugin): initialisation succeeds, tracked events go to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppsFlyer : MonoBehaviour
{
	public static void setAppsFlyerKey(string key)
	{
		Debug.Log("AppsFlyer: key set");
	}

	public static void setAppID(string appleAppId)
	{
		Debug.Log("AppsFlyer: app id " + appleAppId);
	}

	public static void init(string key, string callbackObject)
	{
		Debug.Log("AppsFlyer: initialized, callbacks to " + callbackObject);
	}

	public static void setCustomerUserID(string id)
	{
		Debug.Log("AppsFlyer: customer user id " + id);
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Debug.Log("AppsFlyer: event " + eventName + " {" + string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value)) + "}");
	}
}
