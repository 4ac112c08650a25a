// Stand-in for UnityEngine.Coroutine: a running coroutine (its IEnumerator stack and what it waits for).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal Func<bool> ready;
		internal bool endOfFrame;
		internal int yieldFrame;
		internal bool done;

		internal Coroutine() { }
	}
}
