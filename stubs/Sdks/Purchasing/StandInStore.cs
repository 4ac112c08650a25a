// Part of the Unity IAP stand-in: the store behind IStoreController. Nobody pays here: every purchase the game
// starts fails (PaymentDeclined, next frame), restoring finds nothing; a purchase succeeds only when a test
// delivers it (UnityPurchasing.DeliverTestPurchase), with a receipt whose payload is shaped as Google Play's (json, signature).
using System;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		readonly IStoreListener listener;

		public StandInStore(IStoreListener listener, ConfigurationBuilder builder)
		{
			this.listener = listener;
			products = new ProductCollection(builder.products.Select(d =>
				new Product(d, new ProductMetadata("$0.99", d.id, d.id, "USD", 0.99m))).ToArray());
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(Product product)
		{
			Debug.Log("Store: purchase of " + product.definition.id + " declined (billing stand-in: unpaid)");
			SdkCallbacks.Next(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
		}

		public void InitiatePurchase(string productId)
		{
			Product product = products.WithID(productId);
			if (product == null)
				SdkCallbacks.Next(() => listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable));
			else
				InitiatePurchase(product);
		}

		public void ConfirmPendingPurchase(Product product)
		{
			Debug.Log("Store: purchase of " + product.definition.id + " confirmed");
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			SdkCallbacks.Next(() => callback(true));
		}

		internal PurchaseProcessingResult Deliver(string productId)
		{
			Product product = products.WithID(productId);
			product.transactionID = Guid.NewGuid().ToString("N");
			product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"\\\"}\"}";
			return listener.ProcessPurchase(new PurchaseEventArgs(product));
		}
	}
}
