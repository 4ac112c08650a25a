// Stand-in for UnityEngine.Purchasing.PurchaseProcessingResult (Unity IAP): whether the game has finished with a purchase.
namespace UnityEngine.Purchasing
{
	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}
}
