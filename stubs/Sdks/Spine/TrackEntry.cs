// Stand-in for Spine.TrackEntry (spine-csharp runtime): an animation playing (or queued) on a track.
namespace Spine
{
	public class TrackEntry
	{
		internal TrackEntry next;
		internal bool completed;

		internal TrackEntry(int trackIndex, Animation animation, bool loop, float delay)
		{
			TrackIndex = trackIndex;
			Animation = animation;
			Loop = loop;
			Delay = delay;
		}

		public int TrackIndex { get; private set; }
		public Animation Animation { get; private set; }
		public bool Loop { get; set; }
		public float Delay { get; set; }
		public float TrackTime { get; set; }

		public override string ToString()
		{
			return Animation.Name;
		}
	}
}
