// Stand-in for UnityEngine.RuntimeAnimatorController: an Animator's state machine asset.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}
}
