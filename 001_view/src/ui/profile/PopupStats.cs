using System.Collections.Generic;
using controls;
using Match3Engine.Data;
using network;
using services;
using TMPro;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace ui.profile
{
    public class PopupStats : PopupItem
    {
        private static readonly Dictionary<string, UserState> userCache = new Dictionary<string, UserState>();

        private GameObject loading;
        private Button challengeButton;
        private UserState shownUser;

        public static void ClearUserCache()
        {
            userCache.Clear();
        }

        private void Awake()
        {
            appPlace = AppPlace.PopupStats;
            loading = content.Find("Loading").gameObject;
            challengeButton = content.Find("ChallengeButton").GetComponent<Button>();
            challengeButton.onClick.AddListener(() =>
            {
                challengeButton.interactable = false;
                PhotonNetworkManager.Instance.ChallengeFriend(new[] { shownUser.userId });
            });
        }

        public void LoadAndShowUserStats(string userId, bool isInPhase = false)
        {
            UserState cached;
            if (userCache.TryGetValue(userId, out cached))
            {
                ShowStats(cached, true);
                return;
            }

            loading.SetActive(true);
            MetaGameServerManager.Instance.GetPublicUserState(userId, isInPhase, userState =>
            {
                if (isDestroyed)
                {
                    return;
                }
                loading.SetActive(false);
                if (userState == null)
                {
                    BackClicked();
                    return;
                }
                userCache[userId] = userState;
                ShowStats(userState, true);
            });
        }

        public void ShowStats(UserState userState, bool showChallengeButton = false)
        {
            shownUser = userState;
            loading.SetActive(false);
            challengeButton.gameObject.SetActive(showChallengeButton && !AppManager.Flow.IsInGame);
            challengeButton.interactable = true;

            content.Find("Name").GetComponent<MMText>().text = userState.userName;
            SetValue("Trophies", userState.trophies);
            if (userState.stats != null)
            {
                SetValue("GamesWon", userState.stats.gamesWon);
                SetValue("GamesPlayed", userState.stats.gamesWon + userState.stats.gamesLost);
                SetValue("WinStreak", userState.stats.longestWinStreak ?? 0);
                SetValue("HighestScore", userState.stats.highestGameScore ?? 0);
            }

            var image = content.Find("Image/PlayerImage").GetComponent<ImageLoader>();
            string pictureUrl = userState.PictureUrl();
            if (string.IsNullOrEmpty(pictureUrl))
            {
                image.SetToDefault();
            }
            else
            {
                image.LoadImage(pictureUrl);
            }
        }

        private void SetValue(string stat, int value)
        {
            content.Find("Stats/" + stat + "/Value").GetComponent<TMP_Text>().text = value.AddCommasToNumber();
        }
    }
}
