// Stand-in for Facebook.Unity.IGraphResult (Facebook SDK for Unity): the answer to a Graph API call.
namespace Facebook.Unity
{
	public interface IGraphResult : IResult
	{
	}
}
