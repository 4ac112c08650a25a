// Stand-in for UnityEngine.WaitForSecondsRealtime: a coroutine waits this many unscaled seconds.
namespace UnityEngine
{
	public class WaitForSecondsRealtime : YieldInstruction
	{
		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time) { waitTime = time; }
	}
}
