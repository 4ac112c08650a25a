// Stand-in for UnityEngine.Application: a Linux player; URLs opened are logged, Quit flags the host.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		static string dataFolder;

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static string version { get; set; } = "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static string persistentDataPath
		{
			get
			{
				if (dataFolder == null)
				{
					dataFolder = Path.Combine(Path.GetTempPath(), "unity-player-" + Environment.ProcessId);
					Directory.CreateDirectory(dataFolder);
				}
				return dataFolder;
			}
		}
		// Set once Quit() is called; the host decides what to do with it.
		public static bool QuitRequested { get; internal set; }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			QuitRequested = true;
			PlayerLoop.SendToAll("OnApplicationQuit");
		}
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) { return false; }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}
}
