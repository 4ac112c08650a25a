// Stand-in for Boomlagoon.JSON.JSONObject (Boomlagoon JSON asset): a parsed JSON object with typed getters.
// Parsing is handed to Newtonsoft.Json; Parse gives null for text that is not a JSON object.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Boomlagoon.JSON
{
	public class JSONObject
	{
		readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

		public static JSONObject Parse(string jsonString)
		{
			try
			{
				return From(JObject.Parse(jsonString));
			}
			catch (System.Exception e)
			{
				Debug.LogError("JSONObject.Parse: " + e.Message);
				return null;
			}
		}

		internal static JSONObject From(JObject json)
		{
			var result = new JSONObject();
			foreach (var property in json.Properties())
				result.values[property.Name] = JSONValue.From(property.Value);
			return result;
		}

		JSONValue GetValue(string key)
		{
			JSONValue value;
			values.TryGetValue(key, out value);
			return value;
		}

		public JSONObject GetObject(string key) { return GetValue(key)?.Obj; }
		public JSONArray GetArray(string key) { return GetValue(key)?.Array; }
		public double GetNumber(string key) { return GetValue(key)?.Number ?? 0; }

		public string GetString(string key)
		{
			JSONValue value = GetValue(key);
			return value == null || value.Type == JSONValueType.Null ? null : value.Type == JSONValueType.String ? value.Str : value.ToString();
		}

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (var pair in values)
				parts.Add(Newtonsoft.Json.JsonConvert.ToString(pair.Key) + ":" + pair.Value);
			return "{" + string.Join(",", parts) + "}";
		}
	}
}
