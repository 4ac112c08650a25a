// Stand-in for Firebase.Database.DatabaseReference (Firebase Unity SDK): a database location. Writes go to the
// stand-in database (FirebaseDatabase); pushed children get keys in the order they were pushed, as the SDK's do.
using System.Threading;
using System.Threading.Tasks;

namespace Firebase.Database
{
	public sealed class DatabaseReference : Query
	{
		static long pushed;
		readonly string path;

		internal DatabaseReference(string path) : base(null)
		{
			this.path = path.Trim('/');
		}

		internal string Path { get { return path; } }

		public string Key { get { return path.Length == 0 ? null : path.Substring(path.LastIndexOf('/') + 1); } }

		public DatabaseReference Child(string pathString)
		{
			return new DatabaseReference(path + "/" + pathString.Trim('/'));
		}

		public DatabaseReference Push()
		{
			return Child(Interlocked.Increment(ref pushed).ToString("x12"));
		}

		public Task SetValueAsync(object value)
		{
			FirebaseDatabase.DefaultInstance.Set(path, value);
			return Task.CompletedTask;
		}

		public override string ToString()
		{
			return "/" + path;
		}
	}
}
