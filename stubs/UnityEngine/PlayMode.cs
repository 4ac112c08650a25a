// Stand-in for UnityEngine.PlayMode: whether Animation.Play stops other clips.
namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
}
