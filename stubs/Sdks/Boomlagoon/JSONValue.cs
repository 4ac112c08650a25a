// Stand-in for Boomlagoon.JSON.JSONValue (Boomlagoon JSON asset): one JSON value of any kind.
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
	public class JSONValue
	{
		public JSONValueType Type { get; private set; }
		public string Str { get; private set; }
		public double Number { get; private set; }
		public JSONObject Obj { get; private set; }
		public JSONArray Array { get; private set; }
		public bool Boolean { get; private set; }

		internal static JSONValue From(JToken token)
		{
			var value = new JSONValue();
			switch (token.Type)
			{
				case JTokenType.Object:
					value.Type = JSONValueType.Object;
					value.Obj = JSONObject.From((JObject)token);
					break;
				case JTokenType.Array:
					value.Type = JSONValueType.Array;
					value.Array = JSONArray.From((JArray)token);
					break;
				case JTokenType.Integer:
				case JTokenType.Float:
					value.Type = JSONValueType.Number;
					value.Number = (double)token;
					break;
				case JTokenType.Boolean:
					value.Type = JSONValueType.Boolean;
					value.Boolean = (bool)token;
					break;
				case JTokenType.Null:
				case JTokenType.Undefined:
					value.Type = JSONValueType.Null;
					break;
				default:
					value.Type = JSONValueType.String;
					value.Str = (string)token;
					break;
			}
			return value;
		}

		public override string ToString()
		{
			switch (Type)
			{
				case JSONValueType.Object: return Obj.ToString();
				case JSONValueType.Array: return Array.ToString();
				case JSONValueType.Number: return Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
				case JSONValueType.Boolean: return Boolean ? "true" : "false";
				case JSONValueType.Null: return "null";
				default: return Newtonsoft.Json.JsonConvert.ToString(Str);
			}
		}
	}
}
