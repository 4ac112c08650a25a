// Stand-in for UnityEngine.Purchasing.Extension.IPurchasingModule (Unity IAP): a store module given to the builder.
namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}
}
