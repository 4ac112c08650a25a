// Stand-in for AppsFlyerTrackerCallbacks (the AppsFlyer Unity plugin's callback script, with the project's added
// static DeepLinkDataReceivied, which BootManager calls with the deep-link values Branch gave): the values go to the log.
using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
	public static void DeepLinkDataReceivied(string departingUser, string teamShareId, string teamInviteCode, string refUserId, string refContext, string refExtra)
	{
		Debug.Log(string.Format("AppsFlyerTrackerCallbacks: deep link fid={0} tid={1} tic={2} ruid={3} rco={4} rex={5}",
			departingUser, teamShareId, teamInviteCode, refUserId, refContext, refExtra));
	}
}
