// Stand-in for Firebase.Auth.FirebaseUser (Firebase Unity SDK): the signed-in user.
namespace Firebase.Auth
{
	public sealed class FirebaseUser
	{
		internal FirebaseUser(string userId)
		{
			UserId = userId;
		}

		public string UserId { get; private set; }
	}
}
