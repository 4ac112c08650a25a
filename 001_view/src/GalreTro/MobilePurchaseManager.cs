/*
 * Runs purchases for builds other than WebGL on top of the Purchaser singleton. Buy and Restore
 * each store the caller's callbacks in fields, clear Purchaser's listeners, attach this class's
 * completion and failure handlers, and then start the store operation. The handler that fires
 * forwards the result to the stored callbacks and wraps the store Product in a MobilePurchase.
 * Because the callbacks live in single fields, a later Buy or Restore replaces the callbacks of an
 * earlier one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
namespace GalreTro
{
    public class MobilePurchaseManager : PurchaseManager
    {
        /// <summary>
        /// Callbacks of the current Buy or Restore, read by the event handlers below and
        /// overwritten by each new call.
        /// </summary>
        private UnityAction<Purchase> m_successCallback;
        private UnityAction<string> m_failedCallback;
        /// <summary>
        /// Runs when Purchaser reports a completed buy: it detaches both handlers, runs
        /// AfterPurchase, clears the busy flag, and then hands the wrapped product to the stored
        /// success callback.
        /// </summary>
        private void MobilePurchaseComplete(Product product)
        {
            Singleton<Purchaser>.Instance.PurchaseComplete -= MobilePurchaseComplete;
            Singleton<Purchaser>.Instance.PurchaseFailed -= MobilePurchaseFailed;
            if (AfterPurchase != null)
                AfterPurchase();
            isInProcess = false;
            if (m_successCallback != null)
                m_successCallback(new MobilePurchase(product));
        }
        private void MobilePurchaseFailed(string errorMsg)
        {
            Singleton<Purchaser>.Instance.PurchaseComplete -= MobilePurchaseComplete;
            Singleton<Purchaser>.Instance.PurchaseFailed -= MobilePurchaseFailed;
            if (AfterPurchase != null)
                AfterPurchase();
            isInProcess = false;
            if (m_failedCallback != null)
                m_failedCallback(errorMsg);
        }

        /// <summary>
        /// Restore results skip AfterPurchase and isInProcess, matching Restore, which sets
        /// neither.
        /// </summary>
        private void MobileRestoreComplete(Product product)
        {
            Singleton<Purchaser>.Instance.PurchaseComplete -= MobilePurchaseComplete;
            Singleton<Purchaser>.Instance.PurchaseFailed -= MobilePurchaseFailed;
            if (m_successCallback != null)
                m_successCallback(new MobilePurchase(product));
        }
        private void MobileRestoreFailed(string errorMsg)
        {
            Singleton<Purchaser>.Instance.PurchaseComplete -= MobilePurchaseComplete;
            Singleton<Purchaser>.Instance.PurchaseFailed -= MobilePurchaseFailed;
            if (m_failedCallback != null)
                m_failedCallback(errorMsg);
        }

        /// <summary>
        /// isInitialized follows the result Purchaser reports, so a failed store setup leaves
        /// IsAvailable false.
        /// </summary>
        public override void Init(string[] productIds = null, UnityAction<bool> initializeCallback = null)
        {
            Debug.Log("MobilePurchaseManager::Init");
            Singleton<Purchaser>.Instance.InitializePurchasing(productIds, (bool success) => {
                Debug.Log("MobilePurchaseManager::InitializePurchasing callback");
                isInitialized = success;
                if (initializeCallback != null)
                    initializeCallback(success);
            });
        }
        public override bool IsAvailable()
        {
            // The opposite of the Facebook manager's platform test: purchases are available only
            // outside WebGL, and only after Init succeeded.
            return (isInitialized && (Application.platform != RuntimePlatform.WebGLPlayer));
        }

        public override void Buy(string productID, UnityAction<Purchase> onSuccess = null, UnityAction<string> onFailed = null)
        {
            if (isInProcess)
            {
                string error = "purchase in progress";
                Debug.Log("PurchaseManager::" + error);
                if (onFailed != null)
                    onFailed(error);
                return;
            }
            isInProcess = true;
            if (BeforePurchase != null)
                BeforePurchase();
            m_successCallback = onSuccess;
            m_failedCallback = onFailed;
            // Listeners are cleared before the two handlers are attached, and the store call comes
            // last so the handlers are in place when Purchaser reports back.
            Singleton<Purchaser>.Instance.ClearListeners();
            Singleton<Purchaser>.Instance.PurchaseComplete += MobilePurchaseComplete;
            Singleton<Purchaser>.Instance.PurchaseFailed += MobilePurchaseFailed;
            Singleton<Purchaser>.Instance.BuyProductID(productID);
        }
        public override void Restore(UnityAction<Purchase> onSuccess = null, UnityAction<string> onFailed = null)
        {
            m_successCallback = onSuccess;
            m_failedCallback = onFailed;
            Singleton<Purchaser>.Instance.ClearListeners();
            Singleton<Purchaser>.Instance.PurchaseComplete += MobileRestoreComplete;
            Singleton<Purchaser>.Instance.PurchaseFailed += MobileRestoreFailed;
            Singleton<Purchaser>.Instance.RestorePurchases();
        }

        /// <summary>
        /// Wraps the Product that Purchaser reported for one buy or restore.
        /// </summary>
        public class MobilePurchase : Purchase
        {
            public Product product { get; private set; }
            public MobilePurchase(Product product) : base()
            {
                this.product = product;
            }
        }
    }
}
