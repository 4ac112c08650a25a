// Stand-in for UnityEngine.YieldInstruction: base of the values a coroutine yields to wait.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
