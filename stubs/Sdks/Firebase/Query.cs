// Stand-in for Firebase.Database.Query (Firebase Unity SDK): a query over a database location. The stand-in
// database holds no data, so listeners are kept but never called.
using System;

namespace Firebase.Database
{
	public class Query
	{
		internal Query(DatabaseReference reference)
		{
			Reference = reference ?? (DatabaseReference)this;
		}

		public DatabaseReference Reference { get; private set; }

		public event EventHandler<ChildChangedEventArgs> ChildAdded;
		public event EventHandler<ChildChangedEventArgs> ChildChanged;

		public Query OrderByChild(string path) { return new Query(Reference); }
		public Query LimitToFirst(int limit) { return new Query(Reference); }
	}
}
