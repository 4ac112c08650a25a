// Stand-in for Firebase.Database.ChildChangedEventArgs (Firebase Unity SDK): what a child listener receives.
using System;

namespace Firebase.Database
{
	public sealed class ChildChangedEventArgs : EventArgs
	{
		internal ChildChangedEventArgs(DataSnapshot snapshot, string previousChildName, DatabaseError error)
		{
			Snapshot = snapshot;
			PreviousChildName = previousChildName;
			DatabaseError = error;
		}

		public DataSnapshot Snapshot { get; private set; }
		public string PreviousChildName { get; private set; }
		public DatabaseError DatabaseError { get; private set; }
	}
}
