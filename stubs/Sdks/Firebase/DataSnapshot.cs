// Stand-in for Firebase.Database.DataSnapshot (Firebase Unity SDK): the data at a database location
// (a plain value, or a dictionary of child values).
using System.Collections.Generic;

namespace Firebase.Database
{
	public sealed class DataSnapshot
	{
		internal DataSnapshot(string key, object value)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; private set; }
		public object Value { get; private set; }

		public bool HasChild(string path)
		{
			var children = Value as IDictionary<string, object>;
			return children != null && children.ContainsKey(path);
		}

		public DataSnapshot Child(string path)
		{
			var children = Value as IDictionary<string, object>;
			object value = null;
			if (children != null)
				children.TryGetValue(path, out value);
			return new DataSnapshot(path, value);
		}

		public string GetRawJsonValue()
		{
			return Value == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(Value);
		}
	}
}
