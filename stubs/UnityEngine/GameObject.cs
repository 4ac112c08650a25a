// Stand-in for UnityEngine.GameObject: name, active state, tag, layer, its Transform and components.
// Objects marked as placeholders (scene/prefab stand-ins) grow blank children and components on demand.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal bool active = true;
		// Stands in for scene or prefab content that is not shipped: Find/GetComponent create blanks.
		internal bool placeholder;
		// A prefab asset (Resources.Load): not in the scene, never active, gets no messages.
		internal bool asset;
		internal bool dontDestroy;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false, false) { }
		public GameObject(string name, params Type[] components) : this(name, false, false)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool placeholder, bool asset)
		{
			this.name = name;
			this.placeholder = placeholder;
			this.asset = asset;
			transformComponent = placeholder ? new RectTransform() : new Transform();
			transformComponent.gameObject = this;
			this.components.Add(transformComponent);
			if (!asset)
				PlayerLoop.Register(this);
		}

		internal static GameObject CreatePlaceholder(string name, Transform parent)
		{
			var go = new GameObject(name, true, parent != null && parent.gameObject.asset);
			if (parent != null)
				go.transform.SetParent(parent, false);
			return go;
		}

		public Transform transform { get { return transformComponent; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get
			{
				if (!active || asset || destroyed)
					return false;
				Transform p = transformComponent.parentTransform;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (value == active)
				return;
			Lifecycle.ChangeHierarchy(transformComponent, () => active = value);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(transformComponent is RectTransform))
					transformComponent.ReplaceWith(new RectTransform());
				return transformComponent;
			}
			if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(componentType) || componentType == typeof(Canvas))
				if (!(transformComponent is RectTransform))
					transformComponent.ReplaceWith(new RectTransform());
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (placeholder)
				Wiring.Wire(c);
			Lifecycle.Added(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			if (placeholder && !destroyed && Wiring.CanAdd(type))
				return AddComponent(Wiring.Concrete(type));
			return null;
		}

		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			foreach (GameObject go in Walk(includeInactive))
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c))
						return c;
			// asked for inactive ones too, the prefab holds it on a child that may be hidden
			if (placeholder && !destroyed && Wiring.CanAdd(type))
				return includeInactive ? CreatePlaceholder(Wiring.Concrete(type).Name, transformComponent).AddComponent(Wiring.Concrete(type)) : GetComponent(type);
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Walk(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return Walk(includeInactive).SelectMany(go => go.components.Where(type.IsInstanceOfType)).ToArray();
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transformComponent; t != null; t = t.parentTransform)
				foreach (Component c in t.gameObject.components)
					if (type.IsInstanceOfType(c))
						return c;
			if (placeholder && !destroyed && Wiring.CanAdd(type))
				return AddComponent(Wiring.Concrete(type));
			return null;
		}

		// This object and its descendants, depth first; inactive ones only when asked.
		internal IEnumerable<GameObject> Walk(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !asset)
				yield break;
			yield return this;
			foreach (Transform child in transformComponent.children.ToArray())
				foreach (GameObject go in child.gameObject.Walk(includeInactive))
					yield return go;
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] parts = name.Trim('/').Split('/', 2);
				GameObject root = PlayerLoop.SceneObjects().FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
				if (root == null)
					root = CreatePlaceholder(parts[0], null);
				Transform t = root.transform.Find(parts[1]);
				return t == null ? null : t.gameObject;
			}
			GameObject found = PlayerLoop.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
			// The scene would hold the named object: stand in with a blank one.
			return found ?? CreatePlaceholder(name, null);
		}
	}
}
