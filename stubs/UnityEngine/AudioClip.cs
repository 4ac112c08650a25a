// Stand-in for UnityEngine.AudioClip: a blank sound clip.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get { return 0f; } }
	}
}
