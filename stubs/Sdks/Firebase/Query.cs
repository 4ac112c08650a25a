// Stand-in for Firebase.Database.Query (Firebase Unity SDK): a query over a database location's children, ordered
// by a child's value and limited to the first ones. A child listener first gets the children already there, then
// each one set later inside the query's range (added or changed), on the player loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Database
{
	public class Query
	{
		readonly string orderBy;
		readonly int limit;
		EventHandler<ChildChangedEventArgs> childAdded;
		EventHandler<ChildChangedEventArgs> childChanged;

		internal Query(DatabaseReference reference, string orderBy = null, int limit = int.MaxValue)
		{
			Reference = reference ?? (DatabaseReference)this;
			this.orderBy = orderBy;
			this.limit = limit;
		}

		public DatabaseReference Reference { get; private set; }

		public event EventHandler<ChildChangedEventArgs> ChildAdded
		{
			add
			{
				childAdded += value;
				FirebaseDatabase.DefaultInstance.Listen(this);
				foreach (DataSnapshot child in Range())
					SdkCallbacks.Next(() => { if (childAdded != null && childAdded.GetInvocationList().Contains(value)) value(this, new ChildChangedEventArgs(child, null, null)); });
			}
			remove { childAdded -= value; }
		}

		public event EventHandler<ChildChangedEventArgs> ChildChanged
		{
			add { childChanged += value; FirebaseDatabase.DefaultInstance.Listen(this); }
			remove { childChanged -= value; }
		}

		public Query OrderByChild(string path) { return new Query(Reference, path, limit); }
		public Query LimitToFirst(int limit) { return new Query(Reference, orderBy, limit); }

		// The children in the query's order and limit.
		List<DataSnapshot> Range()
		{
			return FirebaseDatabase.DefaultInstance.Children(Reference.Path)
				.Select(c => new DataSnapshot(c.Key, c.Value))
				.OrderBy(c => orderBy != null && c.Child(orderBy).Value is IConvertible n && !(n is string) ? n.ToDouble(null) : double.MaxValue)
				.Take(limit).ToList();
		}

		internal void ChildSet(string key, bool added)
		{
			DataSnapshot child = Range().FirstOrDefault(c => c.Key == key);
			if (child != null)
				SdkCallbacks.Next(() => (added ? childAdded : childChanged)?.Invoke(this, new ChildChangedEventArgs(child, null, null)));
		}
	}
}
