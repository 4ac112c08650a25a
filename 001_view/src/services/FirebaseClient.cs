using System;
using System.Collections;
using System.Threading.Tasks;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;

namespace services
{
    /// <summary>
    /// Signs in to Firebase with the custom token the meta-game server gives (responses' "firebaseToken"),
    /// for the team chat's realtime database.
    /// </summary>
    public class FirebaseClient : Singleton<FirebaseClient>
    {
        // called when a new token signed the user in again
        public Action firebaseReconnectCallback;

        private string currentToken;
        private bool initialized;

        public string token
        {
            get { return currentToken; }
            set
            {
                if (value == currentToken)
                {
                    return;
                }
                currentToken = value;
                if (initialized)
                {
                    SignIn(success =>
                    {
                        if (success && firebaseReconnectCallback != null)
                        {
                            firebaseReconnectCallback();
                        }
                    });
                }
            }
        }

        public void Init()
        {
            initialized = true;
            if (currentToken != null && !IsSignedIn())
            {
                SignIn(null);
            }
        }

        public bool IsSignedIn()
        {
            return FirebaseAuth.DefaultInstance.CurrentUser != null;
        }

        public void ReSignIn(Action<bool> callback)
        {
            FirebaseAuth.DefaultInstance.SignOut();
            SignIn(callback);
        }

        public DatabaseReference GetRealtimeDBReference(string path)
        {
            return FirebaseDatabase.DefaultInstance.GetReference(path);
        }

        private void SignIn(Action<bool> callback)
        {
            if (currentToken == null)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }
            StartCoroutine(WaitForSignIn(FirebaseAuth.DefaultInstance.SignInWithCustomTokenAsync(currentToken), callback));
        }

        private IEnumerator WaitForSignIn(Task<FirebaseUser> signIn, Action<bool> callback)
        {
            while (!signIn.IsCompleted)
            {
                yield return null;
            }
            var success = !signIn.IsFaulted && !signIn.IsCanceled;
            Debug.LogFormat("Firebase sign in {0}", success ? "succeeded" : "failed: " + signIn.Exception);
            if (callback != null)
            {
                callback(success);
            }
        }
    }
}
