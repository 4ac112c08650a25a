// Stand-in for Facebook.Unity.AppEventName (Facebook SDK for Unity): names of standard app events.
namespace Facebook.Unity
{
	public static class AppEventName
	{
		public const string AchievedLevel = "fb_mobile_level_achieved";
		public const string CompletedTutorial = "fb_mobile_tutorial_completion";
	}
}
