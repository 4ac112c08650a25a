// Stand-in for BestHTTP.HTTPRequestStates (Best HTTP asset): where a request is in its life.
namespace BestHTTP
{
	public enum HTTPRequestStates
	{
		Initial,
		Processing,
		Finished,
		Error,
		ConnectionTimedOut,
		TimedOut
	}
}
