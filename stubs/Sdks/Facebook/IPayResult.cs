// Stand-in for Facebook.Unity.IPayResult (Facebook SDK for Unity): the answer to a canvas payment.
namespace Facebook.Unity
{
	public interface IPayResult : IResult
	{
	}
}
