// Stand-in for Firebase.Database.FirebaseDatabase (Firebase Unity SDK): the entry to the realtime database. The
// stand-in database lives in memory for the run: it keeps the values set per path and raises the listening queries'
// child events (ChildAdded, ChildChanged) for them on the player loop, as the SDK's dispatcher does.
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Database
{
	public sealed class FirebaseDatabase
	{
		public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

		// value per path ("teams/x/messages/key"), in the order they were first set
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly List<Query> listening = new List<Query>();

		FirebaseDatabase() { }

		public DatabaseReference RootReference { get { return new DatabaseReference(""); } }

		public DatabaseReference GetReference(string path)
		{
			return new DatabaseReference(path);
		}

		// The children (key, value) of a location.
		internal List<KeyValuePair<string, object>> Children(string path)
		{
			lock (values)
			{
				return values.Where(v => v.Key.Substring(0, System.Math.Max(0, v.Key.LastIndexOf('/'))) == path)
					.Select(v => new KeyValuePair<string, object>(v.Key.Substring(v.Key.LastIndexOf('/') + 1), v.Value)).ToList();
			}
		}

		internal void Listen(Query query)
		{
			lock (values)
			{
				if (!listening.Contains(query))
					listening.Add(query);
			}
		}

		internal void Set(string path, object value)
		{
			Query[] queries;
			bool added;
			lock (values)
			{
				added = !values.ContainsKey(path);
				values[path] = value;
				queries = listening.ToArray();
			}
			string parent = path.Substring(0, System.Math.Max(0, path.LastIndexOf('/')));
			foreach (Query query in queries.Where(q => q.Reference.Path == parent))
				query.ChildSet(path.Substring(path.LastIndexOf('/') + 1), added);
		}
	}
}
