// Stand-in for Firebase.Database.DatabaseReference (Firebase Unity SDK): a database location. Writes are
// accepted and dropped (the stand-in database holds no data).
using System;
using System.Threading.Tasks;

namespace Firebase.Database
{
	public sealed class DatabaseReference : Query
	{
		readonly string path;

		internal DatabaseReference(string path) : base(null)
		{
			this.path = path.Trim('/');
		}

		public string Key { get { return path.Length == 0 ? null : path.Substring(path.LastIndexOf('/') + 1); } }

		public DatabaseReference Child(string pathString)
		{
			return new DatabaseReference(path + "/" + pathString.Trim('/'));
		}

		public DatabaseReference Push()
		{
			return Child(Guid.NewGuid().ToString("N"));
		}

		public Task SetValueAsync(object value)
		{
			UnityEngine.Debug.Log("Firebase database: set /" + path + " (dropped)");
			return Task.CompletedTask;
		}

		public override string ToString()
		{
			return "/" + path;
		}
	}
}
