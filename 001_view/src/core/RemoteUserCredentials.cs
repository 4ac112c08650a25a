using UnityEngine;

namespace core
{
    /// <summary>The user id and token the meta-game server gave this device, kept in the player prefs.</summary>
    public class RemoteUserCredentials
    {
        private const string USER_ID_KEY = "userId";
        private const string USER_TOKEN_KEY = "userToken";

        public string userId;
        public string userToken;

        public static RemoteUserCredentials GetFromLocalStorage()
        {
            return new RemoteUserCredentials
            {
                userId = PlayerPrefs.HasKey(USER_ID_KEY) ? PlayerPrefs.GetString(USER_ID_KEY) : null,
                userToken = PlayerPrefs.HasKey(USER_TOKEN_KEY) ? PlayerPrefs.GetString(USER_TOKEN_KEY) : null
            };
        }

        public static void WriteToLocalStorage(string userId, string userToken)
        {
            PlayerPrefs.SetString(USER_ID_KEY, userId);
            PlayerPrefs.SetString(USER_TOKEN_KEY, userToken);
            PlayerPrefs.Save();
        }
    }
}
