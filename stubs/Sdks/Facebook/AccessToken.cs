// Stand-in for Facebook.Unity.AccessToken (Facebook SDK for Unity): the logged-in user's token; nobody logs in here,
// so there is no current token.
namespace Facebook.Unity
{
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
	}
}
