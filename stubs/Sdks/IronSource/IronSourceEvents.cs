// Stand-in for IronSourceEvents (ironSource Mediation SDK for Unity): the rewarded video's events.
using System;

public static class IronSourceEvents
{
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;

	internal static void RewardedVideoAdRewarded(IronSourcePlacement placement)
	{
		onRewardedVideoAdRewardedEvent?.Invoke(placement);
	}

	internal static void RewardedVideoAdClosed()
	{
		onRewardedVideoAdClosedEvent?.Invoke();
	}
}
