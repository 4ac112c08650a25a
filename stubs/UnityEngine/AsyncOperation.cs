// Stand-in for UnityEngine.AsyncOperation: a background load; here it finishes on the frame after it starts
// (a scene activation waits for allowSceneActivation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		static readonly List<AsyncOperation> running = new List<AsyncOperation>();
		internal Action onActivate;
		internal int startFrame = Time.frameCount;
		bool activated;

		internal AsyncOperation() { running.Add(this); }

		internal static void Clear() { running.Clear(); }

		// Called each frame by the PlayerLoop stand-in so that operations complete without being polled.
		internal static void PollAll()
		{
			foreach (AsyncOperation op in running.ToArray())
				if (op.isDone)
					running.Remove(op);
		}

		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		public event Action<AsyncOperation> completed;

		public float progress { get { return isDone ? 1f : Time.frameCount > startFrame ? 0.9f : 0f; } }
		public bool isDone
		{
			get
			{
				if (!activated && Time.frameCount > startFrame && allowSceneActivation)
				{
					activated = true;
					onActivate?.Invoke();
					completed?.Invoke(this);
				}
				return activated;
			}
		}
	}
}
