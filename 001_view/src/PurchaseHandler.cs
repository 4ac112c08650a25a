/*
 * Sets up the game-level purchase handler together with the PurchaseManager beneath it. Create
 * chooses the Facebook or mobile handler using the same platform test that PurchaseManager uses,
 * collects the store's product ids for the current platform, and starts PurchaseManager. Only when
 * that reports success does the handler's Init run, after which the callback and OnInitialized
 * fire. Create also sets the manager's hooks so that DisconnectionHandler.IsProhibitShow is set
 * during a purchase and cleared afterwards.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Models;
using network;
using UnityEngine;
using UnityEngine.Events;

public class PurchaseHandler : MonoBehaviour
{
    public bool isInitialized { get; protected set; }

    public static PurchaseHandler Instance { get; private set; }

    public event Action OnInitialized;

    public static void Create(UnityAction<bool> initializeCallback = null)
    {
        if (Instance == null)
        {
            GameObject pmGO = new GameObject("PurchaseHandler");
            if (controls.BootManager.IsFB || Application.platform == RuntimePlatform.WebGLPlayer)
            {
                Instance = pmGO.AddComponent<FBPurchaseHandler>();
            }
            else
            {
                Instance = pmGO.AddComponent<MobilePurchaseHandler>();
            }
        }
        // Every platform other than iOS, WebGL included, takes the Android id of each store item.
        bool isIOS = Application.platform == RuntimePlatform.IPhonePlayer;
        List<string> storeProductIds = new List<string>();
        var storeitems = controls.Configurations.general.store.GetAllItems();
        foreach (var item in storeitems)
        {
            storeProductIds.Add(isIOS ? item.iosId : item.androidId);
        }
        
        GalreTro.PurchaseManager.Create(controls.BootManager.IsFB, storeProductIds.ToArray(), (bool success) =>
        {
            Debug.Log("PurchaseHandler::Init callback success = " + success);
            if (success)
                Instance.Init();
            // Set after Init runs; both outcomes still reach the callback and OnInitialized, so
            // listeners must check success themselves.
            Instance.isInitialized = success;
            if (initializeCallback != null)
                initializeCallback(success);
            if (Instance.OnInitialized != null)
                Instance.OnInitialized();
            
        });

        // Assigned after PurchaseManager.Create, replacing any earlier hooks; the managers above
        // call them only from Buy or its result handlers.
        GalreTro.PurchaseManager.Instance.BeforePurchase = () =>
        {
            ui.notifications.DisconnectionHandler.IsProhibitShow = true;
        };
        GalreTro.PurchaseManager.Instance.AfterPurchase = () =>
        {
            ui.notifications.DisconnectionHandler.IsProhibitShow = false;
        };
    }
    
    public virtual void Init()
    {
    }
    

    public virtual void Buy(string productID, string specialOfferId, UnityAction<string, MetaGameNetworkResponse> onSuccess = null, UnityAction<string, MetaGameNetworkResponse> onFailed = null)
    {
    }
    public virtual void Restore()
    {
    }
}
