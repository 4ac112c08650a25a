// Stand-in for UnityEngine.AnimationState: playback settings of one clip of an Animation.
namespace UnityEngine
{
	public sealed class AnimationState
	{
		public string name { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get; set; }
		public float length { get; set; }
		public float weight { get; set; } = 1f;
		public bool enabled { get; set; }
	}
}
