using System.Collections.Generic;
using controls;
using DG.Tweening;
using ExitGames.Client.Photon.LoadBalancing;
using Match3Engine.Data;
using network;
using services;
using ui.screens;
using UnityEngine;
using utils;

namespace ui.notifications
{
    public class NotificationsManager : Singleton<NotificationsManager>
    {
        private readonly Queue<NotificationData> queue = new Queue<NotificationData>();
        private NotificationMessagePanel panel;
        private bool isShowing;

        public bool Sleep { get; set; }

        public bool PendingMessages => isShowing || queue.Count > 0;

        public void EnqueueInfoMessage(string title, string text = "")
        {
            queue.Enqueue(new NotificationData(eNotificationMessageType.INFO,
                new InfoMessageNotificationData { messageTitle = title, messageText = text }));
        }

        public void EnqueuChallengeNotification(ChallengeDetails challengeDetails)
        {
            queue.Enqueue(new NotificationData(eNotificationMessageType.CHALLENGE, challengeDetails));
        }

        public void EnqueuChallengePopup(ChallengeDetails challengeDetails)
        {
            var confirmation = AppManager.Flow.GoToPopup(AppPlace.PopupConfirmation).GetComponent<PopupConfirmation>();
            confirmation.SetText($"{challengeDetails.friendName} has challenged you!", "Accept", "Decline");
            confirmation.onNo = () => PhotonNetworkManager.Instance.RejectChallenge(challengeDetails);
            confirmation.onYes = () =>
            {
                confirmation.Close();
                var popup = AppManager.Flow.GoToPlace(AppPlace.PopupBoosterSelect).GetComponent<PopupBoosterSelect>();
                popup.Init(Configurations.general.challengePreventedBoosters);
                popup.onAbilitySelect += selectedAbility =>
                {
                    AppManager.Flow.GoToPlace(AppPlace.PopupMatchMakingWaiting).GetComponent<MatchmakingInProgressPopup>()
                        .StartChallenge(challengeDetails.ToUserState(), false);
                    PhotonNetworkManager.Instance.JoinRoom(challengeDetails.roomName, MatchType.Challenge, null, TypedLobby.ChallengesLobby, selectedAbility, false);
                };
            };
        }

        void Update()
        {
            if (Sleep || isShowing || queue.Count == 0)
            {
                return;
            }

            if (panel == null)
            {
                panel = PrefabManager.InstantiatePrefab<NotificationMessagePanel>(PrefabTypes.UI.NotificationsLayer);
                panel.transform.SetParent(MainCameraController.Instance.CameraPopupsUI, false);
            }

            isShowing = true;
            NotificationData data = queue.Dequeue();
            Sequence sequence = DOTween.Sequence().SetTarget(this);
            sequence.Append(panel.Show(data));
            sequence.AppendInterval(NotificationMessagePanel.MESSAGE_SHOW_DURATION);
            sequence.Append(panel.Hide());
            sequence.OnComplete(() => isShowing = false);
        }
    }
}
