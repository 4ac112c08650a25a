// Stand-in for UnityEngine.Purchasing.IAppleExtensions (Unity IAP): the App Store extension (restoring purchases).
using System;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}
}
