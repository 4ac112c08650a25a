// Stand-in for Facebook.Unity.IResult (Facebook SDK for Unity): what every SDK answer holds.
namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}
}
