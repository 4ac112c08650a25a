// Stand-in for DOTween's DG.Tweening.Sequence: a timeline of nested tweens and callbacks that it owns and plays.
// Moving forward, everything between the old and the new time happens in time order (a tween inside is stepped to
// each callback time and each tween end on the way, callbacks at the same time fire in the order they were added).
using System.Collections.Generic;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		readonly List<SequenceItem> items = new List<SequenceItem>();
		float duration;
		float lastStart;
		float seqPos = -1f;

		internal Sequence()
		{
			ease = Ease.Linear;
		}

		internal override float LoopDuration { get { return duration; } }

		internal void DoInsert(float time, Tween tween)
		{
			if (tween == null || !tween.active || tween.parent != null || tween == this)
				return;
			tween.parent = this;
			tween.isPlaying = false;
			if (tween.loops < 0)
				tween.loops = 1;
			var item = new SequenceItem { time = time, tween = tween };
			items.Add(item);
			lastStart = time;
			if (item.End > duration)
				duration = item.End;
		}

		internal void DoInsertCallback(float time, TweenCallback callback)
		{
			items.Add(new SequenceItem { time = time, callback = callback });
			lastStart = time;
			if (time > duration)
				duration = time;
		}

		internal void DoAppendInterval(float interval)
		{
			lastStart = duration;
			duration += interval;
		}

		// A sequence goes too when a tween of it that is under way has lost its object.
		internal override bool TargetDestroyed
		{
			get { return base.TargetDestroyed || items.Exists(i => i.tween != null && i.tween.startedUp && !i.tween.isComplete && i.tween.TargetDestroyed); }
		}

		internal float SeqDuration { get { return duration; } }

		internal float LastStart { get { return lastStart; } }

		internal override void ApplyEased(float eased, int loopIndex, bool fire)
		{
			float to = eased * duration;
			float from = seqPos;
			if (to == from)
				return;
			if (to < from)
			{
				for (int i = items.Count - 1; i >= 0; i--)
				{
					Tween t = items[i].tween;
					if (t == null || !t.startedUp)
						continue;
					float local = to - items[i].time - t.delay;
					if (local > t.FullDuration)
						local = t.FullDuration;
					if (local <= 0f)
						t.Reset();
					else if (local != t.fullPosition)
						t.Goto(local, fire);
				}
				seqPos = to;
				return;
			}
			var marks = new List<float>();
			foreach (SequenceItem item in items)
			{
				float at = item.tween == null ? item.time : item.End;
				if (at > from && at < to)
					marks.Add(at);
			}
			marks.Add(to);
			marks.Sort();
			float prev = from;
			foreach (float mark in marks)
			{
				if (mark <= prev)
					continue;
				for (int i = 0; i < items.Count; i++)
				{
					SequenceItem item = items[i];
					if (item.tween == null)
					{
						if (fire && item.time > prev && item.time <= mark)
							Fire(item.callback);
					}
					else
						Step(item, mark, fire);
					if (!active)
						return;
				}
				prev = mark;
				seqPos = mark;
			}
		}

		static void Step(SequenceItem item, float time, bool fire)
		{
			Tween t = item.tween;
			float local = time - item.time - t.delay;
			if (local < 0f)
				return;
			if (local > t.FullDuration)
				local = t.FullDuration;
			if (t.isComplete && local >= t.FullDuration)
				return;
			if (t.startedUp && !t.isComplete && local > 0f && local == t.fullPosition)
				return;
			t.Goto(local, fire);
		}

		internal override void Rewind()
		{
			for (int i = items.Count - 1; i >= 0; i--)
				items[i].tween?.Reset();
			seqPos = -1f;
		}

		internal override void ToStart()
		{
			Rewind();
		}

		internal override void Die(bool fireKill)
		{
			foreach (SequenceItem item in items)
				if (item.tween != null)
				{
					item.tween.active = false;
					item.tween.isPlaying = false;
				}
			base.Die(fireKill);
		}

		public new Sequence OnComplete(TweenCallback action)
		{
			onComplete = action;
			return this;
		}
	}
}
