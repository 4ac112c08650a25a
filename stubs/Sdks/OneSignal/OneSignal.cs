// Stand-in for OneSignal (OneSignal Unity SDK): tags go to the log.
using UnityEngine;

public class OneSignal : MonoBehaviour
{
	public static void SendTag(string tagName, string tagValue)
	{
		Debug.Log("OneSignal: tag " + tagName + "=" + tagValue);
	}
}
