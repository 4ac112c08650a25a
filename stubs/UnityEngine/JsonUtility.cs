// Stand-in for UnityEngine.JsonUtility: JSON through Unity's serialization rules: the public and [SerializeField]
// fields of [Serializable] classes and structs (no properties), enums as numbers, null strings written as "",
// objects created without calling a public constructor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			var fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				fields.InsertRange(0, t.GetFields(Flags | BindingFlags.DeclaredOnly).Where(f => !f.IsInitOnly && Wiring.IsSerialized(f)));
			return fields;
		}

		static object Create(Type type)
		{
			return type.IsValueType || type.GetConstructor(Flags, Type.EmptyTypes) == null
				? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type)
				: Activator.CreateInstance(type, true);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			object target = Create(type);
			using (JsonDocument doc = JsonDocument.Parse(json))
				return Populate(doc.RootElement, target);
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				Populate(doc.RootElement, objectToOverwrite);
		}

		static object Populate(JsonElement e, object target)
		{
			if (e.ValueKind != JsonValueKind.Object)
				throw new ArgumentException("JSON parse error: an object was expected.");
			foreach (FieldInfo f in Fields(target.GetType()))
				if (e.TryGetProperty(f.Name, out JsonElement v))
					f.SetValue(target, Read(v, f.FieldType, f.GetValue(target)));
			return target;
		}

		static object Read(JsonElement v, Type type, object current)
		{
			if (typeof(Object).IsAssignableFrom(type))
				return current;
			if (v.ValueKind == JsonValueKind.Null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string))
				return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (type == typeof(bool))
				return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
			if (type.IsEnum)
				return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
			if (type.IsPrimitive || type == typeof(decimal))
				return Convert.ChangeType(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(), type, System.Globalization.CultureInfo.InvariantCulture);
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (JsonElement item in v.EnumerateArray())
					list.Add(Read(item, element, null));
				if (!type.IsArray)
					return list;
				Array arr = Array.CreateInstance(element, list.Count);
				list.CopyTo(arr, 0);
				return arr;
			}
			return Populate(v, current ?? Create(type));
		}

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
				return "";
			var stream = new MemoryStream();
			using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
				Write(w, obj, obj.GetType());
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		static void Write(Utf8JsonWriter w, object value, Type type)
		{
			if (type == typeof(string))
				w.WriteStringValue((string)value ?? "");
			else if (type == typeof(bool))
				w.WriteBooleanValue((bool)value);
			else if (type.IsEnum)
				w.WriteNumberValue(Convert.ToInt64(value));
			else if (type == typeof(float))
				w.WriteNumberValue((float)value);
			else if (type == typeof(double))
				w.WriteNumberValue((double)value);
			else if (type.IsPrimitive || type == typeof(decimal))
				w.WriteRawValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
			else if (typeof(Object).IsAssignableFrom(type))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", value is Object o && !Object.IsNull(o) ? o.GetInstanceID() : 0);
				w.WriteEndObject();
			}
			else if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				w.WriteStartArray();
				if (value != null)
					foreach (object item in (IEnumerable)value)
						Write(w, item, element);
				w.WriteEndArray();
			}
			else
			{
				object o = value ?? Create(type);
				w.WriteStartObject();
				foreach (FieldInfo f in Fields(type))
				{
					w.WritePropertyName(f.Name);
					Write(w, f.GetValue(o), f.FieldType);
				}
				w.WriteEndObject();
			}
		}
	}
}
