/*
 * Builds a scrolling list of every studio, one card per trophiesForArena entry. Enter calls Init,
 * which instantiates and fills those cards, then fades the popup in. Init places each card, plus
 * its divider, trophy text and any unlock badges, at sibling index 1, then scrolls so the user's
 * current studio is centred. A Countdown attached in the editor feeds the master league divider's
 * time label through OnCountdownUpdate. Master league cards can open a season rewards popup, and
 * only while this popup is the current place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cherrydev;
using ui;
using UnityEngine;
using Match3Engine.Data;
using TMPro;
using MainUser = controls.MainUser;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using cherrydev.BetterButton;
using controls;
using services;
using utils;

namespace ui.screens
{
    public class PopupAllStudios : PopupItem
    {
        private CanvasGroup mainCanvasGroup;
        private Transform studioPlace;
        private ScrollRect scrollRect;
        private Transform trophiesFrame;
        private Transform shuffleUnlock;
        private Transform hammerUnlock;
        private RectTransform catchAllSwipes;
        private Countdown seasonCountdown;
        private TMP_Text seasonTimeLeft;

        private void Awake()
        {
            appPlace = AppPlace.PopupAllStudios;
            // Only these two popups may open over this one; both are reached from buttons inside
            // it.
            allowedPopupOnTop = new List<AppPlace>()
            {
                AppPlace.PopupMasterLeagueStudioRewards,
                AppPlace.PopupMasterLeagueExplanation
            };
            mainCanvasGroup = GetComponent<CanvasGroup>();
            scrollRect = content.transform.Find("ScrollView").GetComponent<ScrollRect>();
            studioPlace = scrollRect.transform.Find("Viewport/Content");
            catchAllSwipes =
                studioPlace.Find("TopBuffer/CatchAllSwipesImage").GetComponent<RectTransform>();
            trophiesFrame = content.Find("TrophiesFrame");
            shuffleUnlock = content.Find("ShuffleUnlock");
            hammerUnlock = content.Find("HammerUnlock");
            seasonCountdown = GetComponent<Countdown>();
            // Subscribing in Awake rather than in Init adds the handler once, even though Init
            // runs on every Enter.
            seasonCountdown.onCountdownUpdate += OnCountdownUpdate;
            seasonTimeLeft = studioPlace.Find("MasterLeagueDivider/TimeLeftText").GetComponent<TMP_Text>();
            studioPlace.Find("MasterLeagueDivider/MoreInfoButton").GetComponent<Button>().onClick.AddListener(
                ()=>AppManager.Flow.GoToPlace(AppPlace.PopupMasterLeagueExplanation));
        }

        public override Tween Enter()
        {
            // Init runs before the fade so the cards exist and the scroll position is set while
            // alpha is still 0.
            Init();
            InitEnter();
            var bottomCanvas = content.Find("BottomCanvas").GetComponent<RectTransform>();
            bottomCanvas.sizeDelta = SuperThinHeightPatch.GetFullScreenSize();
            bottomCanvas.localPosition = Vector3.zero;
            backdrop.color = Color.white;
            mainCanvasGroup.alpha = 0;
            Sequence sequence = DOTween.Sequence().SetTarget(this);
            sequence.Append(mainCanvasGroup.DOFade(1, 0.3f));
            // entered is invoked only after the 0.3 second fade-in ends.
            sequence.AppendCallback(() =>
                {
                    if (entered != null)
                    {
                        entered.Invoke();
                    }
                }
            );

            return sequence;
        }

        public override Tween Exit()
        {
            // SpriteRenderers ignore CanvasGroup alpha, so they are faded by hand and particle
            // objects are switched off before the base exit plays.
            var ss = GetComponentsInChildren<SpriteRenderer>();
            foreach (var sr in ss)
            {
                sr.DOFade(0, 0.2f);
            }

            var particles = GetComponentsInChildren<ParticleSystem>();
            foreach (var particle in particles)
            {
                particle.gameObject.SetActive(false);
            }

            return base.Exit();
        }

        public void Init()
        {
            seasonCountdown.StartCountdown(Configurations.general.GetCurrentMasterSeason().endTime, false);
            var userState = MainUser.Instance.GetUserState();

            var unlockedTools = new List<BoardAbilityType>();
            var studiosDivider = studioPlace.Find("Divider");
            var trophyGainLoss = content.Find("TrophyGainLoss");
            bool mlFound = false;
            Transform currentStudioItem = null;
            // Every card is inserted at sibling index 1. Later configs therefore end up above
            // earlier ones, and the last arena appears at the top of the list.
            for (int i = 0; i < Configurations.general.trophiesForArena.Length; i++)
            {
                var config = Configurations.general.trophiesForArena[i];
                var arenaId = config.arenaId;
                Debug.Log(arenaId);
                // First throws InvalidOperationException if no arena has this id.
                var studioItem = Configurations.general.arenas.First(arena => arena.id == arenaId);
                var isMasterLeagueItem = config.masterLeagueSeasonReward != null;
                // Master league entries all use one fixed prefab. Other entries parse the arena's
                // prefabName into the enum, which throws if the name is not a member.
                PrefabTypes.Studios studioType = isMasterLeagueItem
                    ? (PrefabTypes.Studios)Enum.Parse(typeof(PrefabTypes.Studios), "MasterLeagueMinimalStudioItem")
                    : (PrefabTypes.Studios)Enum.Parse(typeof(PrefabTypes.Studios), studioItem.prefabName);
                var item = PrefabManager.InstantiatePrefab(studioType).transform;
                item.gameObject.AddComponent<LayoutElement>();

                item.SetParent(studioPlace);
                item.SetSiblingIndex(1);
                item.transform.localScale = Vector3.one * 0.85f;
                item.transform.localPosition = Vector3.zero;
                item.Find("BackScaffold").localScale = new Vector3(1.2f, 1, 1);
                var studioItemComponent = item.GetComponent<StudioSetItem>();
                studioItemComponent.Init(i, config, true);
                studioItemComponent.ShowTrophyRange();
                if (userState.currentArenaIndex == i)
                {
                    currentStudioItem = item;
                }

                if (isMasterLeagueItem)
                {
                    studioItemComponent.EnableRewardsInfo(() => ShowSeasonRewardsPopup(config));
                    if (!mlFound)
                    {
                        mlFound = true;
                        // Runs once, for the first master league card. The divider is moved to
                        // index 2, right after that card, which was just inserted at 1.
                        studioPlace.Find("MasterLeagueDivider").SetSiblingIndex(2);
                    }
                }

                if (!isMasterLeagueItem)
                {
                    // Also inserted at index 1, so it sits directly above the card just added.
                    // Tracing two regular cards gives the order div1, item1, div0, item0.
                    var newStudiosDivider = Instantiate(studiosDivider);
                    newStudiosDivider.SetParent(studioPlace);
                    newStudiosDivider.localScale = Vector3.one;
                    newStudiosDivider.localPosition = Vector3.zero;
                    newStudiosDivider.SetSiblingIndex(1);
                }

                // A per-card copy of the template is needed because XX, YY and ZZ are replaced in
                // place. The template itself is destroyed after the loop.
                var newTrophyGainLoss = Instantiate(trophyGainLoss);
                newTrophyGainLoss.SetParent(item);
                newTrophyGainLoss.SetAsFirstSibling();
                newTrophyGainLoss.localScale = Vector3.one;
                if (isMasterLeagueItem)
                {
                    newTrophyGainLoss.Find("Title").gameObject.SetActive(false);
                    newTrophyGainLoss.localPosition = new Vector3(0, -910, 0);
                    newTrophyGainLoss.localScale = Vector3.one * 0.9f;
                }
                else
                {
                    newTrophyGainLoss.localPosition = new Vector3(0, -420, 0);
                }

                var trophyWon = newTrophyGainLoss.Find("GainText").GetComponent<TMP_Text>();

                trophyWon.text = trophyWon.text
                    .Replace("XX", config.trophiesWon.ToString())
                    .Replace("YY", config.trophiesLost.ToString())
                    .Replace("ZZ", config.maxDistanceBonus.ToString());

                // Regular studios past the highest one reached get their lights off; master league
                // cards never do.
                if (userState.maxArenaIndex < i && !isMasterLeagueItem)
                {
                    studioItemComponent.TurnLights(false);
                }

                // The fill is (trophies - min) / (max - min). With 150 trophies on a 100 to 300
                // range that gives 0.25; studios already passed exceed 1 and studios not yet
                // reached go below 0. Only the current studio gets the trophy count as its label.
                studioItemComponent.SetProgressBarFill(
                    (float)(userState.trophies - config.minTrophies) /
                    (config.maxTrophies - config.minTrophies),
                    userState.currentArenaIndex == i ? userState.trophies.ToString() : string.Empty);

                var matchRule = Configurations.general.GetMatchRulesByGameModeId(config.gameModeId);
                if (matchRule.boardAbilities != null)
                {
                    foreach (var ability in matchRule.boardAbilities.Keys)
                    {
                        // unlockedTools lets each ability's badge be claimed by the first studio,
                        // in config order, whose match rules contain it. Shuffler uses
                        // shuffleUnlock and every other ability uses hammerUnlock.
                        if (!unlockedTools.Contains(ability))
                        {
                            unlockedTools.Add(ability);
                            var toolItem = ability == BoardAbilityType.Shuffler ? shuffleUnlock : hammerUnlock;
                            Debug.Log("unlcok " + ability + ", " + arenaId);
                            toolItem.SetParent(item);
                            toolItem.SetAsFirstSibling();
                            toolItem.transform.localScale = Vector3.one;
                            toolItem.transform.localPosition = new Vector3(0, 115, 0);
                            toolItem.gameObject.SetActive(true);
                        }
                    }
                }

                // The badge is reparented onto the card, so it is no longer a child of content.
                var currentArenaUnlocks = content.Find(studioItem.prefabName + "Unlocks");
                if (currentArenaUnlocks != null)
                {
                    currentArenaUnlocks.SetParent(item);
                    currentArenaUnlocks.SetAsFirstSibling();
                    currentArenaUnlocks.transform.localScale = Vector3.one;
                    currentArenaUnlocks.transform.localPosition = new Vector3(0, 115, 0);
                    currentArenaUnlocks.gameObject.SetActive(true);
                }
            }

            // The templates are removed only after the loop, because every iteration clones them.
            Destroy(studiosDivider.gameObject);
            Destroy(trophyGainLoss.gameObject);
            trophiesFrame.gameObject.SetActive(false);

            // Layout groups must update before reading the card's localPosition and the content
            // height below.
            Canvas.ForceUpdateCanvases();

            if (currentStudioItem != null)
            {
                var extraYOffset = 0;
                // extraYOffset is 0, so the card's depth minus half the viewport height is what
                // places the card at the viewport's centre.
                var workingOffset = Mathf.Abs(currentStudioItem.localPosition.y) + extraYOffset - scrollRect.viewport.rect.height * 0.5f;
                var valueOffNormalized = workingOffset / (scrollRect.content.rect.height - scrollRect.viewport.rect.height);
                // A normalized position of 1 is the top, hence the 1 minus. For a card at y -1500,
                // viewport 1000 and content 4000: the offset is 1000, 1000 / 3000 is 0.33, and the
                // position becomes 0.67.
                scrollRect.verticalNormalizedPosition = Mathf.Clamp(1f - valueOffNormalized,0,1);
            }
        }

        private void ShowSeasonRewardsPopup(ArenaTrophiesConfig studioConfig)
        {
            // Ignores rewards clicks unless this popup is the current place, so no second rewards
            // popup opens while another popup is on top.
            if (AppManager.Flow.CurrentPlace != AppPlace.PopupAllStudios)
            {
                return;
            }

            var popup = AppManager.Flow.GoToPlace(AppPlace.PopupMasterLeagueStudioRewards)
                .GetComponent<PopupMasterLeagueSeasonRewards>();
            popup.Init(studioConfig);
        }

        protected override Transform GetBackButton()
        {
            return content.Find("BottomCanvas/ButtonBack");
        }

        private void OnCountdownUpdate(int time, string timeText)
        {
            // The label combines the current season's name with the formatted remaining seconds;
            // timeText is not used.
            seasonTimeLeft.text = Configurations.general.GetCurrentMasterSeason().name +" ends in " + Helpers.SecondsToTimerString4(time, false);
        }
    }
}
