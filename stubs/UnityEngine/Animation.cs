// Stand-in for UnityEngine.Animation: legacy clip player; records the clip playing (no clips are simulated).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		string current;

		public bool isPlaying { get { return current != null; } }

		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState s))
					states[name] = s = new AnimationState { name = name };
				return s;
			}
		}

		public bool Play() { current = ""; return true; }
		public bool Play(string animation) { current = animation; return true; }
		public void Stop() { current = null; }
		public void Stop(string name) { if (current == name) current = null; }
		public bool IsPlaying(string name) { return current == name; }
		public void Rewind() { }
		public void Sample() { }
		public AnimationState CrossFade(string animation) { Play(animation); return this[animation]; }
	}
}
