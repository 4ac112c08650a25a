// Stand-in for DOTween's DG.Tweening.TweenExtensions: control and queries on a tween (Kill is a Tween method here).
namespace DG.Tweening
{
	public static class TweenExtensions
	{
		public static void Complete(this Tween t, bool withCallbacks = false)
		{
			t.Finish(withCallbacks);
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (t.active && t.parent == null)
				t.isPlaying = false;
			return t;
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (t.active && t.parent == null && !t.isComplete)
				t.isPlaying = true;
			return t;
		}

		public static bool IsComplete(this Tween t)
		{
			return t.isComplete;
		}

		public static float Duration(this Tween t, bool includeLoops = true)
		{
			return includeLoops ? t.FullDuration : t.LoopDuration;
		}

		public static float Elapsed(this Tween t, bool includeLoops = true)
		{
			return includeLoops ? t.fullPosition : t.position;
		}
	}
}
