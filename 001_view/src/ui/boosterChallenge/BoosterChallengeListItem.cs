/*
 * Base view for a player row in the booster challenge lists. It shows the player's picture, name
 * and online dot, a challenge button, and a favorite heart. Init wires the row, and ResetPrefab
 * unwires it so a pooled row can be reused. Favorite toggles go through one static event that
 * every live row subscribes to. Each row then updates its own heart only when the event's userId
 * matches its own.
 */
using System;
using controls;
using network;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ui.notifications;
using ui.screens;
using utils;

namespace ui.boosterChallenge
{
    public class BoosterChallengeListItem : MonoBehaviour, IResettable
    {
        public delegate void FavoritesButtonClickedAction(bool isAddToFavorites, string userId, string playerName, string picUrl, bool isOnline);
        /// <summary>
        /// Static, so a single invocation reaches every subscribed row across all lists.
        /// </summary>
        public static event FavoritesButtonClickedAction FavoritesButtonClicked;

        protected ImageLoader playerImage;
        private Button challengeButton;
        
        private string userId;
        private string playerName;
        private string picUrl;
        private bool isOnline;

        private Button favoritesButton;
        private GameObject emptyHeart;
        private GameObject fullHeart;
        
        /// <summary>
        /// This clears every subscriber at once, including any that are not rows.
        /// </summary>
        public static void RemoveFavoritesButtonClickedListeners()
        {
            FavoritesButtonClicked = null;
        }

        void OnDestroy()
        {
            FavoritesButtonClicked -= FavoritesButtonClickedListener;
        }
        
        /// <summary>
        /// Init adds listeners each time it runs. Without this reset, a reused row would stack
        /// duplicate click handlers and event subscriptions.
        /// </summary>
        public virtual void ResetPrefab()
        {
            if (challengeButton != null)
                challengeButton.onClick.RemoveAllListeners();

            if (favoritesButton != null)
                favoritesButton.onClick.RemoveAllListeners();

            FavoritesButtonClicked -= FavoritesButtonClickedListener;
        }

        protected void Init(string userId, string playerName, string picUrl = null, bool isOnline = false)
        {
            playerImage = transform.Find("Image/PlayerImage").GetComponent<ImageLoader>();
            challengeButton = transform.Find("ChallengeButton").GetComponent<Button>();
            favoritesButton = transform.Find("Heart").GetComponent<Button>();

            emptyHeart = favoritesButton.transform.Find("Empty").gameObject;
            fullHeart = favoritesButton.transform.Find("Full").gameObject;
            
            this.userId = userId;
            // A null name is stored as empty so the label and the event payload never carry null.
            this.playerName = string.IsNullOrEmpty(playerName) ? string.Empty : playerName;
            this.picUrl = picUrl;
            this.isOnline = isOnline;
            
            if (string.IsNullOrEmpty(picUrl))
            {
                playerImage.SetToDefault();
            }
            else
            {
                playerImage.LoadImage(picUrl);
            }

            transform.Find("Online").gameObject.SetActive(isOnline);
            
            transform.Find("PlayerName").GetComponent<MMText>().text = this.playerName;
            
            bool favoriteChecked = IsFavoriteChecked();
            emptyHeart.SetActive(!favoriteChecked);
            fullHeart.SetActive(favoriteChecked);
            
            favoritesButton.onClick.AddListener(OnFavoriteClicked);
            
            // These lines undo the "Sent!" state that a previous use of a pooled row may have left
            // behind.
            challengeButton.GetComponentInChildren<TMP_Text>().text = "Challenge";
            challengeButton.interactable = true;
            challengeButton.onClick.AddListener(SendChallenge);
            
            FavoritesButtonClicked += FavoritesButtonClickedListener;
        }

        private bool IsFavoriteChecked()
        {
            return PopupBoosterChallenge.Instance.FavoriteUserIds.Contains(userId);
        }

        private void SendChallenge()
        {
            // When the pre-push request popup is due, it is shown instead and no challenge is
            // sent. The button stays active so the player can try again.
            if (PopupPrePushRequest.IsNeedToShowPopup(true))
            {
                PopupPrePushRequest.Show();
                return;
            }
            
            // The button is disabled after sending to block repeat challenges to the same user
            // from this row.
            challengeButton.interactable = false;
            challengeButton.transform.Find("Text").GetComponent<TMP_Text>().text = "Sent!";

            PhotonNetworkManager.Instance.ChallengeFriend(new string[] { userId});
        }

        private void OnFavoriteClicked()
        {
            bool addToFavorites = !IsFavoriteChecked();

            // The limit applies only when adding. For example, with a maximum of 10 and 10
            // favorites stored, the add is refused with a message.
            if (addToFavorites && PopupBoosterChallenge.Instance.FavoriteUserIds.Count >= Configurations.general.maxFavoritePlayers)
            {
                NotificationsManager.Instance.EnqueueInfoMessage("Favorites Full", $"You can only have {Configurations.general.maxFavoritePlayers} favorites players");
                return;
            }

            // Removal needs confirmation, and the event is raised only from the Yes callback. If
            // the popup is dismissed some other way, nothing changes.
            if (!addToFavorites)
            {
                var confirmPopup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupConfirmation)
                    .GetComponent<PopupConfirmation>();
                
                confirmPopup.SetText("Remove from favorites?");

                confirmPopup.onYes = () =>
                {
                    confirmPopup.Close();

                    FavoritesButtonClicked?.Invoke(addToFavorites, userId, playerName, picUrl, isOnline);
                };
                
                return;
            }

            // This handler does not change its own heart; it changes through the listener below,
            // like every other row's.
            FavoritesButtonClicked?.Invoke(addToFavorites, userId, playerName, picUrl, isOnline);

        }

        private void FavoritesButtonClickedListener(bool isAddToFavorites, string userId, string playerName, string picUrl, bool isOnline)
        {
            // The same user can appear in more than one row, and each matching row flips its
            // heart.
            if (this.userId != userId)
                return;

            emptyHeart.SetActive(!isAddToFavorites);
            fullHeart.SetActive(isAddToFavorites);
        }
    }
}
