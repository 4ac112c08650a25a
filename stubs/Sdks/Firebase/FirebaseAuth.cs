// Stand-in for Firebase.Auth.FirebaseAuth (Firebase Unity SDK): nobody is signed in until the code signs in;
// a sign-in with a custom token succeeds.
using System.Threading.Tasks;

namespace Firebase.Auth
{
	public sealed class FirebaseAuth
	{
		public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

		FirebaseAuth() { }

		public FirebaseUser CurrentUser { get; private set; }

		public Task<FirebaseUser> SignInWithCustomTokenAsync(string token)
		{
			CurrentUser = new FirebaseUser("custom-token-user");
			return Task.FromResult(CurrentUser);
		}

		public void SignOut()
		{
			CurrentUser = null;
		}
	}
}
