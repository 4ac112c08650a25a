using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

namespace GalreTro
{
    // The Unity IAP store listener: initialises the store with the game's products, starts purchases and
    // reports their outcome through PurchaseComplete / PurchaseFailed.
    public class Purchaser : Singleton<Purchaser>, IStoreListener
    {
        public event Action<Product> PurchaseComplete;
        public event Action<string> PurchaseFailed;

        private IStoreController storeController;
        private IExtensionProvider storeExtensionProvider;
        private UnityAction<bool> initializeCallback;

        private bool IsInitialized()
        {
            return storeController != null && storeExtensionProvider != null;
        }

        public void InitializePurchasing(string[] productIds, UnityAction<bool> callback)
        {
            initializeCallback = callback;
            if (IsInitialized())
            {
                callback?.Invoke(true);
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var productId in productIds)
            {
                builder.AddProduct(productId, ProductType.Consumable);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public void ClearListeners()
        {
            PurchaseComplete = null;
            PurchaseFailed = null;
        }

        public Product GetProduct(string productId)
        {
            return IsInitialized() ? storeController.products.WithID(productId) : null;
        }

        public void BuyProductID(string productId)
        {
            Product product = GetProduct(productId);
            if (product != null && product.availableToPurchase)
            {
                Debug.Log("Purchaser: buying " + productId);
                storeController.InitiatePurchase(product);
            }
            else
            {
                PurchaseFailed?.Invoke(IsInitialized() ? "product not available: " + productId : "store not initialized");
            }
        }

        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                PurchaseFailed?.Invoke("store not initialized");
                return;
            }
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions(result =>
                {
                    Debug.Log("Purchaser: restore finished " + result);
                });
            }
        }

        // A consumable stays pending until the server has credited it.
        public void ConsumeProduct(Product product)
        {
            storeController.ConfirmPendingPurchase(product);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("Purchaser: initialized");
            storeController = controller;
            storeExtensionProvider = extensions;
            initializeCallback?.Invoke(true);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("Purchaser: initialization failed " + error);
            initializeCallback?.Invoke(false);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            Debug.Log("Purchaser: purchased " + args.purchasedProduct.definition.id);
            PurchaseComplete?.Invoke(args.purchasedProduct);
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            string productId = product != null ? product.definition.id : "unknown product";
            Debug.Log("Purchaser: purchase of " + productId + " failed: " + failureReason);
            PurchaseFailed?.Invoke(failureReason.ToString());
        }
    }
}
