// Stand-in for Facebook.Unity.ILoginResult (Facebook SDK for Unity): the answer to a login.
namespace Facebook.Unity
{
	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}
}
