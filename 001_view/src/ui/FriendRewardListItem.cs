/*
 * Fills one friend row from a FriendUserState: avatar, online marker, name, trophy count and, for
 * other players, won/lost counts and a challenge button. Init must run before any click handler,
 * because it caches the user id, trophies and buttons they read; subclasses read the protected
 * fields after calling base.Init. The challenge button sends a friend challenge through the
 * network manager unless a push-permission popup has to be shown first, and a click on the row
 * opens the stats popup. ResetPrefab and OnDestroy remove the listeners Init adds, so a reused row
 * does not stack handlers.
 */
using Match3Engine.Data;
using controls;
using services;
using utils;
using network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ui.notifications;
using ui.profile;

namespace ui
{
    public class FriendRewardListItem : MonoBehaviour, IResettable
    {
        
        protected ImageLoader playerImage;
        private Button challengeButton;
        private Button statsButton;
        private string playerName;
        private string picUrl;
        private bool isOnline;
        protected FriendUserState friendUserState;
        protected string userId;
        protected int trophies;


        public virtual void Init(FriendUserState friendUserState)
        {
            // Children are looked up by path on every Init, so a prefab missing one of these paths
            // fails with a null reference here or further down.
            playerImage = transform.Find("Image/PlayerImage").GetComponent<ImageLoader>();

            var userState = friendUserState.ToUserState();

            this.friendUserState = friendUserState;
            userId = friendUserState.userId;
            playerName = userState.FirstName();
            picUrl = userState.PictureUrl();

            isOnline = friendUserState.isOnline;
            trophies = friendUserState.trophies;

            // A null or empty picture URL falls back to the default avatar instead of starting a
            // load.
            if (string.IsNullOrEmpty(picUrl))
            {
                playerImage.SetToDefault();
            }
            else
            {
                playerImage.LoadImage(picUrl);
            }

            transform.Find("Online").gameObject.SetActive(isOnline);

            // Compares with the signed-in user's id; the user's own row shows "You" and skips the
            // head-to-head counts and the challenge button.
            var isMe = userId == MainUser.Instance.GetUserState().userId;

            transform.Find("PlayerName").GetComponent<MMText>().text = isMe ? "You" : playerName;
            transform.Find("Trophies").GetComponent<TMP_Text>().text = $"{trophies}";

            if (!isMe)
            {
                transform.Find("Won/Text").GetComponent<TMP_Text>().text = (friendUserState.wonAgainst).ToString();
                // Losses are derived as played minus won, e.g. 7 played and 4 won shows 3 lost.
                transform.Find("Lost/Text").GetComponent<TMP_Text>().text = (friendUserState.playedAgainst - friendUserState.wonAgainst).ToString();

                challengeButton = transform.Find("ChallengeButton").GetComponent<Button>();
                challengeButton.GetComponentInChildren<TMP_Text>().text = "Challenge";
                challengeButton.interactable = true;
                // A listener is added on every Init, which is why ResetPrefab clears all listeners
                // before the row is reused.
                challengeButton.onClick.AddListener(SendChallenge);
            }

            statsButton = transform.GetComponent<Button>();
            statsButton.onClick.AddListener(ShowStats);

            // Disables the avatar frame's own Button so it does not handle taps on the picture.
            playerImage.transform.parent.GetComponent<Button>().enabled = false;
        }

        void SendChallenge()
        {
            // When the push-permission popup is due, it takes precedence and no challenge is sent;
            // the user has to tap again afterwards.
            if (PopupPrePushRequest.IsNeedToShowPopup(true))
            {
                PopupPrePushRequest.Show();
                return;
            }

            // The button is disabled and relabelled before sending, so a row sends one challenge
            // until Init runs again and makes it interactable.
            challengeButton.interactable = false;
            challengeButton.transform.Find("Text").GetComponent<TMP_Text>().text = "Sent!";
            PhotonNetworkManager.Instance.ChallengeFriend(new string[] { this.userId });
        }

        public virtual void ResetPrefab()
        {            
            if (challengeButton != null)
            {
                challengeButton.onClick.RemoveAllListeners();
            }

            if (statsButton != null)
            {
                statsButton.onClick.RemoveAllListeners();
            }
        }

        protected virtual void OnDestroy()
        {            
            if (challengeButton != null)
            {
                challengeButton.onClick.RemoveAllListeners();
            }

            if (statsButton != null)
            {
                statsButton.onClick.RemoveAllListeners();
            }
        }

        void ShowStats()
        {
            var popup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupStats).GetComponent<PopupStats>();
            // The signed-in user's stats come from local state; any other player's stats are
            // loaded by id.
            if (userId == MainUser.Instance.GetUserState().userId)
            {
                popup.ShowStats(MainUser.Instance.GetUserState());
            }
            else
            {
                popup.LoadAndShowUserStats(userId);
            }
        }
    }
}
