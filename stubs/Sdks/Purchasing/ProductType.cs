// Stand-in for UnityEngine.Purchasing.ProductType (Unity IAP): the kind of product.
namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}
}
