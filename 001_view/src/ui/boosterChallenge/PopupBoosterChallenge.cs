using System.Collections.Generic;
using DG.Tweening;
using network;
using Newtonsoft.Json;
using services;
using ui.screens;
using UnityEngine;

namespace ui.boosterChallenge
{
    public class PopupBoosterChallenge : PopupItem
    {
        public static PopupBoosterChallenge Instance { get; private set; }

        public List<string> FavoriteUserIds { get; private set; } = new List<string>();

        private GameObject loading;
        private Transform favoritesContent;
        private Transform recentContent;

        private void Awake()
        {
            Instance = this;
            allowedPopupOnTop = new List<AppPlace> { AppPlace.PopupConfirmation, AppPlace.PopupStats };
            loading = content.Find("Loading").gameObject;
            favoritesContent = content.Find("Favorites/ScrollView/Viewport/Content");
            recentContent = content.Find("Recent/ScrollView/Viewport/Content");
            BoosterChallengeListItem.FavoritesButtonClicked += OnFavoritesButtonClicked;
        }

        public override void OnDestroy()
        {
            BoosterChallengeListItem.FavoritesButtonClicked -= OnFavoritesButtonClicked;
            base.OnDestroy();
        }

        public override Tween Enter()
        {
            ShowLoading();
            MetaGameServerManager.Instance.GetBoosterChallengeData(r =>
            {
                HideLoading();
                if (!r.isSuccessful)
                {
                    return;
                }
                var favorites = r.responseData["favorites"] != null ? JsonConvert.DeserializeObject<List<ChallengeData>>(r.responseData["favorites"].ToString()) : new List<ChallengeData>();
                var recent = r.responseData["recent"] != null ? JsonConvert.DeserializeObject<List<ChallengeData>>(r.responseData["recent"].ToString()) : new List<ChallengeData>();
                FavoriteUserIds = favorites.ConvertAll(f => f.userId);
                Fill(favoritesContent, favorites);
                Fill(recentContent, recent);
            });
            return base.Enter();
        }

        private void Fill(Transform container, List<ChallengeData> list)
        {
            Transform template = container.GetChild(0);
            for (int i = container.childCount - 1; i > 0; i--)
            {
                Destroy(container.GetChild(i).gameObject);
            }
            template.gameObject.SetActive(false);
            foreach (var data in list)
            {
                var item = Instantiate(template, container).GetComponent<ChallengeDataListItem>();
                item.gameObject.SetActive(true);
                item.Init(data.userId, data.fbUserId, data.userName, data.picUrl, data.isOnline);
                item.SetShowStats();
            }
        }

        private void OnFavoritesButtonClicked(bool isAddToFavorites, string userId, string playerName, string picUrl, bool isOnline)
        {
            if (isAddToFavorites && !FavoriteUserIds.Contains(userId))
            {
                FavoriteUserIds.Add(userId);
            }
            else if (!isAddToFavorites)
            {
                FavoriteUserIds.Remove(userId);
            }
            MetaGameServerManager.Instance.SetFavoritePlayers(FavoriteUserIds);
        }

        public void ShowLoading()
        {
            loading.SetActive(true);
        }

        public void HideLoading()
        {
            loading.SetActive(false);
        }
    }
}
