// Stand-in for UnityEngine.Logger: Debug.unityLogger, which can be switched off.
namespace UnityEngine
{
	public class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
		public void Log(object message) { if (logEnabled) Debug.Log(message); }
	}
}
