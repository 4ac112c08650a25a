// Part of the Unity stand-in (no Unity counterpart): calls Unity's messages (Awake, OnEnable, ...) by name
// through reflection, and fires OnEnable/OnDisable when the active hierarchy changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
		const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static MethodInfo Find(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			if (cache.TryGetValue(key, out MethodInfo m))
				return m;
			for (Type t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
				m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethodDefinition);
			cache[key] = m;
			return m;
		}

		// Calls the named method if the component has one; an exception is logged and swallowed, as in Unity.
		internal static object Send(Component c, string name, params object[] args)
		{
			MethodInfo m = Find(c.GetType(), name, args.Length);
			if (m == null)
				return null;
			try
			{
				return m.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static void Awake(Behaviour b)
		{
			b.awoken = true;
			Send(b, "Awake");
		}

		// A component was just added: Awake and OnEnable at once when its object is active.
		internal static void Added(Component c)
		{
			if (c is MonoBehaviour mb)
				PlayerLoop.behaviours.Add(mb);
			if (c is Behaviour b && c.gameObject.activeInHierarchy)
			{
				Awake(b);
				if (b.isEnabled && !b.destroyed && b.gameObject.activeInHierarchy)
					Send(b, "OnEnable");
			}
		}

		// Runs a change to activity or parenting, then sends Awake/OnEnable/OnDisable to what it switched.
		internal static void ChangeHierarchy(Transform root, Action change)
		{
			var before = root.gameObject.Walk(true).Select(g => (g, g.activeInHierarchy)).ToList();
			change();
			foreach ((GameObject go, bool was) in before)
			{
				if (go.destroyed || go.activeInHierarchy == was)
					continue;
				foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray())
				{
					if (b.destroyed)
						continue;
					if (!was)
					{
						if (!b.awoken)
							Awake(b);
						if (b.isEnabled && go.activeInHierarchy)
							Send(b, "OnEnable");
					}
					else
					{
						if (b.awoken && b.isEnabled)
							Send(b, "OnDisable");
						if (b is MonoBehaviour mb)
							Scheduler.StopAll(mb);
					}
				}
			}
		}

		internal static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = go.Walk(true).ToList();
			foreach (GameObject g in all)
				if (g.activeInHierarchy)
					foreach (Behaviour b in g.components.OfType<Behaviour>().ToArray())
						if (b.awoken && b.isEnabled && !b.destroyed)
							Send(b, "OnDisable");
			foreach (GameObject g in all)
				foreach (Component c in g.components.ToArray())
				{
					if (c is Behaviour b && b.awoken && !b.destroyed)
						Send(b, "OnDestroy");
					if (c is MonoBehaviour mb)
						Scheduler.StopAll(mb);
				}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components)
					c.destroyed = true;
				g.destroyed = true;
				PlayerLoop.Unregister(g);
			}
			go.transformComponent.parentTransform?.children.Remove(go.transformComponent);
		}

		internal static void DestroyComponent(Component c)
		{
			if (c is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			if (c is Behaviour b && b.awoken)
			{
				if (b.isEnabled && b.gameObject.activeInHierarchy)
					Send(b, "OnDisable");
				Send(b, "OnDestroy");
			}
			if (c is MonoBehaviour mb)
				Scheduler.StopAll(mb);
			c.gameObject?.components.Remove(c);
			c.destroyed = true;
		}
	}
}
