// Part of the Facebook.Unity stand-in: the one result type its answers are made of.
namespace Facebook.Unity
{
	internal class FacebookResult : ILoginResult, IGraphResult, IPayResult
	{
		public FacebookResult(bool cancelled, string error, string rawResult, AccessToken accessToken = null)
		{
			AccessToken = accessToken;
			Cancelled = cancelled;
			Error = error;
			RawResult = rawResult;
		}

		public string Error { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; private set; }
		public AccessToken AccessToken { get; private set; }
	}
}
