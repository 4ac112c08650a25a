// Stand-in for UnityEngine.Purchasing.IExtensionProvider (Unity IAP): gives the store-specific extensions.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}
}
