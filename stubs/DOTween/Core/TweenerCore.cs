// Stand-in for DOTween's DG.Tweening.Core.TweenerCore<T1, T2, TPlugOptions>: the concrete tweener that the shortcuts
// and DOTween.To return; T1 is the animated type, T2 the type of the end value, TPlugOptions names the kind of plugin.
using System;

namespace DG.Tweening.Core
{
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		internal TweenerCore(float duration, Func<bool, Action<float>> plugin, object target) : base(duration, plugin, target)
		{
		}

		public new TweenerCore<T1, T2, TPlugOptions> OnComplete(TweenCallback action)
		{
			onComplete = action;
			return this;
		}
	}
}
