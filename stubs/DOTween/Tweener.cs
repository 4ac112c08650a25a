// Stand-in for DOTween's DG.Tweening.Tweener: a tween of one value. At its first step it reads the start value
// (through the plugin given by its maker) and then sets the value for each eased progress.
using System;

namespace DG.Tweening
{
	public abstract class Tweener : Tween
	{
		readonly float duration;
		readonly Func<bool, Action<float>> plugin;
		readonly UnityEngine.Object link;
		Action<float> setter;

		// plugin: given "relative", reads the start value and returns the setter of an eased progress.
		internal Tweener(float duration, Func<bool, Action<float>> plugin, object target)
		{
			this.duration = duration;
			this.plugin = plugin;
			this.target = target;
			link = target as UnityEngine.Object;
		}

		internal override float LoopDuration { get { return duration; } }

		internal override void ApplyEased(float eased, int loopIndex, bool fire)
		{
			if ((object)link != null && link == null)
			{
				// Its object was destroyed: a tween on its own stops there, inside a sequence it is skipped.
				if (parent == null)
					Die(false);
				return;
			}
			if (setter == null)
				setter = plugin(isRelative);
			setter(loopType == LoopType.Incremental ? loopIndex + eased : eased);
		}

		public new Tweener OnComplete(TweenCallback action)
		{
			onComplete = action;
			return this;
		}
	}
}
