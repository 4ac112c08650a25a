using System.Collections.Generic;
using controls;
using network;
using UnityEngine;

namespace services
{
    /// <summary>
    /// Rewarded videos (IronSource). Keeps the cooldown after each video and the games a user plays before seeing any.
    /// This platform has no ad network, so no video is ever ready.
    /// </summary>
    public static class IronSourceManager
    {
        private const string LAST_WATCHED_KEY = "RewardedVideoWatched_";

        private static string userId;
        private static bool useUnityAds;
        // videos ready to show; no ad network on this platform loads any
        private static readonly HashSet<VideoRewardType> loaded = new HashSet<VideoRewardType>();

        public static void Init(string appUserId, bool unityAds)
        {
            userId = appUserId;
            useUnityAds = unityAds;
            Debug.LogFormat("IronSourceManager.Init user {0}, unity ads {1}: no ad network on {2}", userId, useUnityAds, Application.platform);
        }

        public static bool IsRewardedAvailable(VideoRewardType type)
        {
            return loaded.Contains(type) && !HasLimitReached(type) && !IsRewardedInCooldown(type);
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
            if (!loaded.Contains(type))
            {
                onFinished(false);
                return;
            }
            PlayerPrefs.SetInt(LAST_WATCHED_KEY + type, MetaGameServerManager.Instance.EstimatedServerTime);
            loaded.Remove(type);
            onFinished(true);
        }
    }
}
