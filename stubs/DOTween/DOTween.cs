// Stand-in for DOTween's static DG.Tweening.DOTween: creates tweens and sequences, keeps the live ones and steps them
// each frame from a hidden driver object, and controls them by id or target.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();
		static TweenRunner runner;

		public static DG.Tweening.Sequence Sequence()
		{
			var sequence = new DG.Tweening.Sequence();
			Add(sequence);
			return sequence;
		}

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Make<float, float, FloatOptions>(null, duration, relative =>
			{
				float start = getter();
				float end = relative ? start + endValue : endValue;
				return p => setter(start + (end - start) * p);
			});
		}

		public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return Make<int, int, NoOptions>(null, duration, relative =>
			{
				int start = getter();
				int end = relative ? start + endValue : endValue;
				return p => setter((int)Math.Round(start + (end - start) * (double)p));
			});
		}

		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			return Make<float, float, FloatOptions>(null, duration, relative =>
			{
				float end = relative ? startValue + endValue : endValue;
				return p => setter(startValue + (end - startValue) * p);
			});
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			int count = 0;
			foreach (Tween t in Matching(targetOrId))
			{
				t.Kill(complete);
				count++;
			}
			return count;
		}

		public static int KillAll(bool complete, params object[] idsOrTargetsToExclude)
		{
			int count = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || t.parent != null || Array.Exists(idsOrTargetsToExclude ?? new object[0], o => Matches(t, o)))
					continue;
				t.Kill(complete);
				count++;
			}
			return count;
		}

		public static int Complete(object targetOrId, bool withCallbacks = false)
		{
			int count = 0;
			foreach (Tween t in Matching(targetOrId))
				if (!t.isComplete)
				{
					t.Finish(withCallbacks);
					count++;
				}
			return count;
		}

		public static int Play(object targetOrId)
		{
			int count = 0;
			foreach (Tween t in Matching(targetOrId))
				if (!t.isPlaying && !t.isComplete)
				{
					t.isPlaying = true;
					count++;
				}
			return count;
		}

		public static int Pause(object targetOrId)
		{
			int count = 0;
			foreach (Tween t in Matching(targetOrId))
				if (t.isPlaying)
				{
					t.isPlaying = false;
					count++;
				}
			return count;
		}

		public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
		{
			foreach (Tween t in Matching(targetOrId))
				if (!t.isComplete && (!alsoCheckIfIsPlaying || t.isPlaying))
					return true;
			return false;
		}

		public static List<Tween> TweensByTarget(object target, bool playingOnly = false, List<Tween> fillableList = null)
		{
			List<Tween> found = fillableList ?? new List<Tween>();
			foreach (Tween t in tweens)
				if (t.active && t.parent == null && ReferenceEquals(t.target, target) && (!playingOnly || t.isPlaying))
					found.Add(t);
			return found.Count > 0 ? found : null;
		}

		public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
		{
			if (tweens.Capacity < tweenersCapacity + sequencesCapacity)
				tweens.Capacity = tweenersCapacity + sequencesCapacity;
		}

		internal static TweenerCore<T1, T2, TPlugOptions> Make<T1, T2, TPlugOptions>(object target, float duration, Func<bool, Action<float>> plugin) where TPlugOptions : struct
		{
			var tweener = new TweenerCore<T1, T2, TPlugOptions>(duration, plugin, target);
			Add(tweener);
			return tweener;
		}

		// Every new tween starts playing; the driver object is made on the first one and again after it was destroyed.
		static void Add(Tween tween)
		{
			if (runner == null)
			{
				tweens.Clear();
				var go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<TweenRunner>();
			}
			tweens.Add(tween);
		}

		internal static void Step(UpdateType updateType, float deltaTime, float unscaledDeltaTime)
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || t.parent != null || !t.isPlaying || t.updateType != updateType)
					continue;
				if (t.TargetDestroyed)
				{
					t.Die(false);
					continue;
				}
				try
				{
					t.Update((t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * t.timeScale);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					t.Die(false);
				}
			}
			tweens.RemoveAll(t => !t.active || t.parent != null);
		}

		// The driver was destroyed (as between tests): its tweens go with it.
		internal static void RunnerDestroyed(TweenRunner destroyed)
		{
			if (!ReferenceEquals(runner, destroyed))
				return;
			runner = null;
			tweens.Clear();
		}

		static List<Tween> Matching(object targetOrId)
		{
			var found = new List<Tween>();
			if (targetOrId != null)
				foreach (Tween t in tweens)
					if (t.active && t.parent == null && Matches(t, targetOrId))
						found.Add(t);
			return found;
		}

		static bool Matches(Tween t, object targetOrId)
		{
			return ReferenceEquals(t.target, targetOrId) || (t.id != null && t.id.Equals(targetOrId));
		}
	}
}
