// Stand-in for UnityEngine.AnimationClip: an animation asset.
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
	}
}
