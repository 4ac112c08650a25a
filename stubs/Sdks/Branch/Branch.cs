// Stand-in for Branch (Branch Unity SDK): the session starts without error; the app was not opened from a link,
// so the callback (next frame) gets an empty universal object and link properties.
using UnityEngine;

public class Branch : MonoBehaviour
{
	public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);

	public static void initSession(BranchCallbackWithBranchUniversalObject callback)
	{
		SdkCallbacks.Next(() => callback(new BranchUniversalObject(), new BranchLinkProperties(), null));
	}
}
