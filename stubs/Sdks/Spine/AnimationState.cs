// Stand-in for Spine.AnimationState (spine-csharp runtime): holds the animation set or queued on each track and
// advances their time; Complete fires each time an animation reaches its end (every loop for looping ones).
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		public event TrackEntryDelegate Complete;

		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var entry = new TrackEntry(trackIndex, new Animation(animationName, 1f), loop, 0f);
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			tracks[trackIndex] = entry;
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
			{
				TrackEntry first = SetAnimation(trackIndex, animationName, loop);
				first.Delay = delay;
				return first;
			}
			while (last.next != null)
				last = last.next;
			var entry = new TrackEntry(trackIndex, new Animation(animationName, 1f), loop, delay <= 0f ? last.Animation.Duration + delay : delay);
			last.next = entry;
			return entry;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public void ClearTracks()
		{
			tracks.Clear();
		}

		public void Update(float delta)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry entry = tracks[i];
				if (entry == null)
					continue;
				float before = entry.TrackTime;
				entry.TrackTime += delta;
				float duration = entry.Animation.Duration;
				if (duration > 0f && (entry.Loop ? (int)(entry.TrackTime / duration) > (int)(before / duration) : !entry.completed && entry.TrackTime >= duration))
				{
					entry.completed = true;
					if (Complete != null)
						Complete(entry);
				}
				if (tracks[i] == entry && entry.next != null && entry.TrackTime >= entry.next.Delay)
					tracks[i] = entry.next;
			}
		}
	}
}
