// Stand-in for Facebook.Unity.InitDelegate (Facebook SDK for Unity): called when FB.Init is done.
namespace Facebook.Unity
{
	public delegate void InitDelegate();
}
