/*
 * Drives the home screen for the player's current arena. Awake caches child controls by hierarchy
 * path and wires their clicks. Enter refreshes the widgets from MainUser's user state and
 * schedules at most one start-up popup from a fixed priority chain, and Exit removes the event
 * handlers Enter added. Pending server messages are consumed one per call by
 * CheckForServerMessages, which Enter, ReturnFromGame, the onboarding progress callback and the
 * context-switch handler all reach. ReturnFromGame animates trophies and stars into their bars and
 * sets a flag so the next Enter leaves those bars and the popup chain alone. Delayed DOTween calls
 * given SetTarget(transform) are killed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ui.arenaSelect;
using UnityEngine;
using UnityEngine.UI;
using services;
using ui.screens;
using ui.notifications;
using ui.profile;
using DG.Tweening;
using UnityEngine.SceneManagement;
using view.teams;
using view.effects;
using models;
using controls;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Utils;
using network;
using ExitGames.Client.Photon.LoadBalancing;
using view.tournaments;
using utils;

namespace ui
{
    public class ArenaSelectView : MenuItem
    {
        public OnboardingProgressBoxTrophies onboardingProgress;
        Button ButtonPlayOffline;

        Camera mainCamera;
        Transform buttonsContainer;
        FBMenuButton buttonFBLike;
        FBMenuButton buttonFBConnect;
        FBMenuButton buttonFBInvite;
        Button buttonDaily, buttonLeaderboards, buttonWhatsNew,buttonUpdateAvailable;
        public ArenaSelectPlayButton playButton;
        public ArenaSelectDailyModePlayButton playDailyModeButton;
        public Button buttonFriends;
        NotificationBadge buttonFriendsBadge;
        Button buttonShowAllStudios;
        ClaimChestButton buttonClaimChest;
        GameObject clickBlocker;
        GameObject reconnectToActiveGameOverlay;
        MultiLayoutSelector multiLayoutSelector;
        public ProgressChestButton starChestContainer;
        Button freeStuffButton;
        Transform studioPlace;
        /// <summary>
        /// -1 never equals a real arena index, so the first SetCurrnetArena call always builds the
        /// studio.
        /// </summary>
        int currentArenaIndex = -1;
        /// <summary>
        /// Set only inside the delayed callback that actually opens the device-not-supported popup,
        /// so that popup is shown at most once for the lifetime of this view.
        /// </summary>
        bool popupDeviceNotSupportedShown = false;
        public bool externalLock;

        /// <summary>
        /// When non-null, OnPlayClicked runs this instead of starting a match.
        /// UpdateViewFromUserState clears it when an account switch lands in onboarding phase 3.
        /// </summary>
        public Action overridePlayButtonClick;
        /// <summary>
        /// Invoked with the new studio index when the studio-unlocked or multiplayer-unlocked popup
        /// raised by CheckForServerMessages exits.
        /// </summary>
        public Action<int> onShowUnlocked;

        MastersLeagueHomeScreenItem mastersLeagueItem;
        /// <summary>
        /// The studio currently on screen, either mastersLeagueItem or an instantiated studio
        /// prefab. SetCurrnetArena assigns it, so it stays null until the first UpdateLayout call.
        /// </summary>
        StudioSetItemBase studioItem;
        GameObject popupBackdrop;
        OnFireStatus onFireStatus;

        /// <summary>
        /// Set at the end of ReturnFromGame and cleared at the end of Enter. While it is set, Enter
        /// skips refreshing the star chest, studio bar and on-fire status, because ReturnFromGame
        /// animates those itself, and it also skips the start-up popup chain.
        /// </summary>
        bool preventStarChestAndStudioBarsUpdateOnNextEnter;

        void Awake()
        {
            appPlace = AppPlace.Home;

            mainCamera = Camera.main;
            ui.notifications.NotificationsManager.Instance.Sleep = false;
            // Each Find/GetComponent pair assumes the named child exists. A missing or renamed
            // path makes Find return null, and the chained GetComponent call then throws inside
            // Awake.
            mastersLeagueItem = transform.Find("MastersLeagueProgress").GetComponent<MastersLeagueHomeScreenItem>();
            onFireStatus = transform.Find("OnFireStatus").GetComponent<OnFireStatus>();
            multiLayoutSelector = GetComponent<MultiLayoutSelector>();
            clickBlocker = transform.Find("ClickBlocker").gameObject;
            clickBlocker.SetActive(false);
            reconnectToActiveGameOverlay = transform.Find("ReconnectToGameOverlay").gameObject;
            onboardingProgress = transform.Find("OnboardingProgress").GetComponent<OnboardingProgressBoxTrophies>();
            // After the onboarding box updates, this callback re-enables clicks and checks for
            // server messages.
            onboardingProgress.afterUpdatedOnboardingProgress = AfterUpdatedOnboardingProgress;

            playButton = transform.Find("ButtonPlay").GetComponent<ArenaSelectPlayButton>();
            playButton.onClickCallback = new Action(OnPlayClicked);

            playDailyModeButton = transform.Find("ButtonPlayDailyMode").GetComponent<ArenaSelectDailyModePlayButton>();
            playDailyModeButton.onClickCallback = new Action(OnPlayDailyModeClicked);

            studioPlace = transform.Find("StudioItem/StudioPlace");


            ButtonPlayOffline = transform.Find("ButtonPlayOffline").GetComponent<Button>();
            ButtonPlayOffline.onClick.AddListener(OnButtonPlayOfflineClicked);
            // The offline practice button starts hidden. Its handler lives in the DRAGONS region.
            ButtonPlayOffline.gameObject.SetActive(false);

            buttonsContainer = transform.Find("ButtonsContainer");
            starChestContainer = buttonsContainer.Find("ButtonProgressChest").GetComponent<ProgressChestButton>();
            freeStuffButton = buttonsContainer.Find("ButtonFreeStuff").GetComponent<Button>();
            buttonDaily = buttonsContainer.Find("ButtonDailyDeal").GetComponent<Button>();
            buttonWhatsNew = buttonsContainer.Find("ButtonWhatsNew").GetComponent<Button>();
            buttonUpdateAvailable = buttonsContainer.Find("ButtonPleaseUpdate").GetComponent<Button>();
            buttonFBLike = buttonsContainer.Find("ButtonFBLike").GetComponent<FBMenuButton>();
            buttonFBConnect = buttonsContainer.Find("ButtonFBConnect").GetComponent<FBMenuButton>();
            buttonFBInvite = buttonsContainer.Find("ButtonFBInvite").GetComponent<FBMenuButton>();
            buttonShowAllStudios = transform.Find("ButtonShowAllStudios").GetComponent<Button>();
            buttonShowAllStudios.onClick.AddListener(OnShowAllStudiosClicked);
            buttonLeaderboards = transform.Find("ButtonLeaderboards").GetComponent<Button>();
            buttonLeaderboards.onClick.AddListener(OnShowLeaderboardsClicked);
            // The masters league item has its own leaderboards button. That is why Enter hides the
            // main leaderboards button while that item is active.
            mastersLeagueItem.transform.Find("ButtonLeaderboardsML").GetComponent<Button>().onClick.AddListener(OnShowLeaderboardsClicked);
            buttonFriends = transform.Find("ButtonFriendsContainer/Button").GetComponent<Button>();
            buttonFriends.onClick.AddListener(OnFriendsButtonClicked);
            buttonFriendsBadge = transform.Find("ButtonFriendsContainer/Badge").GetComponent<NotificationBadge>();

            buttonWhatsNew.onClick.AddListener(() =>
            {
                AppManager.Flow.GoToPlace(AppPlace.PopupOldUsersTransition);
            });
            // Only Android and iPhone players get a store link opened. On any other platform this
            // button does nothing.
            buttonUpdateAvailable.onClick.AddListener(() =>
            {
                if(Application.platform == RuntimePlatform.Android)
                    Application.OpenURL(Configurations.general.androidUpdateLink);
                if(Application.platform == RuntimePlatform.IPhonePlayer)
                    Application.OpenURL(Configurations.general.iosUpdateLink);
            });
            freeStuffButton.onClick.AddListener(() =>
            {
                AppManager.Flow.GoToPlace(AppPlace.PopupFreeStuff);
            });            

            buttonClaimChest = buttonsContainer.Find("ButtonClaimChest").GetComponent<ClaimChestButton>();
            buttonClaimChest.Init();
            // This subscription is added once here and removed only in OnDestroy.
            // UpdateViewFromUserState, by contrast, is added in Enter and removed in Exit.
            MainUser.Instance.onUserStateUpdated += buttonClaimChest.OnUserStateChanged;
        }

        public override Tween Enter()
        {
            Debug.Log("enter arena select" + gameObject.activeInHierarchy);
            base.Enter();
            // The lobby is joined on every entry. StartMatch later opens matchmaking only while
            // CurrentLobby is the matchmaking lobby.
            PhotonNetworkManager.Instance.JoinMatchmakingLobby();

            if (AppManager.Instance.activeGame != null)
            {
                AppManager.Instance.activeGame.isRebuilding = false;
            }

            // Removing the handler before adding it keeps a single subscription, because Enter can
            // run again without Exit (UpdateViewFromUserState calls Enter directly).
            MainUser.Instance.onUserStateUpdated -= UpdateViewFromUserState;
            MainUser.Instance.onUserStateUpdated += UpdateViewFromUserState;

            // Same remove-then-add pattern, so OnReturnFromContextSwitch fires once per context
            // return.
            DisconnectionHandler.onReturnToContext -= OnReturnFromContextSwitch;
            DisconnectionHandler.onReturnToContext += OnReturnFromContextSwitch;

            UserState userState = MainUser.Instance.GetUserState();
            Sequence enterSequence = DOTween.Sequence();

            AppManager.Flow.topBar.Show();
            AppManager.Flow.topBar.SetEnable(true);

            playDailyModeButton.UpdateDailyModeIfNeeded();

            // This must run before studioItem is used below. It calls SetCurrnetArena, which
            // assigns studioItem on the first entry and whenever the arena index changes.
            UpdateLayout();
            mastersLeagueItem.UpdateRank(userState.lastRankShown);

            reconnectToActiveGameOverlay.SetActive(false);
            EnableClicks(true);

            // The friends badge count is recomputed here and again on every user-state update.
            buttonFriendsBadge.NotificationCount = MainUser.Instance.ClaimableFriendRewards();

            if (!preventStarChestAndStudioBarsUpdateOnNextEnter)
            {
                starChestContainer.UpdateBar(userState.currentProgressChestCounter, true);
                studioItem.UpdateProgressBar(userState.trophies, false);
                onFireStatus.UpdateState();
            }

            // The time since the old-user update is compared against 259200, which is three days
            // counted in seconds. The same flag drives the transition popup below and the What's
            // New button near the end.
            bool showWhatsNewBadge = MetaGameServerManager.Instance.EstimatedServerTime - userState.oldUserUpdateTime < 3 * 24 * 3600;

            // The popup chain runs only when no room is pending or the pending room is closed. An
            // open pending room gets the reconnect overlay further down instead.
            if (string.IsNullOrEmpty(PhotonNetworkManager.Instance.PendingRoomID) || !PhotonNetworkManager.Instance.IsPendingRoomOpen)
            {
                if (!preventStarChestAndStudioBarsUpdateOnNextEnter)
                {
                    // Each candidate below is tried only if nothing earlier scheduled a popup. At
                    // most one popup is queued per Enter, in this order: old-user transition,
                    // device not supported, pending team, restore user, rate us, push request,
                    // server messages.
                    bool shownSomething = false;

                    // The pref defaults to 13 and is set to 14 as soon as the popup is scheduled,
                    // so later entries fail the <= 13 test. The popup is queued once while the
                    // pref is kept, even if the three-day window is still open.
                    if (showWhatsNewBadge && PlayerPrefs.GetInt("PopupOldUsersTransitionDisplayed", 13) <= 13)
                    {
                        PlayerPrefs.SetInt("PopupOldUsersTransitionDisplayed", 14);
                        shownSomething = true;
                        // The delayed callback rechecks that the flow is still at Home, because
                        // the user may have navigated away during the 0.3 s wait.
                        DOVirtual.DelayedCall(.3f, () =>
                        {
                            if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                            {
                                AppManager.Flow.GoToPlace(AppPlace.PopupOldUsersTransition);
                            }
                        });
                    }

                    if (!shownSomething && PopupDeviceNotSupported.IsDeviceNotSupported() && !popupDeviceNotSupportedShown)
                    {
                        shownSomething = true;
                        DOVirtual.DelayedCall(1.0f, () =>
                        {
                            if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                            {
                                // The flag is raised only when the popup really opens. If the flow
                                // has left Home, a later Enter tries again.
                                popupDeviceNotSupportedShown = true;
                                AppManager.Flow.GoToPlace(AppPlace.PopupDeviceNotSupported);
                            }
                        }).SetTarget(transform);
                    }

                    if (!shownSomething && PopupTeamInfo.HavePendingTeam())
                    {
                        shownSomething = true;
                        DOVirtual.DelayedCall(1.0f, () =>
                        {
                            if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                            {
                                PopupTeamInfo.ShowPendingTeam();
                            }
                        }).SetTarget(transform);
                    }

                    if (!shownSomething && PopupRestoreUser.HavePending())
                    {
                        shownSomething = true;
                        DOVirtual.DelayedCall(1.0f, () =>
                        {
                            if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                            {
                                PopupRestoreUser.ShowPending();
                            }
                        }).SetTarget(transform);
                    }

                    // Rate-us and push-request prompts are considered only when the user state
                    // holds no pending server messages, so waiting messages get the slot first.
                    if (!shownSomething && userState.pendingServerMessages.Count == 0)
                    {
                        if (!shownSomething && !AppManager.Flow.IsPopupActive)
                        {
                            shownSomething = ShowRateUsPop();
                        }

                        if (!shownSomething && !AppManager.Flow.IsPopupActive)
                        {
                            shownSomething = ShowPrePushRequestPopup();
                        }
                    }

                    // Server messages are checked only if nothing else was scheduled and no popup
                    // is currently open.
                    if (!shownSomething && !AppManager.Flow.IsPopupActive)
                    {
                        CheckForServerMessages();
                    }
                }
            }

            _2dxFX_Shiny_Reflect shineEffect = playButton.GetComponentInChildren<_2dxFX_Shiny_Reflect>(true);
            // The assignment both sets the shine effect's enabled state and serves as the
            // condition. With 0, 1 or 2 games played, the shine is on and the button pulses
            // between scale 1 and 1.2 forever. From three games on, the shine is off and tweens
            // targeting the button transform are killed.
            if (shineEffect.enabled = MainUser.TotalGamesPlayed < 3)
            {
                playButton.transform.DOScale(Vector3.one * 1.2f, .6f).SetLoops(-1, LoopType.Yoyo);
            }
            else
            {
                DOTween.Kill(playButton.transform);
            }

            // Arena index 0 is the academy. There, the onboarding progress box replaces the bottom
            // buttons, and on-fire status is hidden.
            bool isInAcademy = userState.currentArenaIndex == 0;
            onboardingProgress.gameObject.SetActive(isInAcademy);
            buttonsContainer.gameObject.SetActive(!isInAcademy);

            // The leaderboards button needs the trophy threshold and an inactive masters league
            // item. Example: with a threshold of 400, a player at 399 trophies does not see it.
            buttonLeaderboards.gameObject.SetActive(userState.trophies >= Configurations.general.showLeaderboardsTrophyThreshold && !mastersLeagueItem.gameObject.activeSelf);

            // Outside the academy the friends button always shows. Inside it, the button shows
            // only once the user has friends.
            bool buttonFriendsEnabled = !isInAcademy || MainUser.HaveFriends;

            buttonFriends.gameObject.SetActive(buttonFriendsEnabled);

            onFireStatus.gameObject.SetActive(!isInAcademy);

            // The pending room is consumed here. An open room shows the reconnect overlay and
            // blocks clicks. In both cases the ID and open flag are reset, so the next Enter runs
            // the popup chain normally.
            if(!string.IsNullOrEmpty(PhotonNetworkManager.Instance.PendingRoomID))
            {
                if(PhotonNetworkManager.Instance.IsPendingRoomOpen)
                {
                    SetReconnectPopupState(true);
                }

                PhotonNetworkManager.Instance.PendingRoomID = null;
                PhotonNetworkManager.Instance.IsPendingRoomOpen = false;
            }

            DOVirtual.DelayedCall(2.0f, RunTests);

            buttonWhatsNew.gameObject.SetActive(showWhatsNewBadge);
            // The update button appears when this build's minor version is below the configured
            // soft-update minimum.
            buttonUpdateAvailable.gameObject.SetActive(Configurations.minorGameVersion < Configurations.general.softUpdateMinimumVersion);

            SpecialOfferData activeOffer = MainUser.Instance.CurrentPopupOffer;
            // The daily deal button reflects whether MainUser currently has a popup offer.
            buttonDaily.GetComponent<DailyDealButton>().ToggleButton(activeOffer != null);

            // Both handlers only re-run ShowFBButton, which hides the like and connect buttons
            // again.
            buttonFBLike.clicked = () =>
            {
                ShowFBButton();
            };

            buttonFBConnect.clicked = () =>
            {
                ShowFBButton();
            };

            // This call comes after the daily deal button is toggled, because the invite condition
            // reads that button's activeSelf.
            ShowFBButton();

            ErrorHandler.Instance.CheckResend(false);

            // The flag is cleared last, so everything earlier in this Enter saw the value
            // ReturnFromGame left.
            preventStarChestAndStudioBarsUpdateOnNextEnter = false;

            return enterSequence;
        }

        /// <summary>
        /// An active overlay means clicks are blocked. Hiding it re-enables them.
        /// </summary>
        public void SetReconnectPopupState(bool state)
        {
            EnableClicks(!state);
            reconnectToActiveGameOverlay.SetActive(state);
        }

        /// <summary>
        /// The like and connect buttons are always hidden here. Invite shows only when the player
        /// has more than 150 trophies, the daily deal button is inactive, and sessionCount is a
        /// multiple of inviteFriendsHomeScreenShlongFrequency. Example: with a frequency of 3,
        /// session 6 shows it and session 7 does not.
        /// </summary>
        void ShowFBButton()
        {
            UserState userState = MainUser.Instance.GetUserState();
            buttonFBLike.ToggleButton(false, false);
            buttonFBConnect.ToggleButton(false, false);
            buttonFBInvite.ToggleButton(userState.trophies > 150 && !buttonDaily.gameObject.activeSelf && userState.sessionCount % Configurations.general.inviteFriendsHomeScreenShlongFrequency == 0, false);
        }

        /// <summary>
        /// Takes the first home-screen message, removes it from the local user state, and schedules
        /// the matching popup. Returns false when there are no messages or a special offer's data
        /// is missing. Returns true otherwise, including when the message matched no branch and was
        /// only removed locally.
        /// </summary>
        public bool CheckForServerMessages()
        {
            UserState userState = MainUser.Instance.GetUserState();
            List<PendingServerMessage> pendingMessages = MainUser.Instance.HomeScreenPendningMessages();

            Debug.Log("check for home screen server messages " + pendingMessages.Count);

            if (pendingMessages.Count == 0)
            {
                Debug.Log("no home screen pending messages!");
                return false;
            }

            PendingServerMessage message = pendingMessages[0];

            // An exact type comparison, not "is". Only messages of the plain base type take this
            // path, and subclasses go to the dispatch below.
            if (message.GetType() == typeof(PendingServerMessage))
            {
                userState.pendingServerMessages.Remove(message);
                MainUser.Instance.SetUserState(userState);

                MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
                // Base-type messages are deleted on the server and skipped through recursion. A
                // run of them is drained in one call until a subclass message or an empty list is
                // reached.
                return CheckForServerMessages();
            }
            else
            {
                userState.pendingServerMessages.Remove(message);
                MainUser.Instance.SetUserState(userState);

                if (message is PendingStudioUnlockedMessage)
                {
                    // Clicks stay blocked for the 2.5 s delay and are re-enabled at its end, even
                    // if the flow has left Home and no popup opened.
                    EnableClicks(false);
                    DOVirtual.DelayedCall(2.5f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            PendingStudioUnlockedMessage unlockMessage = message as PendingStudioUnlockedMessage;
                            PopupItem unlockPopup = null;

                            // Studio index 1 opens the multiplayer-unlocked popup. Any other index
                            // opens the studio-unlocked popup initialised with that index.
                            if (unlockMessage.newStudioIndex == 1)
                            {
                                unlockPopup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupMultiplayerUnlocked).GetComponent<PopupMultiplayerUnlocked>();
                                (unlockPopup as PopupMultiplayerUnlocked).Init();
                            }
                            else
                            {
                                unlockPopup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupStudioUnlocked).GetComponent<PopupStudioUnlocked>();
                                (unlockPopup as PopupStudioUnlocked).Init(unlockMessage.newStudioIndex);
                            }

                            // The server delete is sent only when the popup opened at Home. A
                            // successful delete is followed by a network reconnect.
                            MetaGameServerManager.Instance.DeletePendingServerMessage(unlockMessage.id, r =>
                            {
                                if (r.isSuccessful)
                                {
                                    PhotonNetworkManager.Instance.Reconnect();
                                }
                            });

                            unlockPopup.exited = () =>
                            {
                                if (onShowUnlocked != null)
                                    onShowUnlocked(unlockMessage.newStudioIndex);
                            };
                        }
                        EnableClicks(true);
                    }).SetTarget(transform);

                }
                else if (message is PendingShowEnterYourNameMessage)
                {
                    // The name popup opens only for users who are not FB-connected and have never
                    // changed their name. The server delete is sent after the delay in either
                    // case, with no Home check.
                    DOVirtual.DelayedCall(MINIMUM_ACTION_DURATION, () =>
                    {
                        if (!MainUser.IsFbConnected && !MainUser.Instance.GetUserState().userNameChanged)
                        {
                            PopupEnterYourName enterYourNamePopup = AppManager.Flow.GoToPopup(AppPlace.PopupEnterYourName)
                                .GetComponent<PopupEnterYourName>();
                        }
                        MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
                    });

                }
                else if (message is PendingFriendsJoinedMessage)
                {
                    // The friends-joined, notification-reward and season-end branches pass the
                    // message to the popup's Init and send no server delete from here.
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            PopupFriendsJoined friendsJoinedPopup = AppManager.Flow.GoToPopup(AppPlace.PopupFriendsJoined)
                                .GetComponent<PopupFriendsJoined>();
                            friendsJoinedPopup.Init(message as PendingFriendsJoinedMessage);
                        }
                    });
                }
                else if (message is PendingNotificationRewardMessage)
                {
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            PopupClaimNotificationReward rewardPopup =  AppManager.Flow.GoToPopup(AppPlace.PopupClaimNotificationReward)
                                .GetComponent<PopupClaimNotificationReward>();
                            rewardPopup.Init(message as PendingNotificationRewardMessage);
                        }
                    });
                }
                else if (message is PendingSeasonEndMessage)
                {
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            PopupMasterLeagueSeasonEnd seasonEndPopup = AppManager.Flow.GoToPopup(AppPlace.PopupMasterLeagueSeasonEnd)
                            	.GetComponent<PopupMasterLeagueSeasonEnd>();
                            seasonEndPopup.Init(message as PendingSeasonEndMessage);
                        }
                    });
                }
                else if (message is PendingTournamentEndMessage)
                {
                    // The tournament-end and daily-champion popups open after the delay without
                    // checking that the flow is still at Home.
                    DOVirtual.DelayedCall(MINIMUM_ACTION_DURATION, () =>
                    {
                        view.tournaments.PopupTournamentEnd winPopup = AppManager.Flow.GoToPopup(AppPlace.PopupTournamentEnd)
                            .GetComponent<view.tournaments.PopupTournamentEnd>();
                        winPopup.Init(message as PendingTournamentEndMessage);
                    });
                }
                else if (message is PendingDailyChampionMessage)
                {
                    DOVirtual.DelayedCall(MINIMUM_ACTION_DURATION, () =>
                    {
                        view.tournaments.PopupDailyChampionWinner winPopup = AppManager.Flow.GoToPopup(AppPlace.PopupDailyChampionWinner)
                            .GetComponent<view.tournaments.PopupDailyChampionWinner>();
                        winPopup.Init(message as PendingDailyChampionMessage);
                    });
                }
                else if (message is PendingSeasonStartMessage)
                {
                    // The season-start, invite and FB-connect messages are deleted on the server
                    // before the delay. They are gone even if the flow leaves Home and no popup
                    // opens.
                    MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            PopupMasterLeagueSeasonStart seasonStartPopup = AppManager.Flow.GoToPopup(AppPlace.PopupMasterLeagueSeasonStart)
                                .GetComponent<PopupMasterLeagueSeasonStart>();
                            seasonStartPopup.Init(message as PendingSeasonStartMessage);
                        }
                    });
                }
                else if(message is PendingShowInvitePopupMessage)
                {
                    MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            AppManager.Flow.GoToPlace(AppPlace.PopupInviteFriends);
                        }
                    });
                }
                else if(message is PendingShowFBConnectMessage)
                {
                    MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            AppManager.Flow.GoToPlace(AppPlace.PopupFacebookConnect);
                        }
                    });
                }
                else if(message is PendingSpecialOfferMessage && PurchaseHandler.Instance.isInitialized && 
                    (message as PendingSpecialOfferMessage).specialOfferSlot == SpecialOfferSlot.HomePopup)
                {
                    // Diamond offers skip the CanDisplay check.
                    if((message as PendingSpecialOfferMessage).isDiamondOffer ||
                        PopupSpecialOffer.CanDisplay(MainUser.Instance.GetSpecialOfferById((message as PendingSpecialOfferMessage).specialOfferId)))
                    {
                        PendingSpecialOfferMessage specialOfferMessage = message as PendingSpecialOfferMessage;
                        SpecialOfferData offerData = MainUser.Instance.GetSpecialOfferById(specialOfferMessage.specialOfferId);

                        // The server delete happens before the offer data is null-checked, so a
                        // message whose offer is missing is still deleted and the method returns
                        // false.
                        MetaGameServerManager.Instance.DeletePendingServerMessage(specialOfferMessage.id);

                        if(offerData == null)
                        {
                            return false;
                        }

                        DOVirtual.DelayedCall(.05f, () =>
                        {
                            if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                            {
                                // A single-product offer whose product is a special ability of
                                // rarity 3 uses the diamond-booster popup. Every other offer uses
                                // the generic special-offer popup.
                                if (offerData.products.Count == 1 &&
                                    offerData.products[0].productType == SpecialOfferProductType.SpecialAbility &&
                                    Configurations.logic.specialAbilities.GetConfig(offerData.products[0].boosterType).rarity == 3)
                                {
                                    PopupBuyDiamondBooster buyDiamondPopup = AppManager.Instance.flow
                                        .GoToPopup(AppPlace.PopupBuyDiamondBooster).GetComponent<PopupBuyDiamondBooster>();

                                    buyDiamondPopup.Init(offerData, (sat) =>
                                    {

                                    });
                                }
                                else
                                {
                                    PopupSpecialOffer specialPopup = AppManager.Flow.GoToPopup(AppPlace.PopupSpecialOffer)
                                        .GetComponent<PopupSpecialOffer>();
                                    specialPopup.Init(offerData);
                                }
                            }
                        });
                    }
                    else
                    {
                        // An offer that may not be displayed yet returns true without a server
                        // delete, after the local removal above.
                        return true;
                    }
                }
                else if (message is PendingRemovedFromTeamMessage)
                {
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            PopupJoinTeam.Show(message as PendingRemovedFromTeamMessage);
                        }
                    });
                }
                else if (message is PendingJoinTeamMessage)
                {
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            PopupJoinTeam.Show(message as PendingJoinTeamMessage);
                        }
                    });
                }
                else if (message is PendingLowActivityTeamMessage)
                {
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            PopupLowActivityTeam.Show(message as PendingLowActivityTeamMessage);
                        }
                    });
                }
                else if (message is PendingRestoreUserMessage)
                {
                    // The restore-user message is deleted on the server only when its popup
                    // actually opens at Home.
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                        {
                            PopupRestoreUser.Show((message as PendingRestoreUserMessage).restoreUserData);
                            MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
                        }
                    });
                }
                else if(message is PendingShowFBLikePopup && MainUser.IsFbConnected)
                {
                    MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
                    DOVirtual.DelayedCall(.05f, () =>
                    {
                        AppManager.Flow.GoToPopup(AppPlace.PopupFacebookLike);
                    });
                }

            }

            return true;
        }

        /// <summary>
        /// Removes the two handlers Enter added. The claim-chest subscription from Awake stays
        /// until OnDestroy.
        /// </summary>
        public override Tween Exit()
        {
            MainUser.Instance.onUserStateUpdated -= UpdateViewFromUserState;

            DisconnectionHandler.onReturnToContext -= OnReturnFromContextSwitch;

            Debug.Log("exit arena select");
            return DOTween.Sequence();
        }

        /// <summary>
        /// Each frame, both play buttons mirror whether onFireStatus is currently Active.
        /// </summary>
        void Update()
        {
            playDailyModeButton.SetOnFire(onFireStatus.currentState == OnFireState.Active);
            playButton.SetOnFire(onFireStatus.currentState == OnFireState.Active);

            // Escape, which is also the Android back key in Unity, opens the exit-game popup only
            // at Home and only when AppManager.IsJustBack is false.
            if(!AppManager.IsJustBack && AppManager.Flow.CurrentPlace == AppPlace.Home && Input.GetKeyDown(KeyCode.Escape))
            {
                AppManager.Flow.GoToPlace(AppPlace.PopupExitGame);
            }
        }

        /// <summary>
        /// Rebuilds the studio display only when the user's arena index differs from the cached
        /// one. Otherwise studioItem is left untouched.
        /// </summary>
        void SetCurrnetArena()
        {

            int newArenaIndex = MainUser.Instance.GetUserState().currentArenaIndex;

            if (currentArenaIndex != newArenaIndex)
            {

                foreach (Transform child in studioPlace)
                {
                    // Unity defers Destroy to the end of the frame, so old children still exist
                    // when the new studio is parented and moved to sibling index 1.
                    Destroy(child.gameObject);
                }

                currentArenaIndex = newArenaIndex;

                // trophiesForArena is indexed directly by arena index, so the index must be within
                // that array.
                ArenaTrophiesConfig userTrophiesForArena = Configurations.general.trophiesForArena[newArenaIndex];

                string newArenaId = userTrophiesForArena.arenaId;

                ArenaItemConfig newArenaItemConfig = Configurations.general.GetArenaConfigById(newArenaId);

                // Arenas with a masters-league season reward reuse the existing mastersLeagueItem
                // instead of instantiating a prefab.
                if (userTrophiesForArena.masterLeagueSeasonReward != null)
                {
                    studioItem = mastersLeagueItem;
                    studioItem.Init(newArenaIndex, userTrophiesForArena, false);
                }
                else
                {
                    // prefabName must exactly match a PrefabTypes.Studios member, or Enum.Parse
                    // throws.
                    PrefabTypes.Studios studioToMaterialize = (PrefabTypes.Studios)Enum.Parse(typeof(PrefabTypes.Studios), newArenaItemConfig.prefabName);
                    studioItem = PrefabManager.InstantiatePrefab(studioToMaterialize).GetComponent<StudioSetItemBase>();
                    studioItem.transform.SetParent(studioPlace);
                    studioItem.transform.SetSiblingIndex(1);
                    studioItem.transform.localPosition = Vector3.zero;
                    studioItem.transform.localScale = Vector3.one;
                    // The cast that follows requires the prefab's component to be a StudioSetItem
                    // for AnimateLamps to run.
                    studioItem.Init(newArenaIndex, userTrophiesForArena, false);

                    ((StudioSetItem)studioItem).AnimateLamps();
                }
            }
        }

        /// <summary>
        /// Arena 0 picks "Academy". Masters league players get "MLLastArena" on the final arena and
        /// "ML" elsewhere. Everyone else gets "Normal". Example: with 10 arenas, a masters league
        /// player at index 9 gets "MLLastArena" and at index 8 gets "ML".
        /// </summary>
        void UpdateLayout()
        {
            SetCurrnetArena();

            string layout = "Normal";

            if (MainUser.Instance.GetUserState().currentArenaIndex == 0)
            {
                layout = "Academy";
            }
            else if (MainUser.IsInMastersLeague)
            {
                if (MainUser.Instance.GetUserState().currentArenaIndex == Configurations.general.arenas.Length - 1)
                {
                    layout = "MLLastArena";
                }
                else
                {
                    layout = "ML";
                }
            }
            multiLayoutSelector.UpdateLayout(layout);
        }

        /// <summary>
        /// Runs when the player comes back from a match. It flies trophy and star particles from
        /// the given screen origins into the studio or onboarding bar and the star chest, schedules
        /// follow-up checks, and flags the next Enter to skip bar refreshes. A null model is
        /// accepted and skips every particle effect.
        /// </summary>
        public void ReturnFromGame(MatchEndModel model, Vector3 trophyOrigin, List<Vector3> starOrigins, List<Vector3> starRotations)
        {
            Debug.Log("[ReturnFromGame] in academy? " + Onboarding.IsInAcademy);
            Debug.Log("[ReturnFromGame] studio is " + studioItem.name);

            bool isInNormalArena = MainUser.Instance.GetUserState().currentArenaIndex != 0;

            UserState currentUserState = MainUser.Instance.GetUserState();
            // Captured once so both particle callbacks apply the same trophy count.
            int newTrophyCount = currentUserState.trophies;

            // Particles fly only for a win that earned trophies. Otherwise the bars jump to the
            // current count immediately.
            if(model != null && model.didUserWon && model.gameResultModel.trophiesEarned > 0)
            {
                Debug.Log("[ReturnFromGame] calc trophies particles");
                EmitterParams trophyParams = new EmitterParams
                {
                    minDuration = 1.2f,
                    maxDuration = 1.4f,
                    minEndSize = 0f,
                    maxEndSize = 0f,
                    minStartSize = 0.8f,
                    amount = Mathf.Min(5, model.gameResultModel.trophiesEarned),
                    spread = 1.3f,
                    minHoverDelay = 0.2f,
                    maxHoverDelay = 0.3f,
                };

                Vector3 trophyTarget = Vector3.one;

                // In the academy, trophies fly to the onboarding gauge icon, and both bars update
                // when the first particle lands.
                if(!isInNormalArena)
                {
                    Debug.Log("[ReturnFromGame] send trophies particles to onboarding trophy icon position");
                    trophyTarget = onboardingProgress.gauge.Find("Icon").position;
                    trophyParams.particleReachedTarget = onboardingProgress.PlayPostFillParticleEffect;
                    trophyParams.firstParticleReachedTarget = () =>
                    {
                        onboardingProgress.UpdateBar(newTrophyCount, true);
                        studioItem.UpdateProgressBar(newTrophyCount, true);
                    };
                }
                else
                {
                    // The top bar's auto-update stays off from here until the first trophy
                    // particle lands, then it is switched back on together with the studio bar
                    // update.
                    AppManager.Flow.topBar.ignoreEnableAutoUpdate = true;
                    trophyTarget = studioItem.GetProgressBarTargetPosition();
                    AppManager.Flow.topBar.Show();
                    trophyParams.firstParticleReachedTarget = () =>
                    {
                        AppManager.Flow.topBar.ignoreEnableAutoUpdate = false;
                        AppManager.Flow.topBar.EnableAutoUpdate();
                        studioItem.UpdateProgressBar(newTrophyCount, true);
                    };
                }

                OnScreenEffects.EmitParticlesCluster(PrefabTypes.Effects.TrophyParticle, trophyOrigin, trophyTarget, trophyParams);
            }
            else
            {
                Debug.Log("[ReturnFromGame] update trophies");
                onboardingProgress.UpdateBar(MainUser.Instance.GetUserState().trophies, true);
                studioItem.UpdateProgressBar(newTrophyCount, true);
            }

            // Stars fly only in a normal arena while the chest is not in cooldown. During cooldown
            // the chest bar is left unchanged.
            if(isInNormalArena && !starChestContainer.IsInCooldown)
            {
                if(model != null && model.gameResultModel.starsCollected > 0)
                {
                    // One particle per collected star, each launched from starOrigins with
                    // starRotations. The chest bar, a punch on the star icon and a hit sound all
                    // start when the first particle arrives.
                    EmitterParams starParams = new EmitterParams
                    {
                        minDuration = 0.6f,
                        maxDuration = 0.6f,
                        minEndSize = 0f,
                        maxEndSize = 0f,
                        minStartSize = 1f,
                        amount = model.gameResultModel.starsCollected,
                        spread = 0f,
                        minHoverDelay = 0f,
                        maxHoverDelay = MINIMUM_ACTION_DURATION,
                        fadeInDuration = 0f,
                        particleReachedTarget = starChestContainer.PlayPostFillParticleEffect,
                        firstParticleReachedTarget = () =>
                        {
                            starChestContainer.UpdateBar(MainUser.Instance.GetUserState().currentProgressChestCounter, true);
                            starChestContainer.starIcon.DOPunchScale(Vector3.one * 0.5f, 1.0f, 10, 1.0f);                
                            SoundsManager.PlaySound(SFX.SFX_STARS_HITTING_STARS_CHEST, 0.000f, 0.9f);
                        }
                    };
                    OnScreenEffects.EmitParticlesCluster(PrefabTypes.Effects.StarParticle, starOrigins, starChestContainer.starIcon.position, starParams, starRotations);

                    SoundsManager.PlaySound(SFX.SFX_STARS_BURSTING, 0.000f, 0.9f);
                    SoundsManager.PlaySound(SFX.SFX_COINS_AND_STARS_FLYING_TO_CHEST, 0.800f, 0.9f);
                }
                else
                {
                    starChestContainer.UpdateBar(MainUser.Instance.GetUserState().currentProgressChestCounter, true);
                }
            }

            // In a normal arena, on-fire status refreshes after 1.5 s and server messages are
            // checked after 3 s. In the academy, messages are checked after 1.5 s.
            if(isInNormalArena)
            {
                DOVirtual.DelayedCall(1.5f, onFireStatus.UpdateState).SetTarget(transform);
                DOVirtual.DelayedCall(3.0f, () =>
                {
                    CheckForServerMessages();
                }).SetTarget(transform);
            }
            else
            {
                DOVirtual.DelayedCall(1.5f, () =>
                {
                    CheckForServerMessages();
                }).SetTarget(transform);
            }

            AppManager.Flow.navigationBar.CheckSpecialOfferBubble(true);

            PopupStats.ClearUserCache();

            // Makes the following Enter skip the bar refreshes and popup chain that this method
            // already covers.
            preventStarChestAndStudioBarsUpdateOnNextEnter = true;

            // Every root object in the active scene that carries a GreyControl is destroyed.
            GameObject[] rootObjects = SceneManager.GetActiveScene().GetRootGameObjects();

            foreach(GameObject go in rootObjects)
            {
                if(go.GetComponent<GreyControl>() != null)
                {
                    Destroy(go);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as the popup is scheduled. Conditions: no pending server messages,
        /// more than 10 games played, PopupRateUs allows it, the last game was won, and at least
        /// ratePopupInterval games since it was last shown. Example: with an interval of 20 and a
        /// last-shown count of 15, it becomes eligible at 35 games.
        /// </summary>
        public bool ShowRateUsPop()
        {
            UserState userState = MainUser.Instance.GetUserState();
            int lastShownGameCount = PlayerPrefs.GetInt("lastShownGameCount", 0);
            if(userState.pendingServerMessages.Count == 0 && MainUser.TotalGamesPlayed > 10 &&
                PopupRateUs.IsAbleToShow && MainUser.TotalGamesPlayed >= lastShownGameCount + Configurations.general.ratePopupInterval &&
                MainUser.lastGameWon)
            {
                DOVirtual.DelayedCall(1.0f, () =>
                {
                    if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                    {
                        // The pref is written only when the popup really opens. If the flow has
                        // left Home, the count is unchanged and a later Enter can try again.
                        PlayerPrefs.SetInt("lastShownGameCount", MainUser.TotalGamesPlayed);
                        PopupRateUs.Show();
                    }
                }).SetTarget(transform);

                return true;
            }

            return false;
        }

        void AfterUpdatedOnboardingProgress()
        {
            Debug.Log("AfterUpdatedOnboardingProgress");
            EnableClicks(true);
            CheckForServerMessages();
        }

        /// <summary>
        /// The override hook, when set, replaces the normal PvE start for the current arena's game
        /// mode.
        /// </summary>
        public void OnPlayClicked()
        {
            if(overridePlayButtonClick != null)
            {
                overridePlayButtonClick();
                return;
            }

            int arenaIndex = MainUser.Instance.GetUserState().currentArenaIndex;
            ArenaTrophiesConfig trophiesForArenaConfig = Configurations.general.trophiesForArena[arenaIndex];

            StartMatch(MatchType.Pve, trophiesForArenaConfig.gameModeId);
        }

        public void OnPlayDailyModeClicked()
        {
            StartMatch(MatchType.DailyMode, playDailyModeButton.gameModeModel.id);
        }

        /// <summary>
        /// Resolves match rules for the game mode and starts matchmaking, either directly or after
        /// a booster choice.
        /// </summary>
        void StartMatch(MatchType matchType, string gameModeId)
        {
            UserState userState = MainUser.Instance.GetUserState();
            ArenaTrophiesConfig trophiesForArenaConfig = Configurations.general.trophiesForArena[userState.currentArenaIndex];
            Debug.LogWarning("mode id " + gameModeId);
            MatchRulesModel matchRules = Configurations.general.GetMatchRulesByGameModeId(gameModeId);

            bool abilityLocked = matchRules.abilityLocked;
            Match3Engine.Match3Engine.Data.ArenaSettingsOverrides settingsOverride = Configurations.GetCurrentArenaMatchRulesOverride();

            // A non-null arena override with match rules replaces the game mode's abilityLocked
            // value.
            if(settingsOverride != null && settingsOverride.matchRules != null)
            {
                abilityLocked = settingsOverride.matchRules.abilityLocked;
            }
            //Ability Locked//
            if(!abilityLocked)
            {
                PopupBoosterSelect popupBoosterSelect = AppManager.Instance.flow.GoToPlace(AppPlace.PopupBoosterSelect).GetComponent<PopupBoosterSelect>();
                popupBoosterSelect.Init(matchRules.preventedBoosters);
                // After a booster is picked, matchmaking opens only if the current lobby is the
                // matchmaking lobby joined in Enter. Otherwise the selection has no effect here.
                popupBoosterSelect.onAbilitySelect += (SpecialAbilityType selectedAbility) =>
                {
                    if (PhotonNetworkManager.Instance.CurrentLobby == TypedLobby.MatchMakingLobby)
                    {
                        MatchmakingInProgressPopup matchmakingInProgressPopup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupMatchMaking).GetComponent<MatchmakingInProgressPopup>();
                        matchmakingInProgressPopup.StartArena(selectedAbility, trophiesForArenaConfig, matchType, gameModeId);
                    }
                };
            }
            else
            {
                // With abilities locked, no booster choice is offered and
                // Onboarding.trainingSpecialAbility is used.
                MatchmakingInProgressPopup matchmakingInProgressPopup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupMatchMaking).GetComponent<MatchmakingInProgressPopup>();
                matchmakingInProgressPopup.StartArena(Onboarding.trainingSpecialAbility, trophiesForArenaConfig, matchType, gameModeId);
            }
        }

        /// <summary>
        /// Reacts to MainUser state changes while this view is entered. An account switch or a
        /// first friend re-runs Enter, and a changed fbUserId may trigger the push-request prompt.
        /// </summary>
        void UpdateViewFromUserState(UserState oldState, UserState newState)
        {
            // Counts as an account switch only when both states and both userIds are non-null and
            // the IDs differ.
            bool showOnboarding = oldState != null && oldState.userId != null && newState != null && newState.userId != null && oldState.userId != newState.userId;
            // Any change of fbUserId counts, including from null to a value.
            bool fbConnected = oldState != null && newState != null && oldState.fbUserId != newState.fbUserId;

            if (showOnboarding)
			{
                // For a switched account in onboarding phase 3, the navigation bar and bottom
                // buttons are brought back and the play override is dropped before Enter runs.
                if(newState.onboardingPhase == 3)
                {
                    AppManager.Flow.navigationBar.Show(false);
                    ShowcaseBottomButtons();
                    overridePlayButtonClick = null;
                }
				Enter();
			} 
            else if(fbConnected)
            {
                ShowPrePushRequestPopup();
            }

            // Going from zero friends to some re-runs Enter, so the academy friends button, which
            // depends on HaveFriends, appears.
            bool friendsChanged = !showOnboarding && oldState != null && newState != null && 
                oldState.friendsData != null && oldState.friendsData.Count == 0 && 
                newState.friendsData != null && newState.friendsData.Count > 0;

            if(friendsChanged)
            {
                Enter();
            }

            buttonFriendsBadge.NotificationCount = MainUser.Instance.ClaimableFriendRewards();
        }

        void OnShowAllStudiosClicked()
        {
            AppManager.Flow.GoToPlace(AppPlace.PopupAllStudios);
        }

        void OnShowLeaderboardsClicked()
        {
            AppManager.Flow.GoToPlace(AppPlace.PopupLeaderboard);
        }

        void OnFriendsButtonClicked()
        {
            AppManager.Flow.GoToPlace(AppPlace.PopupFriendsReward);
        }

        /// <summary>
        /// Removes all three subscriptions and kills every tween targeting this transform. Delayed
        /// calls created without SetTarget(transform) are not affected by this Kill.
        /// </summary>
        void OnDestroy()
        {
            MainUser.Instance.onUserStateUpdated -= UpdateViewFromUserState;

            MainUser.Instance.onUserStateUpdated -= buttonClaimChest.OnUserStateChanged;

            DisconnectionHandler.onReturnToContext -= OnReturnFromContextSwitch;

            DOTween.Kill(transform);
        }

        void RunTests()
        {
        }

        #region DRAGONS
        void OnButtonPlayOfflineClicked()
        {
            // Practice mode gets its own minimal user state, separate from the real one.
            MainUser.Instance.practiceState = new UserState()
            {
                userName = "Player",
                playerLevel = 0
            };
            // With a single entry, Sample always returns "spotlight-stars".
            string[] types = new string[]
            {
                "spotlight-stars"
            };
            GameObject popupBoosterSelectGO = AppManager.Flow.GoToPlace(AppPlace.PopupBoosterSelect);
            popupBoosterSelectGO.GetComponent<PopupBoosterSelect>().Init(Configurations.general.challengePreventedBoosters);

            popupBoosterSelectGO.GetComponent<PopupBoosterSelect>().onAbilitySelect += (SpecialAbilityType abilityType) =>
            {
                string randomGameMode = types.Sample();

                ArenaItemConfig config = Configurations.general.GetArenaConfigById(randomGameMode);

                // The "classic" rules are taken and their board abilities, turn time, moves per
                // turn and ability cost are set to practice values.
                config.matchRules = Configurations.general.matchRules.FirstOrDefault(i => i.id == "classic");
                config.matchRules.boardAbilities[BoardAbilityType.Wind_Boosters] = 1;
                config.matchRules.boardAbilities[BoardAbilityType.OutsideShuffle] = 0;
                config.matchRules.boardAbilities[BoardAbilityType.SameTier] = 10;
                config.matchRules.timePerTurn = 60;
                config.matchRules.movesPerTurn = 2;
                config.matchRules.specialAbilityCostOverride = 1;

                // Masking with 0x7fffffff clears the sign bit, so Seed is never negative.
                Match3GameData gameData = new Match3GameData()
                {
                    Seed = 0x7fffffff & (int)DateTime.Now.Ticks,

                    MatchType = MatchType.Practice,
                    ShowSettings = config
                };

                MainUser m = MainUser.Instance;
                UserState me = m.GetUserState();
                // The opponent is a clone of the user's own state with a different userId, so the
                // game gets two players with distinct IDs.
                UserState fakeUser = m.GetUserState().Clone();

                fakeUser.userId = "zzz";

                // Both players get fixed special abilities and share the same board abilities.
                gameData.AddPlayer(me, SpecialAbilityType.Bulldozer, config.matchRules.boardAbilities);
                gameData.AddPlayer(fakeUser, SpecialAbilityType.ASplashOfColor, config.matchRules.boardAbilities);

                AppManager.Instance.StartGame(gameData);

            };

        }
        #endregion DRAGONS

        public void HideBottomButtons()
        {
            buttonsContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Activates the bottom buttons and pops them in: free stuff grows at 1 s with an explosion
        /// at 1.1 s, and the star chest grows at 1.2 s with an explosion at 1.3 s. Each explosion
        /// object is destroyed after 4 s.
        /// </summary>
        public void ShowcaseBottomButtons()
        {
            buttonsContainer.gameObject.SetActive(true);
            Sequence showcaseSequence = DOTween.Sequence();
            // The star chest's x scale is read before being zeroed. The free-stuff button grows to
            // that value, while the star chest itself grows to Vector3.one.
            float size = starChestContainer.transform.localScale.x;
            starChestContainer.transform.localScale = Vector3.zero;
            freeStuffButton.transform.localScale = Vector3.zero;

            showcaseSequence.Insert(1f, freeStuffButton.transform.DOScale(size, 0.4f).SetEase(Ease.OutBack));
            showcaseSequence.InsertCallback(1.1f, () =>
            {
                ParticleSystem explosion = PrefabManager.InstantiatePrefab <ParticleSystem>(PrefabTypes.Effects.LargeExplosionPS);
                explosion.transform.position = freeStuffButton.transform.position;
                explosion.Play();
                Destroy(explosion.gameObject, 4f);
            });
            showcaseSequence.Insert(1.2f, starChestContainer.transform.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack));

            showcaseSequence.InsertCallback(1.3f, () =>
            {
                ParticleSystem explosion = PrefabManager.InstantiatePrefab<ParticleSystem>(PrefabTypes.Effects.LargeExplosionPS);
                explosion.transform.position = starChestContainer.transform.position;
                explosion.Play();
                Destroy(explosion.gameObject, 4f);
            });
        }

        /// <summary>
        /// Returns true when the push-request popup was scheduled. The 1 s delayed call opens it
        /// only if the flow is still at Home.
        /// </summary>
        bool ShowPrePushRequestPopup()
        {
            bool shownSomething = false;

            if (ui.notifications.PopupPrePushRequest.IsNeedToShowPopup(false))
            {
                shownSomething = true;

                DOVirtual.DelayedCall(1.0f, () =>
                {
                    if (AppManager.Flow.CurrentPlace == AppPlace.Home)
                    {
                        ui.notifications.PopupPrePushRequest.Show();
                    }
                });
            }

            return shownSomething;
        }

        /// <summary>
        /// Locks or unlocks main-panel scrolling, the top bar and the navigation bar together. The
        /// click blocker is active exactly when clicks are disabled.
        /// </summary>
        public void EnableClicks(bool val)
        {
            Debug.Log("Enable clicks " + val);
            AppManager.Instance.flow.SetMainPanelsScrolling(val);
            AppManager.Instance.flow.topBar.SetEnable(val);
            AppManager.Instance.flow.navigationBar.SetEnabled(val);
            clickBlocker.SetActive(!val);
        }

        /// <summary>
        /// When the app comes back from a context switch, messages and on-fire status are refreshed
        /// only if onboarding is done, no popup is active and the flow is at Home.
        /// </summary>
        void OnReturnFromContextSwitch()
        {
            if (Onboarding.IsDone && !AppManager.Instance.flow.IsPopupActive)
            {
                if (AppManager.Instance.flow.CurrentPlace == AppPlace.Home)
                {
                    CheckForServerMessages();
                    onFireStatus.UpdateState();
                }
            }
        }
    }
}
