/*
 * Runs purchases for Facebook canvas (WebGL) play through the Facebook Unity SDK. When the player
 * is logged in, Buy opens the Facebook pay dialog and turns the raw JSON of the pay result into an
 * FBPurchase for the success callback. Restore lists the app's purchases with a Graph API GET and
 * reports each one as its own FBPurchase, and Consume posts a purchase token back to the Graph
 * API. The shared isInProcess flag turns away a second Buy until the pay callback or a failed
 * login clears it, and the BeforePurchase and AfterPurchase hooks bracket the purchase attempt.
 */
using Boomlagoon.JSON;
using controls;
using Facebook.Unity;
using network;
using UnityEngine;
namespace GalreTro
{
    public class FBPurchaseManager : PurchaseManager
    {
        public FBPurchaseManager() : base()
        {

        }
		 /// <summary>
		 /// Needs no store setup, so it marks the manager initialized and reports success at once;
		 /// whether a purchase can actually happen is decided by IsAvailable.
		 /// </summary>
		 public override void Init(string[] productIds = null, UnityEngine.Events.UnityAction<bool> initializeCallback = null)
        {
            Debug.Log("FBPurchaseManager::Init");
            isInitialized = true;
            if (initializeCallback != null)
                initializeCallback.Invoke(true);
        }
        public override bool IsAvailable()
        {
            // All three conditions must hold: Init has run, the build runs as WebGL, and the SDK
            // has a logged-in user; if any one is false, purchases are unavailable.
            return isInitialized && (Application.platform == RuntimePlatform.WebGLPlayer) && FB.IsLoggedIn;
        }
        public override void Buy(string productID, UnityEngine.Events.UnityAction<Purchase> onSuccess = null, UnityEngine.Events.UnityAction<string> onFailed = null)
        {
            // Only one Buy may run at a time, so a call made while another awaits its callback
            // fails at once; it leaves isInProcess alone and raises no hooks, so the running
            // purchase keeps its state.
            if (isInProcess)
            {
                string error = "purchase in progress";
                Debug.Log("PurchaseManager::" + error);
                if (onFailed != null)
                    onFailed(error);
                return;
            }
            // Set before any asynchronous step so that calls arriving during the login or pay
            // dialog are turned away; it is cleared in the pay callback or when login fails.
            isInProcess = true;
            if (BeforePurchase != null)
                BeforePurchase();
            if (!FB.IsLoggedIn)
            {
                // The pay dialog needs a logged-in user, so the login flow runs first; on success
                // Buy is called again with the same arguments, and on failure the attempt ends
                // with AfterPurchase, a cleared flag and the "not connected" error.
                utils.facebook.FBManager.ConnectToFacebook((bool isConnected) =>
                {
                    // Connect callback
                    if (isConnected && FB.IsLoggedIn)
                    {
                        // ok - continue
                        Buy(productID, onSuccess, onFailed);
                    }
                    else
                    {
                        // connection failed
                        string error = "not connected";
                        Debug.LogError("fb payment failed: " + error);
                        if (AfterPurchase != null)
                            AfterPurchase();
                        isInProcess = false;
                        if (onFailed != null)
                            onFailed(error);
                    }
                });
            }
            else
            {
                // Opens the pay dialog for the product id with the "purchaseiap" action, passing
                // null for quantity and request id.
                FB.Canvas.PayWithProductId(productId: productID
                    , action: "purchaseiap"
                    , quantity: null
                    , requestId: null
                    , callback: (IPayResult payResult) =>
                    {
                        // Cleared before anything else, so every outcome of the dialog (success,
                        // cancel or error) frees the manager for the next Buy.
                        isInProcess = false;
                        Debug.Log("payResult.RawResult " + payResult.RawResult);
                        // A cancelled dialog counts as a failure even when there is no error text;
                        // in that case onFailed receives payResult.Error, which may be empty.
                        bool success = !payResult.Cancelled && string.IsNullOrEmpty(payResult.Error);
                        if (success)
                        {
                            // parsing fb api response to FBPurchase class
                            JSONObject jsonResult = JSONObject.Parse(payResult.RawResult);
                            // response object check
                            jsonResult = jsonResult.GetObject("response");
                            // The payment fields sit under a "response" object; when GetObject
                            // yields none, the payment is reported to onFailed as "null response".
                            if (jsonResult != null)
                            {
                                // The five string fields are copied as read, and purchase_token is
                                // the field Consume later needs.
                                FBPurchase purchaseResult = new FBPurchase(
                                                    jsonResult.GetString("product_id"),
                                                    jsonResult.GetString("signed_request"),
                                                    jsonResult.GetString("payment_id"),
                                                    jsonResult.GetString("developer_payload"),
                                                    jsonResult.GetString("purchase_token"));
                                // AfterPurchase runs before the success callback, so the hooks are
                                // unwound before the caller reacts to the purchase.
                                if (AfterPurchase != null)
                                    AfterPurchase();
                                if (onSuccess != null)
                                    onSuccess(purchaseResult);
                            }
                            else
                            {
                                Debug.Log("fb payment failed: " + "fbResponse == null");
                                if (AfterPurchase != null)
                                    AfterPurchase();
                                if (onFailed != null)
                                    onFailed("null response");
                            }
                        }
                        else
                        {
                            Debug.Log("fb payment failed: " + payResult.Error);
                            if (AfterPurchase != null)
                                AfterPurchase();
                            if (onFailed != null)
                                onFailed(payResult.Error);
                        }
                    }
                );
            }
        }
        /// <summary>
        /// Uses the same login-then-retry pattern as Buy, but with no isInProcess guard and no
        /// hooks, so it can run while a purchase is open.
        /// </summary>
        public override void Restore(UnityEngine.Events.UnityAction<Purchase> onSuccess = null, UnityEngine.Events.UnityAction<string> onFailed = null)
        {
            if (!FB.IsLoggedIn)
            {
                utils.facebook.FBManager.ConnectToFacebook((bool isConnected) =>
                {
                    // Connect callback
                    if (isConnected && FB.IsLoggedIn)
                    {
                        // ok - continue
                        Restore(onSuccess, onFailed);
                    }
                    else
                    {
                        // connection failed
                        string error = "not connected";
                        Debug.LogError("fb restore failed: " + error);
                        if (onFailed != null)
                            onFailed(error);
                    }
                });
            }
            else
            {
                // Requests the app's purchase list from the Graph API with the client token in the
                // query string; the reply's "data" array holds one object per purchase.
                FB.API(string.Format("/app/purchases?access_toke={0}", FB.ClientToken), HttpMethod.GET, delegate (IGraphResult purchasesResult) {
                    Debug.Log("purchasesResult.RawResult");
                    Debug.Log(purchasesResult.RawResult);
                    bool success = string.IsNullOrEmpty(purchasesResult.Error);
                    if (success)
                    {
                        JSONObject jsonResult = JSONObject.Parse(purchasesResult.RawResult);
                        // onSuccess fires once for each listed purchase, so three purchases give
                        // three calls and an empty array gives none; no completion signal follows
                        // the loop.
                        foreach (JSONValue p in jsonResult.GetArray("data"))
                        {
                            JSONObject purchase = p.Obj;
                            FBPurchase purchaseResult = new FBPurchase(
                                                                    purchase.GetString("product_id"),
                                                                    purchase.GetString("signed_request"),
                                                                    purchase.GetString("payment_id"),
                                                                    purchase.GetString("developer_payload"),
                                                                    purchase.GetString("purchase_token"));
                            if (onSuccess != null)
                                onSuccess(purchaseResult);
                        }
                    }
                    else
                    {
                        Debug.LogError("fb restore purchases failed: " + purchasesResult.Error);
                        if (onFailed != null)
                            onFailed(purchasesResult.Error);
                    }
                });
            }
        }
        /// <summary>
        /// Expects an FBPurchase because it needs the purchase token; the token goes into the path
        /// of a Graph API POST, and the consume counts as successful when the reply has no error
        /// text.
        /// </summary>
        public override void Consume(Purchase purchase, UnityEngine.Events.UnityAction onSuccess = null, UnityEngine.Events.UnityAction<string> onFailed = null)
        {
            string purchaseToken = ((FBPurchase)purchase).purchaseToken;
            FB.API(string.Format("/{0}/consume?access_toke={1}", purchaseToken, FB.ClientToken), HttpMethod.POST, delegate (IGraphResult consumeResult) {
                Debug.Log("consumeResult.RawResult");
                Debug.Log(consumeResult.RawResult);
                bool success = string.IsNullOrEmpty(consumeResult.Error);
                if (success)
                {
                    if (onSuccess != null)
                        onSuccess();
                }
                else
                {
                    Debug.LogError("fb consume purchase failed: " + consumeResult.Error);
                    if (onFailed != null)
                        onFailed(consumeResult.Error);
                }
            });
        }
        /// <summary>
        /// Holds the fields of one Facebook payment, filled either from the pay dialog or from the
        /// purchase list; the setters are private, so the values are fixed at construction.
        /// </summary>
        public class FBPurchase : Purchase
        {
            public string productID { get; private set; }
            public string signedRequest { get; private set; }
            public string paymentID { get; private set; }
            public string developerPayload { get; private set; }
            public string purchaseToken { get; private set; }
            public FBPurchase(string productID, string signedRequest, string paymentID, string developerPayload, string purchaseToken) : base()
            {
                this.productID = productID;
                this.signedRequest = signedRequest;
                this.paymentID = paymentID;
                this.developerPayload = developerPayload;
                this.purchaseToken = purchaseToken;
            }
        }
    }
}
