// Stand-in for Firebase.Database.FirebaseDatabase (Firebase Unity SDK): the entry to an empty database.
namespace Firebase.Database
{
	public sealed class FirebaseDatabase
	{
		public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

		FirebaseDatabase() { }

		public DatabaseReference RootReference { get { return new DatabaseReference(""); } }

		public DatabaseReference GetReference(string path)
		{
			return new DatabaseReference(path);
		}
	}
}
