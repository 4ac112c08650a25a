// Stand-in for UnityEngine.ILogger: the interface of Debug.unityLogger.
namespace UnityEngine
{
	public interface ILogger
	{
		bool logEnabled { get; set; }
		void Log(object message);
	}
}
