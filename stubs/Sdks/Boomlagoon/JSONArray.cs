// Stand-in for Boomlagoon.JSON.JSONArray (Boomlagoon JSON asset): a JSON array, enumerated as JSONValues.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
	public class JSONArray : IEnumerable<JSONValue>
	{
		readonly List<JSONValue> values = new List<JSONValue>();

		internal static JSONArray From(JArray array)
		{
			var result = new JSONArray();
			foreach (JToken token in array)
				result.values.Add(JSONValue.From(token));
			return result;
		}

		public IEnumerator<JSONValue> GetEnumerator() { return values.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public override string ToString() { return "[" + string.Join(",", values) + "]"; }
	}
}
