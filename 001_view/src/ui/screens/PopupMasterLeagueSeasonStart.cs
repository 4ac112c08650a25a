/*
 * A popup announcing a new master-league season. Init looks up the season by the message's id,
 * shows the matching season image, starts a countdown to the season's end and fills in the trophy
 * threshold. The countdown callback writes the season month and the time remaining. The more-info
 * button opens the explanation popup, which allowedPopupOnTop lets appear above this one.
 */
using System.Collections.Generic;
using controls;
using DG.Tweening;
using Match3Engine.Models;
using UnityEngine;
using UnityEngine.UI;
using utils;
using TMPro;
using services;

namespace ui.screens
{
    public class PopupMasterLeagueSeasonStart : PopupItem
    {
        private SpecialEventRewardsPanel rewardsPanel;

        private CanvasGroup mainCanvasGroup;

        private TMP_Text timeLeftText;
        private Countdown countdown;

        private PendingSeasonStartMessage seasonStartMessage;

        private MasterLeagueSeasonModel seasonConfig;

        private void Awake()
        {
            appPlace = AppPlace.PopupMasterLeagueSeasonStart;
            allowedPopupOnTop = new List<AppPlace>() {AppPlace.PopupMasterLeagueExplanation};

            backdropOpacity = 0.9f;

            timeLeftText = transform.Find("Content/TimeLeftText").GetComponent<TMP_Text>();

            countdown = GetComponent<Countdown>();
            countdown.onCountdownUpdate += OnCountdownUpdate;
            mainCanvasGroup = GetComponent<CanvasGroup>();
        }

        public override Tween Enter()
        {
            InitEnter();

            backdrop.color = new Color(0f, 0f, 0f, 0.9f);
            mainCanvasGroup.alpha = 0;
            var tweener = DOTween.Sequence().SetTarget(this);
            tweener.Append(mainCanvasGroup.DOFade(1, 0.3f));
            tweener.AppendCallback(() =>
            {
                if (entered != null)
                {
                    entered();
                }
            });
            return tweener;
        }

        private void OnCountdownUpdate(int time, string timeText)
        {
            // seasonConfig is set by Init before the countdown starts, so this runs only after a
            // successful lookup.
            timeLeftText.text = string.Format("{0} - Ends in {1}", seasonConfig.month, Helpers.SecondsToTimerString4(time, false));
        }

        public void Init(PendingSeasonStartMessage seasonStartMessage)
        {
            this.seasonStartMessage = seasonStartMessage;

            // An unknown season id leaves the popup unfilled: no image is chosen, no countdown
            // starts and no text changes.
            if (!Configurations.general.masterLeagueSeasons.ContainsKey(seasonStartMessage.seasonId))
                return;

            seasonConfig = Configurations.general.masterLeagueSeasons[seasonStartMessage.seasonId];

            var imageParent = content.Find("SeasonImages");
            for (var i = 0; i < imageParent.childCount; i++)
            {
                var child = imageParent.GetChild(i).gameObject;
                // Only the child named after the season id stays active.
                child.SetActive(child.name == seasonStartMessage.seasonId);
            }

            countdown.StartCountdown(seasonConfig.endTime, false);
            var infoText = content.Find("Info/Text").GetComponent<TMP_Text>();
            // Replaces the xxx placeholder in the prefab text with the threshold. Once it is
            // replaced, later calls find no placeholder and leave the text unchanged.
            infoText.text =
                infoText.text.Replace(
                    "xxx", Configurations.GetMastersLeagueTrophyThreshold().ToString());
            var moreInfoButton = content.Find("ButtonMoreInfo").GetComponent<Button>();
            moreInfoButton.onClick.AddListener(() =>
            {
                AppManager.Flow.GoToPlace(AppPlace.PopupMasterLeagueExplanation);
            });
        }
    }
}
