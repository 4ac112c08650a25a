// Stand-in for DOTween's DG.Tweening.Tween: the base of tweens and sequences. It holds the settings, callbacks and
// playing state, and moves the tween to a time position (loops, yoyo, ease), firing its callbacks in time order.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		public float timeScale = 1f;

		internal object id;
		internal object target;
		internal Sequence parent;
		internal bool active = true;
		internal bool isPlaying = true;
		internal bool isComplete;
		internal bool autoKill = true;
		internal bool isRelative;
		internal bool isIndependentUpdate;
		internal UpdateType updateType = UpdateType.Normal;
		internal float delay;
		internal float delayLeft;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease;
		internal float easeOvershootOrAmplitude = 1.70158f;
		internal float easePeriod;
		internal TweenCallback onStart;
		internal TweenCallback onUpdate;
		internal TweenCallback onStepComplete;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;
		internal bool startedUp;
		internal int loop;
		internal float position;

		// Length of one loop, without delay.
		internal abstract float LoopDuration { get; }

		// Sets the animated values for an eased progress (0..1, plus the loop index for incremental loops).
		internal abstract void ApplyEased(float eased, int loopIndex, bool fire);

		// As in DOTween's safe mode, a tween whose target object was destroyed is killed.
		internal virtual bool TargetDestroyed { get { return target is UnityEngine.Object o && o == null; } }

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : LoopDuration * loops; } }

		public float fullPosition { get { return loop * LoopDuration + position; } }

		// Instance forms of the OnComplete/Kill shortcuts (HorizontalScrollSnap calls them without importing DG.Tweening).
		public Tween OnComplete(TweenCallback action)
		{
			onComplete = action;
			return this;
		}

		public void Kill(bool complete = false)
		{
			if (!active || parent != null)
				return;
			if (complete)
			{
				Finish(false);
				if (!active)
					return;
			}
			Die(true);
		}

		internal virtual void Die(bool fireKill)
		{
			active = false;
			isPlaying = false;
			if (fireKill)
				Fire(onKill);
		}

		// Goes to the end (a tween looping forever ends its current loop), firing OnComplete; the callbacks on the
		// way (inside sequences, OnStart/OnUpdate) only with withCallbacks.
		internal void Finish(bool withCallbacks)
		{
			if (!active || parent != null)
				return;
			if (loops < 0)
				loops = loop + 1;
			delayLeft = 0f;
			Goto(FullDuration, withCallbacks);
			if (active && isComplete)
			{
				isPlaying = false;
				if (autoKill)
					Die(true);
			}
		}

		// One frame of a tween that is not inside a sequence.
		internal void Update(float dt)
		{
			if (delayLeft > 0f)
			{
				delayLeft -= dt;
				if (delayLeft > 0f)
					return;
				dt = -delayLeft;
				delayLeft = 0f;
			}
			Goto(fullPosition + dt, true);
			if (active && isComplete)
			{
				isPlaying = false;
				if (autoKill)
					Die(true);
			}
		}

		// Moves to a position on the whole timeline (all loops); fire = false mutes every callback but a root's last
		// OnStepComplete and OnComplete.
		internal void Goto(float to, bool fire)
		{
			if (!active)
				return;
			if (!startedUp)
			{
				startedUp = true;
				if (fire)
					Fire(onStart);
				if (!active)
					return;
			}
			float dur = LoopDuration;
			int toLoop;
			float toPos;
			if (dur <= 0f)
			{
				toLoop = loops < 0 ? loop + 1 : loops - 1;
				toPos = 0f;
			}
			else
			{
				if (to > FullDuration)
					to = FullDuration;
				if (to < 0f)
					to = 0f;
				toLoop = (int)(to / dur);
				toPos = to - toLoop * dur;
				if (loops >= 0 && toLoop >= loops)
				{
					toLoop = loops - 1;
					toPos = dur;
				}
			}
			if (toLoop < loop || (toLoop == loop && toPos < position))
				isComplete = false;
			while (loop < toLoop)
			{
				Apply(dur, loop, fire);
				if (!active)
					return;
				loop++;
				position = 0f;
				if (fire)
					Fire(onStepComplete);
				if (!active)
					return;
				if (loopType != LoopType.Yoyo)
					Rewind();
			}
			loop = toLoop;
			position = toPos;
			Apply(toPos, loop, fire);
			if (!active)
				return;
			if (fire)
				Fire(onUpdate);
			if (loops >= 0 && loop == loops - 1 && position >= dur && !isComplete)
			{
				isComplete = true;
				if (fire || parent == null)
				{
					Fire(onStepComplete);
					if (active)
						Fire(onComplete);
				}
			}
		}

		void Apply(float time, int loopIndex, bool fire)
		{
			float dur = LoopDuration;
			if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
				time = dur - time;
			float eased = dur > 0f ? EaseCurves.Evaluate(ease, time / dur, easeOvershootOrAmplitude, easePeriod) : 1f;
			ApplyEased(eased, loopIndex, fire);
		}

		// Back to the start of a fresh loop; sequences also rewind what they hold.
		internal virtual void Rewind()
		{
		}

		// Back to the start of the tween, values included, without callbacks.
		internal void Reset()
		{
			loop = 0;
			position = 0f;
			isComplete = false;
			if (startedUp)
				ToStart();
		}

		internal virtual void ToStart()
		{
			Apply(0f, 0, false);
		}

		internal static void Fire(TweenCallback callback)
		{
			if (callback == null)
				return;
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
