// Part of the DOTween stand-in: one entry of a Sequence's timeline, a nested tween or a callback at a time.
namespace DG.Tweening
{
	internal class SequenceItem
	{
		internal float time;
		internal Tween tween;
		internal TweenCallback callback;

		internal float End { get { return tween == null ? time : time + tween.delay + tween.FullDuration; } }
	}
}
