// Stand-in for UnityEngine.Material: a shader and the property values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public Shader shader;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			values = new Dictionary<int, object>(source.values);
			name = source.name;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get; set; }

		T Get<T>(int id) { return values.TryGetValue(id, out object v) && v is T t ? t : default; }
		public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int id, float value) { values[id] = value; }
		public float GetFloat(string name) { return Get<float>(Shader.PropertyToID(name)); }
		public float GetFloat(int id) { return Get<float>(id); }
		public void SetInt(string name, int value) { values[Shader.PropertyToID(name)] = value; }
		public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
		public void SetColor(int id, Color value) { values[id] = value; }
		public Color GetColor(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object v) ? (Color)v : Color.white; }
		public Color GetColor(int id) { return values.TryGetValue(id, out object v) ? (Color)v : Color.white; }
		public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
		public bool HasProperty(string name) { return values.ContainsKey(Shader.PropertyToID(name)); }
		public void EnableKeyword(string keyword) { }
		public void DisableKeyword(string keyword) { }
	}
}
