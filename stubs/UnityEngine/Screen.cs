// Stand-in for UnityEngine.Screen: a fixed 1080x1920 portrait screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
	}
}
