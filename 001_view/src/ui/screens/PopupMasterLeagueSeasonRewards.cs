/*
 * A popup that lets the player page through master-league arenas, showing each arena's season
 * rewards, its rank logo and a countdown to the current season's end. Init builds the content for
 * one arena. Next and Prev shrink the current panel and logo, then call Init again with the
 * neighbouring arena, so Init rebuilds everything it owns on each call. The rewards title moves
 * between the popup content and each new panel's Content.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Match3Engine.Models;
using Match3Engine.Data;
using utils;
using TMPro;
using services;
using controls;

namespace ui.screens
{
    public class PopupMasterLeagueSeasonRewards : PopupItem
    {
        private SpecialEventRewardsPanel rewardsPanel;
        private TMP_Text timeLeftText;
        private Countdown countdown;

        private CanvasGroup mainCanvasGroup;

        private Button buttonNext;
        private Button buttonPrev;

        private ArenaTrophiesConfig currentConfig;

        private Transform rewardsTitle;

        private MasterLeagueRankLogos logo;

        /// <summary>
        /// Position of currentConfig in trophiesForArena; Next and Prev step it by one.
        /// </summary>
        private int currentArenaIndex;

        private void Awake()
        {
            appPlace = AppPlace.PopupMasterLeagueStudioRewards;
            bringAllRenderesToFront = true;
            isExitBackdrop = false;

            mainCanvasGroup = GetComponent<CanvasGroup>();

            rewardsTitle = content.Find("RewardsTitle");

            timeLeftText = content.Find("RewardsTitle/TimeLeftText").GetComponent<TMP_Text>();

            GetComponent<RectTransform>().sizeDelta = SuperThinHeightPatch.GetFullScreenSize();

            countdown = GetComponent<Countdown>();
            // Subscribed once here; each Init only restarts the countdown.
            countdown.onCountdownUpdate += OnCountdownUpdate;

            buttonNext = content.Find("ButtonNext").GetComponent<Button>();
            buttonNext.onClick.AddListener(NextClicked);

            buttonPrev = content.Find("ButtonPrev").GetComponent<Button>();
            buttonPrev.onClick.AddListener(PrevClicked);
        }

        public void Init(ArenaTrophiesConfig studioConfig)
        {
            Debug.Log("Init Master League Studio Rewards popup " + studioConfig.arenaId);

            currentConfig = studioConfig;

            // IndexOf returns -1 when the config is not in the list.
            currentArenaIndex = Configurations.general.trophiesForArena.ToList().IndexOf(currentConfig);

            var currentMasterSeason = controls.Configurations.general.GetCurrentMasterSeason();

            // Replaces the outfit list on the passed config with the first
            // seasonOutfitsRewardCount outfits of the current season, so repeated Init calls for
            // the same arena do not pile up outfits.
            studioConfig.masterLeagueSeasonReward.outfits = new List<MasterLeagueSeasonOutfitReward>();

            for (var i = 0; i < studioConfig.masterLeagueSeasonReward.seasonOutfitsRewardCount; i++)
            {
                studioConfig.masterLeagueSeasonReward.outfits.Add(currentMasterSeason.masterLeagueSeasonReward.outfits[i]);
            }

            // The title sits inside the previous panel's Content. It is moved out first so
            // destroying that panel does not destroy the title with it.
            rewardsTitle.SetParent(content);

            if (rewardsPanel != null)
            {
                DestroyImmediate(rewardsPanel.gameObject);
            }

            rewardsPanel = PrefabManager.InstantiatePrefab<SpecialEventRewardsPanel>(PrefabTypes.MasterLeague.SpecialEventRewardsPanel);
            rewardsPanel.transform.SetParent(content.Find("RewardsPosition"));
            // Starts at zero scale and grows over 0.3s, mirroring the shrink in ScaleDownPrizes.
            rewardsPanel.transform.localScale = Vector3.zero;
            rewardsPanel.transform.localPosition = Vector3.zero;

            rewardsPanel.Init(studioConfig.masterLeagueSeasonReward);

            rewardsPanel.transform.DOScale(1f, 0.3f);

            if (logo != null)
            {
                DestroyImmediate(logo.gameObject);
            }

            logo = MasterLeagueRankLogos.CreateMasterLeagueLogo(studioConfig.arenaId,
                content.Find("RankLogoPosition"));
            logo.transform.localScale = Vector3.zero;
            logo.transform.DOScale(1f, 0.3f);

            // Placed first in the new panel's Content, so it comes before the reward rows.
            rewardsTitle.SetParent(rewardsPanel.transform.Find("Content"));
            rewardsTitle.SetSiblingIndex(0);
            rewardsTitle.localScale = Vector3.one;

            countdown.StartCountdown(currentMasterSeason.endTime, false);

            // Re-enables the buttons that Next or Prev disabled.
            UpdateButtons();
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

        public override Tween Exit()
        {
            // Sprite renderers and particle systems are not affected by the canvas group's fade,
            // so they are faded or hidden here before the base exit.
            var sprites = GetComponentsInChildren<SpriteRenderer>();
            foreach (var spriteRenderer in sprites)
            {
                spriteRenderer.DOFade(0, 0.2f);
            }

            var particles = GetComponentsInChildren<ParticleSystem>();
            foreach (var particle in particles)
            {
                particle.gameObject.SetActive(false);
            }

            return base.Exit();
        }

        private void OnCountdownUpdate(int time, string timeText)
        {
            // Formats the raw seconds itself rather than using the supplied timeText.
            timeLeftText.text = Configurations.general.GetCurrentMasterSeason().name + " ends in " +
                                Helpers.SecondsToTimerString4(time, false);
        }

        private void UpdateButtons()
        {
            buttonPrev.interactable = true;
            buttonNext.interactable = true;

            // Prev shows only above the first master-league arena, and Next only below the last.
            buttonPrev.gameObject.SetActive(currentArenaIndex > Configurations.GetMastersLeagueFirstArenaIndex());
            buttonNext.gameObject.SetActive(currentArenaIndex < Configurations.GetMastersLeagueLastArenaIndex());
        }

        private void NextClicked()
        {
            // Both buttons stay disabled until Init calls UpdateButtons, so a second click cannot
            // start another transition mid-animation.
            buttonNext.interactable = false;
            buttonPrev.interactable = false;

            ScaleDownPrizes()
                .OnComplete(() =>
                {
                    // currentArenaIndex is read when the shrink finishes, while it still points at
                    // the arena being left.
                    Init(Configurations.general.trophiesForArena[currentArenaIndex + 1]);
                });
        }

        private void PrevClicked()
        {
            buttonNext.interactable = false;
            buttonPrev.interactable = false;

            ScaleDownPrizes()
                .OnComplete(() =>
                {
                    Init(Configurations.general.trophiesForArena[currentArenaIndex - 1]);
                });
        }

        private Sequence ScaleDownPrizes()
        {
            // Targeted at the transform, so the DOKill in OnDestroy stops it if the popup goes
            // away mid-transition.
            var seq = DOTween.Sequence().SetTarget(transform);
            seq.Insert(0, logo.transform.DOScale(0, 0.3f).SetEase(Ease.InBack));
            seq.Insert(0, rewardsPanel.transform.DOScale(0, 0.3f).SetEase(Ease.InBack));

            return seq;
        }

        private void OnDestroy()
        {
            transform.DOKill();
        }
    }
}
