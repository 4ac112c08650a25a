/*
 * Holds a single callback, onDoneCallback, and no other data.
 */
using System;

namespace Match3Engine
{
	public class TimeupResponse
	{
		public Action onDoneCallback;
		
		public TimeupResponse ()
		{}
	}
}
