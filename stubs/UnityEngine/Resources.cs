// Stand-in for UnityEngine.Resources: prefabs come back as blank placeholder GameObjects holding the script named
// like the prefab (if one exists) and what the host adds (PlayerLoop.PrefabLoaded), text assets are read from files under PlayerLoop.ResourcesRoot,
// sprites/materials/textures/clips are blank objects. An atlas's sprites (LoadAll<Sprite>) are blank ones named
// by the lines of "<atlas path>.sprites.txt" under PlayerLoop.ResourcesRoot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
		static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", "" };

		internal static void Clear() { loaded.Clear(); }

		internal static Object Blank(Type type, string name)
		{
			Object o;
			if (type == typeof(Sprite))
				o = new Sprite();
			else if (type == typeof(Material))
				o = new Material((Shader)null);
			else if (type == typeof(Texture2D) || type == typeof(Texture))
				o = new Texture2D(2, 2);
			else if (type == typeof(AudioClip))
				o = new AudioClip();
			else
				return null;
			o.name = name;
			return o;
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			var key = (path, systemTypeInstance);
			if (loaded.TryGetValue(key, out Object o) && !Object.IsNull(o))
				return o;
			o = Find(path, systemTypeInstance);
			if (o != null)
				loaded[key] = o;
			return o;
		}

		static Object Find(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(TextAsset))
				return ReadText(path);
			if (type == typeof(Object) || type == typeof(GameObject))
				return Prefab(path, name);
			if (typeof(Component).IsAssignableFrom(type))
				return Wiring.CanAdd(type) ? Prefab(path, name).GetComponent(Wiring.Concrete(type)) : null;
			return Blank(type, name) ?? (type.IsAssignableFrom(typeof(TextAsset)) ? ReadText(path) : null);
		}

		static GameObject Prefab(string path, string name)
		{
			var key = (path, typeof(GameObject));
			if (loaded.TryGetValue(key, out Object o) && !Object.IsNull(o))
				return (GameObject)o;
			var go = new GameObject(name, true, true);
			loaded[key] = go;
			Type script = Script(name);
			if (script != null)
				go.AddComponent(script);
			PlayerLoop.PrefabLoaded?.Invoke(path, go);
			return go;
		}

		// The MonoBehaviour type named as the prefab, in the assemblies that use Unity.
		static Type Script(string name)
		{
			string unity = typeof(Object).Assembly.GetName().Name;
			return AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == unity))
				.SelectMany(a => a.GetTypes())
				.FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t) && Wiring.CanAdd(t));
		}

		static TextAsset ReadText(string path)
		{
			foreach (string ext in textExtensions)
			{
				string file = Path.Combine(PlayerLoop.ResourcesRoot, path + ext);
				if (File.Exists(file))
					return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(PlayerLoop.ResourcesRoot, path);
			if (systemTypeInstance == typeof(TextAsset) && Directory.Exists(dir))
				return Directory.GetFiles(dir).Select(f => (Object)new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
			if (systemTypeInstance == typeof(Sprite) && File.Exists(dir + ".sprites.txt"))
				return File.ReadAllLines(dir + ".sprites.txt").Where(n => n.Length > 0).Select(n => Blank(typeof(Sprite), n)).ToArray();
			return new Object[0];
		}
	}
}
