// Part of the Unity stand-in (no Unity counterpart): Object.Instantiate. Copies a GameObject with its children
// and components: engine-side state fully, a script's serialized fields (public or [SerializeField], [Serializable]
// classes by value);
// references into the copied hierarchy point at the copies; UnityEvents start without runtime listeners.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Assembly engine = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject root = original as GameObject ?? (original as Component)?.gameObject;
			if (root == null)
			{
				Object copy = Copy(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> originals = root.Walk(true).ToList();
			foreach (GameObject g in originals)
			{
				map[g] = New(g);
				foreach (Component c in g.components)
					map[c] = New(c);
			}
			foreach (KeyValuePair<object, object> pair in map.ToList())
				CopyFields(pair.Key, pair.Value, map);
			var rootCopy = (GameObject)map[root];
			rootCopy.name = root.name + "(Clone)";
			Transform t = rootCopy.transformComponent;
			t.parentTransform = null;
			bool asset = parent != null && parent.gameObject.asset;
			foreach (GameObject g in originals)
			{
				var copy = (GameObject)map[g];
				copy.asset = asset;
				copy.dontDestroy = false;
				if (!asset)
					PlayerLoop.Register(copy);
			}
			if (parent != null)
			{
				Vector3 wp = t.localPos;
				Quaternion wr = t.localRot;
				t.parentTransform = parent;
				parent.children.Add(t);
				if (worldStays)
				{
					t.position = wp;
					t.rotation = wr;
				}
			}
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			foreach (GameObject g in originals)
			{
				var copy = (GameObject)map[g];
				foreach (Component c in copy.components.ToArray())
					if (c is MonoBehaviour mb)
						PlayerLoop.behaviours.Add(mb);
			}
			foreach (GameObject g in originals)
			{
				var copy = (GameObject)map[g];
				if (!copy.activeInHierarchy)
					continue;
				foreach (Behaviour b in copy.components.OfType<Behaviour>().ToArray())
				{
					if (b.destroyed || !copy.activeInHierarchy)
						continue;
					Lifecycle.Awake(b);
					if (b.isEnabled && !b.destroyed && copy.activeInHierarchy)
						Lifecycle.Send(b, "OnEnable");
				}
			}
			return (Object)map[original];
		}

		// A fresh object of the same type: engine types bare (all fields get copied), scripts constructed
		// (so that their non-serialized fields start from their initialisers, as in Unity).
		static Object New(Object o)
		{
			Type type = o.GetType();
			bool construct = type.Assembly != engine && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null;
			return construct ? (Object)Activator.CreateInstance(type, true) : (Object)RuntimeHelpers.GetUninitializedObject(type);
		}

		static Object Copy(Object o, Dictionary<object, object> map)
		{
			Object copy = New(o);
			CopyFields(o, copy, map);
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				bool engineType = t.Assembly == engine;
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.IsStatic || f.IsLiteral || (!engineType && !Wiring.IsSerialized(f)))
						continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
			var obj = (Object)to;
			obj.instanceId = Object.NewId();
			obj.destroyed = false;
			if (obj is Behaviour b)
			{
				b.awoken = false;
				b.started = false;
			}
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			switch (value)
			{
				case null:
					return null;
				case Object o:
					return map.TryGetValue(o, out object copy) ? copy : o;
				case Events.UnityEventBase e:
					return Activator.CreateInstance(e.GetType(), true);
				case Delegate _:
					return null;
				case Array a:
					Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
						arr.SetValue(Remap(a.GetValue(i), map), i);
					return arr;
				case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var newList = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list)
						newList.Add(Remap(item, map));
					return newList;
				case IDictionary dict when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>):
					var newDict = (IDictionary)Activator.CreateInstance(value.GetType());
					foreach (DictionaryEntry entry in dict)
						newDict[Remap(entry.Key, map)] = Remap(entry.Value, map);
					return newDict;
				default:
					return CopySerializable(value, map);
			}
		}

		// A [Serializable] class of a script's field is copied by value, as Unity's serialization does.
		static object CopySerializable(object value, Dictionary<object, object> map)
		{
			Type type = value.GetType();
			if (!type.IsClass || !type.IsSerializable || type.Assembly == typeof(object).Assembly)
				return value;
			if (map.TryGetValue(value, out object done))
				return done;
			object copy = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
			map[value] = copy;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Flags))
					if (Wiring.IsSerialized(f))
						f.SetValue(copy, Remap(f.GetValue(value), map));
			return copy;
		}
	}
}
