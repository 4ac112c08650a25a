// Part of the Unity stand-in (no Unity counterpart): runs coroutines and Invoke/InvokeRepeating calls
// on the PlayerLoop's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	internal static class Scheduler
	{
		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invocations = new List<Invocation>();

		internal static void Clear()
		{
			coroutines.Clear();
			invocations.Clear();
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, root = routine };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		// Runs the coroutine until its next wait.
		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
						Finish(co);
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.yieldFrame = Time.frameCount;
				co.endOfFrame = y is WaitForEndOfFrame;
				co.ready = Condition(y);
				return;
			}
		}

		static Func<bool> Condition(object y)
		{
			switch (y)
			{
				case WaitForSeconds w:
					float until = Time.time + w.seconds;
					return () => Time.time >= until;
				case WaitForSecondsRealtime r:
					float realUntil = Time.realtimeSinceStartup + r.waitTime;
					return () => Time.realtimeSinceStartup >= realUntil;
				case CustomYieldInstruction c:
					return () => !c.keepWaiting;
				case Coroutine other:
					return () => other.done;
				case AsyncOperation op:
					return () => op.isDone;
				default:
					return () => true;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
		}

		internal static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.endOfFrame != endOfFrame)
					continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
				{
					Finish(co);
					continue;
				}
				if (!endOfFrame && co.yieldFrame >= Time.frameCount)
					continue;
				bool ready;
				try
				{
					ready = co.ready();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					continue;
				}
				if (ready)
					Step(co);
			}
		}

		internal static void Stop(Coroutine co)
		{
			if (co != null)
				Finish(co);
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == owner && c.root == routine).ToArray())
				Finish(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToArray())
				Finish(co);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			invocations.Add(new Invocation { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			invocations.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return invocations.Any(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
		}

		internal static void RunInvokes()
		{
			foreach (Invocation i in invocations.ToArray())
			{
				if (!invocations.Contains(i) || i.time > Time.time)
					continue;
				if (i.owner.destroyed)
				{
					invocations.Remove(i);
					continue;
				}
				if (i.repeat < 0f)
					invocations.Remove(i);
				else
					i.time += Math.Max(i.repeat, Time.deltaTime);
				if (i.owner.gameObject.activeInHierarchy)
					Lifecycle.Send(i.owner, i.method);
			}
		}
	}
}
