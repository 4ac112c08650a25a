/*
 * Shows a tabbed weekly leaderboard popup with four tabs (global, country, teams and friends),
 * fetching each tab's entries from the meta-game server and caching them per tab. Awake wires up
 * the UI and tab buttons, and Enter subscribes to user-state updates before Init selects the
 * current tab and fills the list. UpdateUsersList either renders a cached tab or starts a request
 * whose callback, OnLeaderboardDataReceived, stores and renders the result. While a request is in
 * flight, isLoadingLeaderboard blocks tab switches, so currentTab still names the tab the response
 * belongs to when it arrives.
 */
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using controls;
using network;
using services;
using utils;
using TMPro;
using DG.Tweening;

namespace ui.screens
{
    public class PopupLeaderboards : PopupItem
    {
        Button ButtonGlobal;
        Button ButtonCountry;
        Button ButtonTeams;
        Button ButtonFriends;
        Transform tabs;
        LeaderboardScrollList leaderboardEntriesList;
        Transform spinner;



        /// <summary>
        /// Holds parsed entries per tab, as a list of TeamModel for Teams and of
        /// LeaderboardEntryModel for the others; a tab present here is rendered without a server
        /// request.
        /// </summary>
        private Dictionary<WeeklyLeaderboardTab, object> entriesCache;
        private Dictionary<WeeklyLeaderboardTab, Button> typeToButtonDictionary;
        private WeeklyLeaderboardTab currentTab;
        private bool lastShouldShowFriends;

        /// <summary>
        /// Static, so it outlives a single popup: it keeps the estimated server time of each tab's
        /// last successful response, and that value is sent with the next request for the tab (0 if
        /// none).
        /// </summary>
        private static Dictionary<WeeklyLeaderboardTab, int> lastLeaderboardResponseTime = new Dictionary<WeeklyLeaderboardTab, int>();


        private bool isDestroyed;
        
        private bool isLoadingLeaderboard;

        void Awake()
        {
            // Popups listed below may open over this one.
            appPlace = AppPlace.PopupLeaderboard;

            allowedPopupOnTop = new List<AppPlace>()
            {
                AppPlace.PopupStats,
                AppPlace.PopupTeamInfo,
                AppPlace.PopupInviteFriends,
            };

            isDestroyed = false;

            var bg = content.Find("Background");

            ButtonGlobal = bg.Find("Tabs/ButtonGlobal").GetComponent<Button>();
            ButtonCountry = bg.Find("Tabs/ButtonCountry").GetComponent<Button>();
            ButtonTeams = bg.Find("Tabs/ButtonTeams").GetComponent<Button>();
            ButtonFriends = bg.Find("Tabs/ButtonFriends").GetComponent<Button>();

            leaderboardEntriesList = bg.Find("Panels/ScrollViewItemsList").GetComponent<LeaderboardScrollList>();
            // These margins and the disabled invite panel only configure how the shared scroll
            // list lays out rows here.
            leaderboardEntriesList.showInvitePanel = false;

            leaderboardEntriesList.TopMargin = 50;
            leaderboardEntriesList.VerticalMargin = 10;

            isLoadingLeaderboard = false;
            leaderboardEntriesList.AutoDeactivateOffScreenItems = false;
            // Auto-deactivation stays off while rows are built; one second after the list reports
            // completion it is turned back on and off-screen rows are deactivated. SetTarget ties
            // the delayed call to this popup as its tween target.
            leaderboardEntriesList.complete = () =>
            {
                DOVirtual.DelayedCall(1f, () =>
                {
                    leaderboardEntriesList.AutoDeactivateOffScreenItems = true;
                    leaderboardEntriesList.DeactivateOffScreenItems();
                }).SetTarget(this);

            };

            spinner = bg.Find("Panels/Spinner");
            spinner.gameObject.SetActive(false);

            entriesCache = new Dictionary<WeeklyLeaderboardTab, object>();

            UserState myUserState = MainUser.Instance.GetUserState();

            // Falls back to this label when the user has no country or the code is not a key in
            // Helpers.countryCodes.
            var countryName = "United States";
            if (myUserState.country != null && Helpers.countryCodes.ContainsKey(myUserState.country))
            {
                countryName = Helpers.countryCodes[myUserState.country];
            }

            ButtonCountry.GetComponentInChildren<TMP_Text>().text = countryName;
            
            // Must run after the buttons are found, since the map stores these Button references
            // for UpdateActiveButtons.
            InitDictionaries();

            ButtonGlobal.onClick.AddListener(() =>
            {
                OnTabClicked(WeeklyLeaderboardTab.Global);
            });

            ButtonCountry.onClick.AddListener(() =>
            {
                OnTabClicked(WeeklyLeaderboardTab.Local);
            });

            ButtonTeams.onClick.AddListener(() =>
            {
                OnTabClicked(WeeklyLeaderboardTab.Teams);
            });

            ButtonFriends.onClick.AddListener(() =>
            {
                OnTabClicked(WeeklyLeaderboardTab.Friends);
            });

            // Global is the tab selected on first open; lastShouldShowFriends starts false so the
            // first Enter compares against "friends unavailable".
            currentTab = WeeklyLeaderboardTab.Global;
            lastShouldShowFriends = false;
        }

        public void OnTabClicked(WeeklyLeaderboardTab tabType)
        {
            // Ignored while a request is pending, which keeps currentTab matching the request
            // until its response is handled.
            if(isLoadingLeaderboard){
                // During loading, to prevent bugging by multi tab click
                return;
            }
            
            Debug.Log("Clicked " + tabType);
            // Clicking the already selected tab does nothing, so a cached list is not rebuilt
            // needlessly.
            if (currentTab != tabType)
            {
                currentTab = tabType;
                UpdateUsersList();
                UpdateActiveButtons();

                // Teams shows "Top Teams"; all other tabs share "Top Players".
                content.Find("Background/Title/TitleText").GetComponent<TMP_Text>().text = tabType == WeeklyLeaderboardTab.Teams ? "Top Teams" : "Top Players";
            }
        }

        private void UpdateActiveButtons()
        {
            foreach (KeyValuePair<WeeklyLeaderboardTab, Button> entry in typeToButtonDictionary)
            {
                // The selected tab takes its pressed sprite and every other tab its disabled
                // sprite, set directly on the image rather than through the button's transition.
                entry.Value.image.sprite = currentTab == entry.Key ? entry.Value.spriteState.pressedSprite : entry.Value.spriteState.disabledSprite;
            }
        }

        private bool ShouldShowFriends()
        {
            // Friends data is treated as available if the user is connected to Facebook or has
            // friends.
            return MainUser.IsFbConnected || MainUser.HaveFriends;
        }

        private void OnUserStateChanged(UserState oldState, UserState newState)
        {
            // A different user id means the stored response times belong to another account, so
            // all of them are dropped; null states, as passed from Enter, skip this.
            if (oldState != null && newState != null && oldState.userId != newState.userId)
            {
                lastLeaderboardResponseTime.Clear();
            }

            // Only the change from friends unavailable to available matters: the stale Friends
            // cache is removed and Init reloads the view.
            if (!lastShouldShowFriends && ShouldShowFriends() )
            {
                Debug.LogWarning("User state changed!");
                entriesCache.Remove(WeeklyLeaderboardTab.Friends);
                Init();
            }
        }

        public override Tween Exit()
        {
            // Unsubscribes so a closed popup no longer reacts to user-state changes.
            MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
            
            return base.Exit();
        }

        public override Tween Enter()
        {
            // Runs the availability check once before subscribing; if friends became available
            // since the last Init this already calls Init, and the call below runs it again.
            OnUserStateChanged(null, null);
            
            MainUser.Instance.onUserStateUpdated += OnUserStateChanged;
            Init();
            
            return base.Enter();
            
        }

        private void UpdateUsersList()
        {
            if(isLoadingLeaderboard){
                // During loading, to prevent bugging by multi tab click
                return;
            }
            leaderboardEntriesList.Clear();

            if (!entriesCache.ContainsKey(currentTab))
            {
                ShowSpinner();

                // For example, a first Global request sends 0, while a later one after the static
                // map was filled sends the stored server time.
                int lastResponseTime = lastLeaderboardResponseTime.ContainsKey(currentTab) ? lastLeaderboardResponseTime[this.currentTab] : 0;
                

                switch (currentTab)
                {
                    case WeeklyLeaderboardTab.Local:
                        leaderboardEntriesList.prefabType = PrefabTypes.UI.LeaderBoardUserItem;
                        MetaGameServerManager.Instance.GetLeaderboardData(WeeklyLeaderboardTab.Local, lastResponseTime, OnLeaderboardDataReceived);
                        break;
                    case WeeklyLeaderboardTab.Global:
                        leaderboardEntriesList.prefabType = PrefabTypes.UI.LeaderBoardUserItem;
                        MetaGameServerManager.Instance.GetLeaderboardData(WeeklyLeaderboardTab.Global, lastResponseTime, OnLeaderboardDataReceived);
                        break;
                    case WeeklyLeaderboardTab.Friends:
                        // Without friends the spinner is hidden at once, which also clears the
                        // loading flag, though the request is still sent.
                        if (!ShouldShowFriends())
                        {
                            HideSpinner(); // Don't show friends spinner if not needed
                        }
                        leaderboardEntriesList.prefabType = PrefabTypes.UI.LeaderBoardUserItem;
                        MetaGameServerManager.Instance.GetLeaderboardData(WeeklyLeaderboardTab.Friends, lastResponseTime,  OnLeaderboardDataReceived);
                        break;
                    case WeeklyLeaderboardTab.Teams:
                        // Teams leaves prefabType as it was, unlike the user tabs.
                        MetaGameServerManager.Instance.GetLeaderboardData(WeeklyLeaderboardTab.Teams, lastResponseTime, OnLeaderboardDataReceived);
                        break;
                }
            }
            else
            {
                HideSpinner();
                // Cached data is shown right away with the spinner hidden.
                leaderboardEntriesList.AutoDeactivateOffScreenItems = false; //Makes the list think its coming inside the screen from out of bounds, so it will activate all the needed rows
                leaderboardEntriesList.UpdateList(entriesCache[currentTab], currentTab);
            }
        }

        private void ShowSpinner()
        {
            if (spinner != null)
            {
                // The loading flag is set only when a spinner exists, as it is tied to the
                // spinner's visibility.
                isLoadingLeaderboard = true;
                spinner.gameObject.SetActive(true);
                // Rotates -360 degrees every 2 seconds with incremental infinite loops, giving a
                // continuous spin until HideSpinner kills the tweens on this transform.
                spinner.transform.DORotate(new Vector3(0, 0, -360), 2f, RotateMode.FastBeyond360).SetEase(Ease.Linear)
                    .SetLoops(-1, LoopType.Incremental);
            }
        }

        void OnDestroy()
        {
            // Lets a server callback that arrives after destruction return early instead of
            // touching destroyed UI.
            isDestroyed = true;
            MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
        }

        public void Init()
        {
            tabs = content.Find("Tabs");
            // Records friends availability now, so OnUserStateChanged can detect when it later
            // turns on.
            lastShouldShowFriends = ShouldShowFriends();

            UserState myUserState = MainUser.Instance.GetUserState();

            UpdateActiveButtons();
            UpdateUsersList();
        }

        void HideSpinner()
        {
            if (spinner != null)
            {
                // Clearing the flag here re-enables tab clicks and list updates.
                isLoadingLeaderboard = false;
                spinner.gameObject.SetActive(false);
                spinner.transform.DOKill();
            }
        }

        private void OnLeaderboardDataReceived(MetaGameNetworkResponse response)
        {
            // The popup may be gone when the request finishes.
            if (isDestroyed)
            {
                return;
            }
            
            if (response.isSuccessful)
            {
                HideSpinner();
               // The stored time goes under currentTab, which the loading guard keeps equal to the
               // requested tab.
               lastLeaderboardResponseTime[currentTab] = MetaGameServerManager.Instance.EstimatedServerTime;

                if (currentTab == WeeklyLeaderboardTab.Friends)
                {
                    // If friends are still unavailable nothing is cached, so the next visit to
                    // this tab requests again.
                    if (!ShouldShowFriends())
                    {
                        return;
                    }
                }

                if (currentTab == WeeklyLeaderboardTab.Teams)
                {
                    // Teams responses parse into TeamModel; every other tab uses
                    // LeaderboardEntryModel, both from the "leaderboardData" field.
                    entriesCache[currentTab] =
                        response.responseData["leaderboardData"].ToObject<List<TeamModel>>();

                }
                else
                {
                    entriesCache[currentTab] = response.responseData["leaderboardData"].ToObject<List<LeaderboardEntryModel>>();
                }
               
                leaderboardEntriesList.AutoDeactivateOffScreenItems = false; //Makes the list think its coming inside the screen from out of bounds, so it will activate all the needed rows
                leaderboardEntriesList.UpdateList(entriesCache[currentTab], currentTab);
            }
            else
            {
                // On failure nothing is cached, so selecting the tab again retries the request.
                HideSpinner();
            }
        }

        private void InitDictionaries()
        {
            // Maps each tab value to its button; UpdateActiveButtons walks every pair to set
            // sprites.
            typeToButtonDictionary = new Dictionary<WeeklyLeaderboardTab, Button>();
            typeToButtonDictionary.Add(WeeklyLeaderboardTab.Local, ButtonCountry);
            typeToButtonDictionary.Add(WeeklyLeaderboardTab.Global, ButtonGlobal);
            typeToButtonDictionary.Add(WeeklyLeaderboardTab.Teams, ButtonTeams);
            typeToButtonDictionary.Add(WeeklyLeaderboardTab.Friends, ButtonFriends);
        }
    }
}
