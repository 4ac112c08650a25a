/*
 * Slides a notification banner down from above the screen and back up, first filling one of two
 * child panels, challenge or info, from a NotificationData. Show sets the content, snaps the panel
 * to the hidden Y and returns a 0.5 s move tween to the shown Y. Hide returns the reverse tween
 * and disables both panels when it finishes. Awake must run first, since it looks up the child
 * panels that every other method uses.
 */
using UnityEngine;
using DG.Tweening;
using services;
using Match3Engine;
using utils;
using utils.facebook;
using Match3Engine.Data;
using TMPro;
using UnityEngine.UI;

namespace ui.notifications
{
    public class NotificationMessagePanel : MonoBehaviour
    {
        private const string MESSAGE_REJECT_NOT_AVAILABLE = "Can't play right now";
        private const string MESSAGE_REJECT_DECLINE = "Has declined your challenge";
        private const string MESSAGE_ACCEPTED_YOUR_CHALLENGE = "Has accepted your challenge";
        private const string MESSAGE_CHALLENGED_RECEIVED = "Has challenged you";
        private const string MESSAGE_CHALLENGE_SENT = "Challenge Sent";


        /// <summary>
        /// Anchored Y positions in UI units: 115 is above the visible area and -210 is the shown
        /// spot.
        /// </summary>
        private const float PANEL_HIDE_POSITION = 115;
        private const float PANEL_SHOW_POSITION = -210;
        private const float MESSAGE_MOVE_DURATION = 0.5f;
        private const float MESSAGE_FADE_DURATION = 0.1f;


        public const float MESSAGE_SHOW_DURATION = 3f;

        private const string DEFAULT_RIVAL_IMAGE = "https://images.example/profile/default_avatar.jpg";


        private Transform challengeMessagePanel;
        private Transform infoMessagePanel;

        public RectTransform rectTransform;

        /// <summary>
        /// If not assigned, this is taken from the avatar Image's current sprite on the first
        /// challenge, and it is used whenever no picture URL is available.
        /// </summary>
        public Sprite DEFAULT_SPRITE;

        #region InterfaceImplementation

        void Awake()
        {
            this.challengeMessagePanel = this.transform.Find("MessagePanels/ChallengeMessagePanel");
            this.infoMessagePanel = this.transform.Find("MessagePanels/InfoMessagePanel");
            this.rectTransform = this.transform.Find("MessagePanels").GetComponent<RectTransform>();

            this.DisableAllMessagePanels();
        }

        #endregion


        #region PublicMethods
        /// <summary>
        /// Resetting to the hidden position on each call makes the slide always start off-screen,
        /// even if a Hide was still moving.
        /// </summary>
        public Tween Show(NotificationData notificationData)
        {
            Debug.Log("NotificationMessagePanel show");
            PrepareMessagePanel(notificationData);
            this.rectTransform.anchoredPosition = new Vector2(0, PANEL_HIDE_POSITION);
            return this.rectTransform.DOAnchorPosY(PANEL_SHOW_POSITION, MESSAGE_MOVE_DURATION);
        }

        public Tween Hide()
        {
           // The panels stay active during the slide-up and are only disabled when the tween
           // completes.
           return this.rectTransform.DOAnchorPosY(PANEL_HIDE_POSITION, MESSAGE_MOVE_DURATION).OnComplete(this.DisableAllMessagePanels);
        }


        #endregion

        public void DisableAllMessagePanels()
        {
            Debug.Log("DisableAllMessagePanels");
            this.challengeMessagePanel.gameObject.SetActive(false);
            this.infoMessagePanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Both panels are disabled first, so at most one is active; an unknown message type leaves
        /// both off. A challenge state or rejection reason not listed below leaves the message text
        /// empty.
        /// </summary>
        public void PrepareMessagePanel(NotificationData notificationData)
        {
            DisableAllMessagePanels();

            if (notificationData.notificationMessageType == eNotificationMessageType.CHALLENGE)
            {
                this.challengeMessagePanel.gameObject.SetActive(true);
                ChallengeDetails challengeDetails = notificationData.Details<ChallengeDetails>();
                string messageText = string.Empty;
                switch (challengeDetails.state)
                {
                    case ChallengeState.SENT:
                        messageText = MESSAGE_CHALLENGED_RECEIVED;
                        break;
                   
                    case ChallengeState.Accepted:
                        messageText = MESSAGE_ACCEPTED_YOUR_CHALLENGE; 
                        break;
                    
                    case ChallengeState.Rejected:
                        if(challengeDetails.rejectionReason == ChallengeRejectionReason.Declined)
                        {
                            messageText = MESSAGE_REJECT_DECLINE;
                        }
                        else if(challengeDetails.rejectionReason == ChallengeRejectionReason.NotAvailable)
                        {
                            messageText = MESSAGE_REJECT_NOT_AVAILABLE;
                        }
						else if (challengeDetails.rejectionReason == ChallengeRejectionReason.INVALID_VERSION)
						{
							messageText = "Is playing on an older version, please ask them to update";
						}
                        break;
                }

				ImageLoader rivalPicture = this.challengeMessagePanel.Find("AvatarMask/ImageAvatar").GetComponent<ImageLoader>();

                // Captured before any avatar load replaces the sprite, so the fallback is whatever
                // the prefab showed first.
                if (DEFAULT_SPRITE == null)
                    DEFAULT_SPRITE = rivalPicture.GetComponent<Image>().sprite;

                TMP_Text title = this.challengeMessagePanel.Find("Info/TitleText").GetComponent<TMP_Text>();
                TMP_Text message = this.challengeMessagePanel.Find("Info/MessageText").GetComponent<TMP_Text>();
                message.text = messageText;
                title.text = StringUtilities.LocalizeName(StringUtilities.GetFirstName(challengeDetails.friendName));

                // An empty URL for the friend's id shows the fallback sprite; otherwise the
                // "large" picture URL is handed to the ImageLoader.
                string picUrl = FacebookUser.GetPicURLFromID(challengeDetails.friendFbId ,"large");
                if (string.IsNullOrEmpty(picUrl))
                {
                    rivalPicture.GetComponent<Image>().sprite = DEFAULT_SPRITE;
                }
                else
                {
                    rivalPicture.LoadImage(picUrl, false, null);
                }
            }
            else if (notificationData.notificationMessageType == eNotificationMessageType.INFO)
            {
                // The info panel shows the title and text straight from the details, with no
                // localization.
                this.infoMessagePanel.gameObject.SetActive(true);
                InfoMessageNotificationData newInfoMessageData = notificationData.Details<InfoMessageNotificationData>();


                TMP_Text title = this.infoMessagePanel.Find("Info/TitleText").GetComponent<TMP_Text>();
				TMP_Text message = this.infoMessagePanel.Find("Info/MessageText").GetComponent<TMP_Text>();
                title.text = newInfoMessageData.messageTitle;
                message.text = newInfoMessageData.messageText;
            }
            
            
        }
    }
}
