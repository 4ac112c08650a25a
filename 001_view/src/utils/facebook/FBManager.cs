using System;
using controls;
using Facebook.Unity;
using network;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace utils.facebook
{
    /// <summary>
    /// The Facebook SDK behind the game's needs: init, login (connecting the user on the meta-game server),
    /// the user's currency for web payments, and keeping the server's friends list fresh.
    /// </summary>
    public static class FBManager
    {
        private static readonly string[] READ_PERMISSIONS = { "public_profile", "email", "user_friends" };
        private const string FRIENDS_UPDATE_KEY = "FacebookFriendsUpdateTime";
        private const int FRIENDS_UPDATE_INTERVAL = 24 * 3600;

        public static bool IsLoggedIn => FB.IsLoggedIn;
        public static AccessToken AccessToken => AccessToken.CurrentAccessToken;

        // true while the login dialog waits for the user
        public static bool WaitingForUserPermissions { get; private set; }

        // the user's payment currency (null until known) and its rate to the dollar
        public static string UserCurrencyCode { get; private set; }
        public static float UserUSDToCurrencyExchange { get; private set; } = 1f;

        public static void Init(Action<bool> onInitialized, Action<bool> onHideUnity)
        {
            if (FB.IsInitialized)
            {
                onInitialized(true);
                return;
            }
            FB.Init(() =>
            {
                if (FB.IsInitialized)
                {
                    FB.ActivateApp();
                    if (FB.IsLoggedIn)
                    {
                        RequestCurrency();
                    }
                }
                onInitialized(FB.IsInitialized);
            }, isUnityShown => onHideUnity(isUnityShown));
        }

        /// <summary>Logs in to Facebook and connects the user to it on the meta-game server.</summary>
        public static void ConnectToFacebook(Action<bool> callback)
        {
            WaitingForUserPermissions = true;
            FB.LogInWithReadPermissions(READ_PERMISSIONS, result =>
            {
                WaitingForUserPermissions = false;
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
                {
                    Debug.LogFormat("Facebook login failed. cancelled: {0} error: {1}", result.Cancelled, result.Error);
                    callback(false);
                    return;
                }
                RequestCurrency();
                MetaGameServerManager.Instance.FBConnect(result.AccessToken.TokenString, response =>
                {
                    if (response.isSuccessful)
                    {
                        PlayerPrefs.SetInt(FRIENDS_UPDATE_KEY, MetaGameServerManager.Instance.EstimatedServerTime);
                    }
                    callback(response.isSuccessful);
                });
            });
        }

        /// <summary>The app-invite dialog; the callback (if any) tells whether invites were sent.</summary>
        public static void InvitePanelAppInvite(Action<bool> callback)
        {
            if (!IsLoggedIn)
            {
                ConnectToFacebook(connected =>
                {
                    if (connected)
                    {
                        InvitePanelAppInvite(callback);
                    }
                    else if (callback != null)
                    {
                        callback(false);
                    }
                });
                return;
            }
            FB.LogAppEvent("app_invite_opened");
            if (callback != null)
            {
                callback(true);
            }
        }

        public static void OnBackToContext()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
        }

        /// <summary>Sends the Facebook friends to the server once a day.</summary>
        public static void UpdateFacebookFriendsIfNeeded()
        {
            if (!IsLoggedIn || AccessToken == null)
            {
                return;
            }
            var now = MetaGameServerManager.Instance.EstimatedServerTime;
            if (now - PlayerPrefs.GetInt(FRIENDS_UPDATE_KEY, 0) < FRIENDS_UPDATE_INTERVAL)
            {
                return;
            }
            PlayerPrefs.SetInt(FRIENDS_UPDATE_KEY, now);
            MetaGameServerManager.Instance.UpdateFacebookFriends(AccessToken.TokenString);
        }

        private static void RequestCurrency()
        {
            FB.API("/me?fields=currency", HttpMethod.GET, result =>
            {
                if (!string.IsNullOrEmpty(result.Error) || string.IsNullOrEmpty(result.RawResult))
                {
                    return;
                }
                var currency = JObject.Parse(result.RawResult)["currency"];
                if (currency != null)
                {
                    UserCurrencyCode = (string)currency["user_currency"];
                    UserUSDToCurrencyExchange = (float)currency["usd_exchange_inverse"];
                }
            });
        }
    }
}
