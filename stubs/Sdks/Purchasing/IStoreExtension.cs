// Stand-in for UnityEngine.Purchasing.Extension.IStoreExtension (Unity IAP): a store-specific extension.
namespace UnityEngine.Purchasing.Extension
{
	public interface IStoreExtension
	{
	}
}
