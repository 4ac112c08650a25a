// Stand-in for UnityEngine.JsonUtility: JSON for [Serializable] types through their public
// fields, read and written with System.Text.Json (fields included).
using System;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type) { return JsonSerializer.Deserialize(json, type, options); }
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			object read = FromJson(json, objectToOverwrite.GetType());
			foreach (var f in objectToOverwrite.GetType().GetFields())
				f.SetValue(objectToOverwrite, f.GetValue(read));
		}
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions { IncludeFields = true, WriteIndented = prettyPrint });
		}
	}
}
