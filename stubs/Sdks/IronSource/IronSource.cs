// Stand-in for IronSource (ironSource Mediation SDK for Unity, IronSource.Agent): the rewarded video ad unit. A
// rewarded video is always loaded; showing one reports it watched to the end in the next frame (rewarded, then
// closed) through IronSourceEvents, and the next one is loaded at once.
using UnityEngine;

public class IronSource
{
	public static IronSource Agent { get; } = new IronSource();

	IronSource() { }

	public void setUserId(string userId)
	{
		Debug.Log("IronSource.setUserId " + userId);
	}

	public bool isRewardedVideoAvailable()
	{
		return true;
	}

	public void showRewardedVideo(string placementName)
	{
		SdkCallbacks.Next(() =>
		{
			IronSourceEvents.RewardedVideoAdRewarded(new IronSourcePlacement(placementName));
			IronSourceEvents.RewardedVideoAdClosed();
		});
	}
}
