// Stand-in for UnityEngine.SystemInfo: facts about the device this runs on.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return "Linux PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceUniqueIdentifier { get { return "linux-" + Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return 4096; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}
}
