// Stand-in for BestHTTP.OnRequestFinishedDelegate (Best HTTP asset): the callback a request ends with.
namespace BestHTTP
{
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}
