/*
 * Drives a bottom bar of five place buttons with four separators between them. The selected button
 * widens to selectWidth while the others share the remaining screen width, and SetSelected slides
 * the items, the selection background and the labels into place. Clicks are filtered by enabled
 * state, hidden state and the current selection, then handed to the app flow. One text bubble is
 * moved between buttons to announce tournaments, team joining, outfits or store offers, and
 * PlayerPrefs counters and stored ids decide when it may reappear. Badges on Teams and Customize
 * follow user state updates.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;

namespace ui
{
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using services;
    using controls;
    using utils;

    public class NavigationUIBar : MonoBehaviour
    {
        public const string NEVER_SHOWN_UNLOCKED_OUTFITS = "NEVER_SHOWN_UNLOCKED_OUTFITS";
        public const string LAST_TOURNAMENT_ID_SHOWN = "LAST_TOURNAMENT_ID_SHOWN";
        public const string LAST_OUTFIT_ID_SHOWN = "LAST_OUTFIT_ID_SHOWN";

        /// <summary>
        /// PlayerPrefs key holding, as a string, the store offer cooldown seen at the last offer
        /// check; a different value resets the show counter.
        /// </summary>
        private string FPKey = "SpecialOfferFP";
        /// <summary>
        /// PlayerPrefs key counting offer bubble shows for the current cooldown; HideTextBubble
        /// sets it straight to the limit.
        /// </summary>
        private string CountKey = "SpecialOfferBubbleShowCount";
        /// <summary>
        /// PlayerPrefs countdown of eligible checks that must pass before the join-team bubble may
        /// show again; zero lets it show.
        /// </summary>
        private string JoinTeamKey = "JoinTeamBubbleShowCount";

        /// <summary>
        /// Limit for the offer counter; once reached, the offer bubble stays hidden until the
        /// cooldown string changes.
        /// </summary>
        private int newOfferBubbleShowTimes = 2;

        public float marginX = 10;
        public float selectWidth = 350;
        public AppPlace startingPlace = AppPlace.Home;

        private Dictionary<AppPlace, NavigationUIButton> navigationMap;
        public NavigationUIButton selected;
        public TextMeshProUGUI selectedText;
        private Transform tabs;
        private Transform textBubble;

        /// <summary>
        /// Button the bubble is currently attached to; clicks use it to decide whether to dismiss
        /// the bubble.
        /// </summary>
        private NavigationUIButton showingBubbleOnButton;

        private NavigationUIButton shop;
        private NavigationUIButton teams;
        private NavigationUIButton home;
        private NavigationUIButton events;
        private NavigationUIButton profile;

        private int selectedIndex = 0;
        private List<NavigationUIButton> buttons;
        private List<Transform> separators;
        private List<Component> items;
        private List<TextMeshProUGUI> texts;
        private RectTransform rectTransform;
        private RectTransform selectBackground;
        private float width;
        /// <summary>
        /// Width shared by every unselected button, computed in Awake.
        /// </summary>
        private float deltaX;
        /// <summary>
        /// Set by Hide and cleared by Show; while true, button clicks are ignored.
        /// </summary>
        private bool isHidden = false;
        private NotificationBadge teamsBadge;
        private NotificationBadge customizeBadge;

        private bool isEnabled;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Full screen width, used both to size the buttons and to center positions around zero
            // in SetSelected.
            width = SuperThinHeightPatch.GetFullScreenSize().x;
            isEnabled = true;

            tabs = transform.Find("Tabs");
            selectBackground = tabs.Find("Background").GetComponent<RectTransform>();

            shop = tabs.Find("Buttons/Shop").GetComponent<NavigationUIButton>();
            shop.Init(AppPlace.Store);
            teams = tabs.Find("Buttons/Teams").GetComponent<NavigationUIButton>();
            teams.Init(AppPlace.Teams);
            teamsBadge = teams.GetComponentInChildren<NotificationBadge>(true);
            home = tabs.Find("Buttons/Home").GetComponent<NavigationUIButton>();
            home.Init(AppPlace.Home);
            events = tabs.Find("Buttons/Events").GetComponent<NavigationUIButton>();
            events.Init(AppPlace.Events);
            profile = tabs.Find("Buttons/Customize").GetComponent<NavigationUIButton>();
            profile.Init(AppPlace.Outfits);
            customizeBadge = profile.GetComponentInChildren<NotificationBadge>(true);
            customizeBadge.NotificationCount = 0;

            // These lists are kept in left-to-right order, and items interleaves each button with
            // the separator after it, matching the nine entries GetPositions returns.
            buttons = new List<NavigationUIButton>() {shop, teams, home, events, profile};
            separators = new List<Transform>()
            {
                tabs.Find("Separators/Separator1"),
                tabs.Find("Separators/Separator2"),
                tabs.Find("Separators/Separator3"),
                tabs.Find("Separators/Separator4")
            };
            items = new List<Component>()
            {
                shop,
                separators[0],
                teams,
                separators[1],
                home,
                separators[2],
                events,
                separators[3],
                profile
            };
            // Labels under the selection background are indexed by button position, so their child
            // order must match the buttons list.
            texts = selectBackground.GetComponentsInChildren<TextMeshProUGUI>().ToList();

            // Unselected buttons split what the selected one leaves; with a width of 1080 and
            // selectWidth 350, each of the other four gets (1080 - 350) / 4 = 182.5.
            deltaX = (width - selectWidth) / (buttons.Count - 1);

            foreach (var button in buttons)
            {
                var tempButton = button;
                var buttonUI = button.GetComponentInChildren<Button>();
                buttonUI.onClick.AddListener(() => { OnButtonClick(tempButton); });
                var buttonRect = buttonUI.GetComponent<RectTransform>();

                // Hit areas keep the unselected width; selection changes positions only, not this
                // size.
                buttonRect.sizeDelta = new Vector2(deltaX, buttonRect.sizeDelta.y);
            }

            textBubble = tabs.transform.Find("TextBubble");
            // The bubble starts inactive at zero scale, and ShowTextBubble reads activeSelf to
            // tell whether a bubble is already up.
            textBubble.localScale = Vector3.zero;
            textBubble.gameObject.SetActive(false);

            navigationMap = new Dictionary<AppPlace, NavigationUIButton>()
            {
                {AppPlace.Store, this.shop},
                {AppPlace.Teams, this.teams},
                {AppPlace.Home, this.home},
                {AppPlace.Events, this.events},
                {AppPlace.Outfits, this.profile}
            };
        }

        private void Start()
        {
            // Lays out without tweens so the bar is already in place on the first frame.
            SetSelected(startingPlace, false);
            MainUser.Instance.onUserStateUpdated += OnUserUpdated;
            var user = MainUser.Instance.GetUserState();
            // Runs the handler once with the current state so the badges are right before any
            // update event arrives.
            OnUserUpdated(user, user);
        }

        private void OnDestroy()
        {
            // Unsubscribes so the MainUser singleton stops calling into this destroyed bar.
            MainUser.Instance.onUserStateUpdated -= OnUserUpdated;
        }

        /// <summary>
        /// Selects the button for a place and lays every item out with GetPositions, either
        /// tweening over 0.25 s or snapping. The returned sequence lets callers wait on the
        /// transition. A place missing from navigationMap throws.
        /// </summary>
        public Tween SetSelected(AppPlace place, bool isAnimate = true)
        {
            selected = navigationMap[place];
            selectedIndex = buttons.IndexOf(selected);
            selectedText = texts[selectedIndex];

            // Killing by id cancels an unfinished transition, so two selections never tween the
            // same items at once.
            DOTween.Kill("BottomBarTransition");
            Sequence sequence = DOTween.Sequence().SetId("BottomBarTransition");
            // In an animated switch every label is switched on so it can fade, and only the
            // selected one stays active after the sequence completes.
            sequence.OnComplete(() =>
            {
                foreach (var textField in texts)
                {
                    textField.gameObject.SetActive(textField == selectedText);
                }
            });

            var alignPreset = GetPositions();

            float selectBgPosition = 0;
            for (var index = 0; index < items.Count; index++)
            {
                // GetPositions measures from the left edge, so subtracting half the width gives
                // local coordinates centered on zero.
                var position = alignPreset[index] - width * 0.5f;
                var tabItem = items[index];

                if (tabItem.GetComponent<NavigationUIButton>() != null)
                {
                    tabItem.GetComponent<NavigationUIButton>().SetSelection(selected == tabItem, isAnimate);
                    if (selected == tabItem)
                    {
                        selectBgPosition = position;
                    }
                }

                Vector3 newPosition = new Vector3(position, items[index].transform.localPosition.y, 0);
                if (isAnimate)
                {
                    // Every tween is inserted at time zero, so items, background and labels move
                    // together.
                    sequence.Insert(0, tabItem.transform.DOLocalMoveX(position, 0.25f).SetEase(Ease.InSine));
                }
                else
                {
                    tabItem.transform.localPosition = newPosition;
                }
            }

            if (isAnimate)
            {
                sequence.Insert(0,
                    selectBackground.transform.DOLocalMoveX(selectBgPosition, 0.25f).SetEase(Ease.OutSine));
            }
            else
            {
                selectBackground.localPosition = new Vector3(selectBgPosition, 0, 0);
            }

            foreach (var textField in texts)
            {
                bool isSelectedText = textField == selectedText;
                float moveY;
                if (isSelectedText)
                {
                    moveY = 0;
                }
                else
                {
                    // Unselected labels sit 30 units lower and fade to zero, so the new label
                    // rises into place while the old one drops out.
                    moveY = -30;
                }

                if (isAnimate)
                {
                    textField.gameObject.SetActive(true);
                    sequence.Insert(0, textField.transform.DOLocalMoveY(moveY, 0.25f));
                    sequence.Insert(0, textField.DOFade(isSelectedText ? 1 : 0, 0.25f));
                }
                else
                {
                    textField.transform.localPosition = new Vector3(0, moveY, 0);
                    textField.gameObject.SetActive(isSelectedText);
                }
            }

            return sequence;
        }

        /// <summary>
        /// Slides the bar to y = -250. shouldDeactivate only matters on the animated path, where
        /// the object is disabled after the 0.3 s tween; an immediate hide leaves it active.
        /// </summary>
        public void Hide(bool immediate = false, bool shouldDeactivate = false)
        {
            // Stops any running Show or Hide tween on the same RectTransform so the two never
            // fight.
            DOTween.Kill(rectTransform);
            if (immediate)
            {
                rectTransform.anchoredPosition = new Vector3(0, -250, 0);
            }
            else
            {
                rectTransform.DOAnchorPosY(-250, .3f).OnComplete(() =>
                {
                    if (shouldDeactivate)
                    {
                        gameObject.SetActive(false);
                    }
                });
            }

            isHidden = true;
        }

        /// <summary>
        /// Reactivates the bar and slides it back to y = 0, then handles the bubble. After more
        /// than 5 games, bubbles are tried in this order: tournaments, team joining, outfits,
        /// special offer; the first that shows one ends the chain. With 5 games or fewer the bubble
        /// is hidden.
        /// </summary>
        public void Show(bool immediate = false)
        {
            DOTween.Kill(rectTransform);
            gameObject.SetActive(true);
            if (immediate)
            {
                rectTransform.anchoredPosition = new Vector3(0, 0, 0);
            }
            else
            {
                rectTransform.DOAnchorPosY(0, .3f);
            }

            isHidden = false;

            if (MainUser.TotalGamesPlayed > 5)
            {
                if (CheckTournamentsBubble()) return;

                if (CheckTeamJoinBubble()) return;

                if (CheckOutfitsBubble()) return;

                CheckSpecialOfferBubble();
            }
            else
            {
                HideTextBubble();
            }
        }

        internal void ToggleInteractivity(bool active)
        {
            tabs.GetComponent<CanvasGroup>().interactable = active;
        }

        private void OnButtonClick(NavigationUIButton button)
        {
            if(!isEnabled) return;

            // Clicking the current place, or any place while the bar is hidden, does nothing.
            if (button == selected || isHidden)
            {
                return;
            }

            var state = MainUser.Instance.GetUserState();

            if (button == teams && state.teamsState == TeamsState.Eligible && state.team == null &&
                Configurations.general.showTeams)
            {
                // Entering Teams while still eligible sets the countdown to 10. The next ten
                // eligible checks only decrement it, and the join bubble returns on the eleventh.
                PlayerPrefs.SetInt(JoinTeamKey, 10);
            }


            if (button == shop || button == teams)
            {
                if (showingBubbleOnButton == shop || showingBubbleOnButton == teams)
                {
                    // Either tab dismisses a bubble on shop or teams, and HideTextBubble also uses
                    // up the offer shows.
                    HideTextBubble();
                }
            }

            if (button == events && showingBubbleOnButton == events)
            {
                HideTextBubble();
                // Storing the current tournament id keeps CheckTournamentsBubble quiet until the
                // daily id changes.
                PlayerPrefs.SetString(LAST_TOURNAMENT_ID_SHOWN, TournamentScreen.CurrentDailyTournamentId());
            }

            if (button == profile && showingBubbleOnButton == profile)
            {
                HideTextBubble();
                // The outfit id is stored the same way, but a finished, unclaimed outfit still
                // gets its collect bubble.
                PlayerPrefs.SetString(LAST_OUTFIT_ID_SHOWN, OutfitsScreen.CurrentDailyOutfitId());
            }

            SoundsManager.PlaySound(SFX.UI_SWOOSH_TRANSITIONS, pitch: 0.9f);

            AppManager.Flow.GoToPlace(button.Place);
        }

        private void OnUserUpdated(UserState oldUser, UserState newUser)
        {
            UpdateNotificationBadges();
        }

        /// <summary>
        /// Walks left to right from marginX, adding each button's center and then its right edge,
        /// so the entries alternate between button and separator as in items. The final edge is
        /// dropped, leaving nine entries. Example with width 1080 and Home selected: 101.25, 192.5,
        /// 283.75, 375, 550, 725, 816.25, 907.5, 998.75.
        /// </summary>
        private List<float> GetPositions()
        {
            List<float> positions = new List<float>();
            float currPos = 0;

            currPos += marginX;
            foreach (var button in buttons)
            {
                float buttonWidth;
                if (selected == button)
                {
                    buttonWidth = selectWidth;
                }
                else
                {
                    buttonWidth = deltaX;
                }

                currPos += buttonWidth * 0.5f;
                positions.Add((currPos));
                currPos += buttonWidth * 0.5f;
                positions.Add((currPos));
            }

            positions.RemoveAt(positions.Count - 1);

            return positions;
        }

        /// <summary>
        /// Requests the collect bubble whenever the daily outfit target is reached and not claimed.
        /// Otherwise, above 300 trophies, it announces a daily outfit whose id is not yet stored
        /// and that is not purchased. Returns true when it requested a bubble.
        /// </summary>
        private bool CheckOutfitsBubble()
        {
            string id = OutfitsScreen.CurrentDailyOutfitId();
            var userState = MainUser.Instance.GetUserState();
            var progress = userState.dailyOutfitProgress;

            if (progress.progress >= progress.target && !progress.claimed)
            {
                ShowTextBubble(profile, "COLLECT YOUR OUTFIT!");
                return true;
            }

            if ((userState.trophies > 300) &&
                (PlayerPrefs.GetString(LAST_OUTFIT_ID_SHOWN, string.Empty) != id) &&
                !userState.purchasedSkins.Contains(id))
            {
                ShowTextBubble(profile, "NEW DAILY OUTFIT!");
                return true;
            }

            return false;
        }

        private void UpdateNotificationBadges()
        {
            var userState = MainUser.Instance.GetUserState();
            var teamEntry = userState.teamEntry;
            if (teamEntry != null && userState.team != null)
            {
                // A team member gets the Teams badge when there is no request, the request is
                // claimable, or its cooldown has passed by the estimated server time.
                if (teamEntry.teamRequest == null || teamEntry.teamRequest.IsClaimable() ||
                    teamEntry.teamRequest.requestedTime + Configurations.general.teamRequestCooldown <=
                    Singleton<network.MetaGameServerManager>.Instance.EstimatedServerTime)
                {
                    teamsBadge.NotificationCount = 1;
                }
                else
                {
                    teamsBadge.NotificationCount = 0;
                }
            }
            else
            {
                teamsBadge.NotificationCount = 0;
            }

            var progress = userState.dailyOutfitProgress;
            // Uses the same condition as the collect bubble in CheckOutfitsBubble.
            if (progress.progress >= progress.target && !progress.claimed)
            {
                customizeBadge.NotificationCount = 1;
            }
            else
            {
                customizeBadge.NotificationCount = 0;
            }
        }

        /// <summary>
        /// Gates OnButtonClick only; ToggleInteractivity controls the tabs CanvasGroup separately.
        /// </summary>
        public void SetEnabled(bool val)
        {
            isEnabled = val;
        }

        private bool CheckTournamentsBubble()
        {
            string id = TournamentScreen.CurrentDailyTournamentId();
            // Above 500 trophies, the events bubble keeps being requested until clicking Events
            // with the bubble on it stores the current tournament id.
            if ((MainUser.Instance.GetUserState().trophies > 500) && (PlayerPrefs.GetString(LAST_TOURNAMENT_ID_SHOWN, string.Empty) != id))
            {
                Debug.Log("Showing Tournamnet bubble " + TournamentScreen.CurrentDailyTournamentId());
                ShowTextBubble(events, "NEW TOURNAMENT AVAILABLE!");
                return true;
            }
            
            return false;
        }

        private bool CheckTeamJoinBubble()
        {
            var user = MainUser.Instance.GetUserState();
            var shownCounter = PlayerPrefs.GetInt(JoinTeamKey, 0);
            Debug.Log("CheckTeamJoinBubble " + shownCounter);
            if (user.teamsState == TeamsState.Eligible && user.team == null
                                                       && Configurations.general.showTeams)
            {
                if (shownCounter == 0)
                {
                    ShowTextBubble(teams, "JOIN A TEAM!");
                    return true;
                }
                else
                {
                    // Each eligible check during the countdown lowers it by one, never below zero;
                    // the bubble shows only once it reaches zero.
                    PlayerPrefs.SetInt(JoinTeamKey, Mathf.Max(0, shownCounter - 1));
                }
            }

            return false;
        }

        public void CheckSpecialOfferBubble(bool increaseCounter = false)
        {
            var shownCounter = PlayerPrefs.GetInt(CountKey, 0);
            // With no store offers the bubble is hidden, which also sets the counter to its limit.
            if (MainUser.Instance.CurrentStoreOffers.Count == 0)
            {
                HideTextBubble();
                return;
            }
            var cooldownStr = MainUser.Instance.GetUserState().storeOfferCooldown.ToString();
            var lastFP = PlayerPrefs.GetString(FPKey);
            // A new cooldown string counts as a new offer window, so the counter restarts at 0 and
            // the new string is remembered.
            if (cooldownStr != lastFP)
            {
                shownCounter = 0;
                PlayerPrefs.SetString(FPKey, cooldownStr);
            }

            // With a limit of 2, the bubble shows after a reset, and each call with
            // increaseCounter adds one. Two such calls reach the limit, and later calls hide the
            // bubble. Calls without increaseCounter show it without using up a show.
            if (shownCounter < newOfferBubbleShowTimes)
            {
                if (increaseCounter)
                {
                    shownCounter++;
                }

                PlayerPrefs.SetInt(CountKey, shownCounter);
                ShowTextBubble(shop, "NEW SPECIAL OFFER");
            }
            else
            {
                HideTextBubble();
            }
        }

        public void ShowTextBubble(NavigationUIButton targetButton, string bubbleText)
        {
            // There is only one bubble, so while it is up, later requests are dropped and the
            // first bubble stays on its button.
            if (textBubble.gameObject.activeSelf) return;
            showingBubbleOnButton = targetButton;
            textBubble.GetComponentInChildren<TMP_Text>().text = bubbleText;
            textBubble.DOKill(true);
            textBubble.gameObject.SetActive(true);
            textBubble.localScale = Vector3.zero;
            // Parenting to the button makes the bubble follow it during selection slides.
            textBubble.SetParent(targetButton.transform);
            if (targetButton == profile)
            {
                textBubble.localPosition = new Vector3(-155, 120f);
            }
            else
            {
                textBubble.localPosition = new Vector3(-80f, 120f);
            }

            // Pops in after a 1 s delay, then bobs 15 units up and back every 2 s without end.
            textBubble.DOScale(1, .3f).SetEase(Ease.OutBack).SetDelay(1f);
            textBubble.DOLocalMoveY(15, 2f).SetRelative().SetLoops(-1, LoopType.Yoyo);
        }

        public void HideTextBubble()
        {
            // Running tweens are completed and removed before the shrink starts.
            textBubble.DOKill(true);
            // Hiding any bubble uses up the offer bubble's shows, so it will not return until the
            // cooldown string changes.
            PlayerPrefs.SetInt(CountKey, newOfferBubbleShowTimes);
            textBubble.DOScale(0, .3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                // Deactivation waits for the 0.3 s shrink, so activeSelf stays true until then,
                // and ShowTextBubble calls during the shrink are ignored.
                textBubble.gameObject.SetActive(false);
                textBubble.localScale = Vector3.zero;
            });
        }
    }
}
