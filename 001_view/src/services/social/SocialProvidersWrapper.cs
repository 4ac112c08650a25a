using System;

namespace services.social
{
    /// <summary>
    /// The platform's social service (Google Play Games, Game Center) behind one front.
    /// A platform without one has no provider: nobody signs in there.
    /// </summary>
    public static class SocialProvidersWrapper
    {
        public static event Action<bool> onLogin;

        private static ISocialServiceProvider provider;

        public static bool IsSignedIn => provider != null && provider.IsSignedIn;

        public static void SetProvider(ISocialServiceProvider socialServiceProvider)
        {
            provider = socialServiceProvider;
        }

        public static void RemoveAllLoginListeners()
        {
            onLogin = null;
        }

        public static void LogIn()
        {
            if (provider == null)
            {
                OnLogin(false);
                return;
            }
            provider.Login(OnLogin);
        }

        public static void ShowAchievements()
        {
            if (provider != null)
            {
                provider.ShowAchievements();
            }
        }

        private static void OnLogin(bool result)
        {
            if (onLogin != null)
            {
                onLogin(result);
            }
        }
    }
}
