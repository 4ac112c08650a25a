// Part of the Unity stand-in (no Unity counterpart): stands in for Inspector wiring on placeholder objects.
// A component added to a placeholder gets its null serialized fields filled as Unity's deserialisation would:
// components and GameObjects with blank children named after the field, strings "", collections empty,
// UnityEvents and [Serializable] classes new. Multi-dimensional arrays stay null (Unity does not serialize them).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Wiring
	{
		const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly HashSet<Type> inProgress = new HashSet<Type>();

		// The concrete component a placeholder gets when code asks for an abstract one.
		internal static Type Concrete(Type t)
		{
			if (t == typeof(TMPro.TMP_Text))
				return typeof(TMPro.TextMeshProUGUI);
			if (t == typeof(UI.Graphic) || t == typeof(UI.MaskableGraphic))
				return typeof(UI.Image);
			if (t == typeof(UI.Selectable))
				return typeof(UI.Button);
			if (t == typeof(Renderer))
				return typeof(SpriteRenderer);
			if (t == typeof(Collider2D))
				return typeof(BoxCollider2D);
			return t;
		}

		internal static bool CanAdd(Type t)
		{
			t = Concrete(t);
			return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && !PlayerLoop.NotOnPlaceholders.Contains(t)
				&& t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute)))
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField));
		}

		internal static void Wire(Component c)
		{
			Type type = c.GetType();
			if (type.Assembly == typeof(Object).Assembly || inProgress.Count >= 3 || inProgress.Contains(type))
				return;
			inProgress.Add(type);
			try
			{
				for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Flags))
						if (IsSerialized(f) && f.GetValue(c) == null)
						{
							object value = Blank(c, f.Name, f.FieldType);
							if (value != null)
								f.SetValue(c, value);
						}
			}
			finally
			{
				inProgress.Remove(type);
			}
		}

		static object Blank(Component c, string name, Type ft)
		{
			if (ft == typeof(GameObject))
				return Child(c, name).gameObject;
			if (typeof(Component).IsAssignableFrom(ft))
				return CanAdd(ft) ? Child(c, name).GetComponent(Concrete(ft)) : null;
			if (ft == typeof(string))
				return "";
			if (ft.IsArray)
				return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(ft);
			if (ft == typeof(Sprite) || ft == typeof(Material) || ft == typeof(Texture2D) || ft == typeof(AudioClip))
				return Resources.Blank(ft, name);
			if (typeof(Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract)
				return Activator.CreateInstance(ft, true);
			if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
				&& (ft.Attributes & TypeAttributes.Serializable) != 0 && ft.GetConstructor(Type.EmptyTypes) != null)
				return Activator.CreateInstance(ft);
			return null;
		}

		static Transform Child(Component c, string name)
		{
			foreach (Transform child in c.transform.children)
				if (child.name == name)
					return child;
			return GameObject.CreatePlaceholder(name, c.transform).transform;
		}
	}
}
