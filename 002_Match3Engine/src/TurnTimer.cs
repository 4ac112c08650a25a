using System;
using System.Diagnostics;

namespace Match3Engine
{
	/// <summary>
	/// Countdown turn timer backed by a Stopwatch. Callers pass seconds, but values are stored in
	/// milliseconds. Start fixes both the ceiling and the current budget, and Pause and Resume stop
	/// and restart the stopwatch without resetting it.
	/// </summary>
	public class TurnTimer:IGameTimer
	{	
		private float maxDuration;
		private float timerDuration;
		private Stopwatch innerTimer = new Stopwatch ();
		
		public TurnTimer ()
		{}
		
		public void Start (float duration)
		{
			//Our functions receive duration in seconds, so that (>1sec)/(1000ms) works
			float durationInMs = duration * 1000;
			
			maxDuration = timerDuration = durationInMs;
			
			innerTimer.Reset ();
			innerTimer.Start ();
		}
		
		public void Stop ()
		{				
			innerTimer.Stop ();		
		}
		
		public void Dispose ()
		{
			Stop ();
		}
		
		public void Add (float timeToAdd)
		{
			//Our functions receive duration in seconds, so that (>1sec)/(1000ms) works
			float durationInMs = timeToAdd * 1000;
			
			// This is the time already used up. Added time is capped to it, so the remaining time
			// never exceeds the starting total. Example: start 10 s, 4 s elapsed, Add(5) adds only
			// 4000 ms, bringing the remaining time back to 10 s.
			float availableTime = maxDuration - RemainingTime () * 1000;
			timerDuration += Math.Min (durationInMs, availableTime);
		}
		
		public void Pause ()
		{
			Stop ();
		}
		
		public void Resume ()
		{
			if (innerTimer.IsRunning)
				return;
	
			innerTimer.Start ();
		}
		
		public float RemainingTime ()
		{
			// Clamped at zero, so an overrun reports 0 rather than a negative value.
			return Math.Max (timerDuration - (float)innerTimer.ElapsedMilliseconds, 0) / 1000;
		}
		
	}
}
