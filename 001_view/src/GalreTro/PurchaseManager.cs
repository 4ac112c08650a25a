/*
 * Acts as the base class and the factory for the platform purchase managers. On its first call,
 * Create puts one manager on a new GameObject, choosing the Facebook variant when isFB is set or
 * the build is WebGL and the mobile variant otherwise; it runs Init on every call. The virtual
 * members here are no-op defaults that the variants override.
 */
using UnityEngine;
using UnityEngine.Events;
namespace GalreTro
{
    public class PurchaseManager : MonoBehaviour
    {
        /// <summary>
        /// Hooks that the subclasses raise around a Buy; PurchaseHandler assigns them.
        /// </summary>
        public UnityAction BeforePurchase;
        public UnityAction AfterPurchase;
        public PurchaseManager() : base()
        {
            
        }
        public bool isInitialized { get; protected set; }
        public bool isInProcess { get; protected set; }
        public static PurchaseManager Instance { get; private set; }
        public static void Create(bool isFB, string[] productIds = null, UnityAction<bool> initializeCallback = null)
        {
            Debug.Log("PurchaseManager::Init");
            // Later calls keep the existing instance, so the platform chosen first stays, but Init
            // still runs again with the new product ids and callback.
            if (Instance == null)
            {
                GameObject pmGO = new GameObject("PurchaseManager");
                if (isFB || Application.platform == RuntimePlatform.WebGLPlayer)
                    Instance = pmGO.AddComponent<FBPurchaseManager>();
                else
                    Instance = pmGO.AddComponent<MobilePurchaseManager>();
            }
            Instance.Init(productIds, initializeCallback);
        }

        private void Awake()
        {
            isInProcess = false;
        }

        /// <summary>
        /// Returns false by default, so a bare PurchaseManager never reports purchases as possible.
        /// </summary>
        public virtual bool IsAvailable()
        {
            return false;
        }

        public virtual void Init(string[] productIds = null, UnityAction<bool> initializeCallback = null)
        {
        }
        public virtual void Buy(string productID, UnityAction<Purchase> onSuccess = null, UnityAction<string> onFailed = null)
        {
        }
        public virtual void Restore(UnityAction<Purchase> onSuccess = null, UnityAction<string> onFailed = null)
        {
        }
        public virtual void Consume(Purchase purchase, UnityAction onSuccess = null, UnityAction<string> onFailed = null)
        {
        }

        /// <summary>
        /// Empty base for the platform purchase records; the Facebook Consume casts it back to
        /// FBPurchase.
        /// </summary>
        public class Purchase
        {
            public Purchase()
            {
            }
        }
        
    }
}
