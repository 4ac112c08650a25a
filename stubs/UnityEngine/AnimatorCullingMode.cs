// Stand-in for UnityEngine.AnimatorCullingMode: when an off-screen Animator updates.
namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
}
