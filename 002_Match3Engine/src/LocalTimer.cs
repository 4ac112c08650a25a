/*
 * Countdown timer that runs against a wall-clock target time or, while paused, holds the remaining
 * milliseconds in msLeft. A negative msLeft means the timer is not paused.
 */
using System;

namespace Match3Engine
{
	public class LocalTimer : IGameTimer
	{
		private DateTime targetTime;

		/// <summary>
		/// -1 is the not-paused sentinel, which Resume restores after restarting.
		/// </summary>
		private float msLeft = -1f;

		public float RemainingTime()
		{
			if (msLeft > 0f)
			{
				return msLeft / 1000f;
			}
			if (targetTime == default(DateTime))
			{
				return 0f;
			}
			DateTime now = DateTime.Now;
			float secondsLeft = (float)targetTime.Subtract(now).TotalSeconds;
			if (secondsLeft > 0f)
			{
				return secondsLeft;
			}
			return 0f;
		}

		public void Add(float duration)
		{
			if (msLeft > 0f)
			{
				msLeft += duration * 1000f;
			}
			else
			{
				targetTime = targetTime.Add(TimeSpan.FromSeconds(duration));
			}
		}

		public void Pause()
		{
			if (!(msLeft > 0f))
			{
				msLeft = (float)targetTime.Subtract(DateTime.Now).TotalMilliseconds;
			}
		}

		public void Resume()
		{
			if (!(msLeft < 0f))
			{
				Start(msLeft / 1000f);
				msLeft = -1f;
			}
		}

		public void Dispose()
		{
		}

		public void Stop()
		{
			targetTime = default(DateTime);
		}

		/// <summary>
		/// The default of -1 puts the target in the past, so RemainingTime reports 0.
		/// </summary>
		public void Start(float duration = -1f)
		{
			targetTime = DateTime.Now.Add(TimeSpan.FromSeconds(duration));
		}
	}
}
