// Stand-in for UnityEngine.Purchasing.UnityPurchasing (Unity IAP): initialisation succeeds (next frame,
// OnInitialized with a store holding the products defined); the store answers unpaid to every purchase.
namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		static StandInStore store;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var initialised = new StandInStore(listener, builder);
			SdkCallbacks.Next(() =>
			{
				store = initialised;
				listener.OnInitialized(store, store);
			});
		}

		// For tests only (the program never calls it): the store reports a paid purchase of the product to the
		// listener of the last initialisation, as a real store would after the player paid.
		public static PurchaseProcessingResult DeliverTestPurchase(string productId)
		{
			return store.Deliver(productId);
		}
	}
}
