// Stand-in for UnityEngine.Purchasing.StandardPurchasingModule (Unity IAP): the platform's store module.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		StandardPurchasingModule() { }

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}
}
