// Stand-in for GameAnalyticsSDK.GAProgressionStatus (GameAnalytics Unity SDK): the step of a progression event.
namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus
	{
		Undefined,
		Start,
		Complete,
		Fail
	}
}
