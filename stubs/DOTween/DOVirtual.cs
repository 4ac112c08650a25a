// Stand-in for DOTween's DG.Tweening.DOVirtual: a tweened float handed to a callback, and a delayed call.
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public static class DOVirtual
	{
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			return DOTween.Make<float, float, FloatOptions>(null, duration, relative =>
			{
				float end = relative ? from + to : to;
				return p => onVirtualUpdate(from + (end - from) * p);
			});
		}

		// A sequence holding only the wait; the call runs at the end of each loop (so OnComplete stays free).
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			Sequence sequence = DOTween.Sequence();
			sequence.DoAppendInterval(delay);
			sequence.onStepComplete = callback;
			sequence.isIndependentUpdate = ignoreTimeScale;
			return sequence;
		}
	}
}
