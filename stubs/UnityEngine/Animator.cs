// Stand-in for UnityEngine.Animator: plays animation states by name or hash (no clips here: it records
// the current state and parameters).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public int currentStateHash { get; private set; }

		public static int StringToHash(string name) { return Shader.PropertyToID(name); }

		public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
		public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
		public void Play(int stateNameHash, int layer, float normalizedTime) { currentStateHash = stateNameHash; }
		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public void Rebind() { currentStateHash = 0; parameters.Clear(); }
		public void Update(float deltaTime) { }

		public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
		public void SetTrigger(int id) { parameters[id] = true; }
		public void ResetTrigger(string name) { parameters.Remove(StringToHash(name)); }
		public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { parameters[id] = value; }
		public bool GetBool(string name) { return parameters.TryGetValue(StringToHash(name), out object v) && (bool)v; }
		public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
		public int GetInteger(string name) { return parameters.TryGetValue(StringToHash(name), out object v) ? (int)v : 0; }
		public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { parameters[id] = value; }
		public float GetFloat(string name) { return parameters.TryGetValue(StringToHash(name), out object v) ? (float)v : 0f; }
	}
}
