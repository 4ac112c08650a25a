using controls;
using network;
using UnityEngine;

namespace services
{
    /// <summary>
    /// Rewarded videos (IronSource). Keeps the cooldown after each video and the games a user plays before seeing any.
    /// </summary>
    public static class IronSourceManager
    {
        private const string LAST_WATCHED_KEY = "RewardedVideoWatched_";

        private static string userId;
        private static bool useUnityAds;
        // the video being shown: its reward's callback, and whether it was watched to the end
        private static System.Action<bool> showing;
        private static bool rewarded;

        public static void Init(string appUserId, bool unityAds)
        {
            userId = appUserId;
            useUnityAds = unityAds;
            Debug.LogFormat("IronSourceManager.Init user {0}, unity ads {1}", userId, useUnityAds);
            IronSource.Agent.setUserId(userId);
            IronSourceEvents.onRewardedVideoAdRewardedEvent += placement =>
            {
                rewarded = true;
                PlayerPrefs.SetInt(LAST_WATCHED_KEY + placement.getPlacementName(), MetaGameServerManager.Instance.EstimatedServerTime);
            };
            IronSourceEvents.onRewardedVideoAdClosedEvent += () =>
            {
                var onFinished = showing;
                showing = null;
                onFinished?.Invoke(rewarded);
            };
        }

        public static bool IsRewardedAvailable(VideoRewardType type)
        {
            return IronSource.Agent.isRewardedVideoAvailable() && !HasLimitReached(type) && !IsRewardedInCooldown(type);
        }

        /// <summary>New users see no videos before playing enough games.</summary>
        public static bool HasLimitReached(VideoRewardType type)
        {
            return MainUser.TotalGamesPlayed < Configurations.general.preventVideoAdsBeforeGamesPlayed;
        }

        public static bool IsRewardedInCooldown(VideoRewardType type)
        {
            return MetaGameServerManager.Instance.EstimatedServerTime < CooldownEndTime(type);
        }

        public static int CooldownEndTime(VideoRewardType type)
        {
            var cooldown = type == VideoRewardType.Coins ? Configurations.general.rvCoinCooldown : Configurations.general.secondsBetweenVideoAds;
            return PlayerPrefs.GetInt(LAST_WATCHED_KEY + type, 0) + cooldown;
        }

        /// <summary>Shows a video; onFinished(true) when it was watched to the end.</summary>
        public static void ShowRewarded(VideoRewardType type, System.Action<bool> onFinished)
        {
            if (!IronSource.Agent.isRewardedVideoAvailable())
            {
                onFinished(false);
                return;
            }
            showing = onFinished;
            rewarded = false;
            IronSource.Agent.showRewardedVideo(type.ToString());
        }
    }
}
