/*
 * Controls the Friends menu screen: a Facebook connect panel until the user is connected or has
 * friends, then top-bar tabs switching between the friends leaderboard and the invite panel. Enter
 * checks the user state and, if friends are not available yet, subscribes to user-state updates so
 * Init runs once they are; a 0.5 s delayed call then applies the current tab if this screen is
 * still current. Exit and OnDestroy drop the subscription and the pending delay. showingFriends
 * records whether Init has already switched to the friends view.
 */
using DG.Tweening;
using controls;
using services;
using network;
using utils;
using utils.facebook;
using ui.screens;
using Match3Engine.Data;

namespace ui.friends
{
    public class FriendsView : MenuItem
    {
        private FriendsLeaderboardPanel friendsLeaderboardPanel;
        private FriendsInvitePanel friendsInvitePanel;

        /// <summary>
        /// Set by callers to open on the Invite tab; Enter and Init consume it and reset it to
        /// false.
        /// </summary>
        public bool openOnInvite;

        private bool isTabLeaderboard;
        private FacebookConnectPanel fBConnect;
        private bool isPopulateOnce;
        private bool showingFriends;

        private Tween initDelay;

        public override Tween Exit()
        {
            MainUser.Instance.onUserStateUpdated -= CheckShouldShowFriends;

            if (MainUser.IsFbConnected || MainUser.HaveFriends)
            {
                AppManager.Flow.topBar.onTabSelectionChange -= OnTabChange;
                AppManager.Flow.topBar.ToggleTabs(false);
            }

            return base.Exit();
        }

        private void OnDestroy()
        {
            MainUser.Instance.onUserStateUpdated -= CheckShouldShowFriends;

            if (initDelay != null)
            {
                initDelay.Kill();
            }
        }

        public override Tween Enter()
        {
            // An invite-first opening overrides the remembered tab and forces the invite side.
            isTabLeaderboard = isTabLeaderboard && !openOnInvite;
            // Called directly with null states, since CheckShouldShowFriends ignores its
            // arguments.
            CheckShouldShowFriends(null, null);

            if (ShouldShowFriends())
            {
                if (showingFriends)
                {
                    ShowTabs();
                }                   
            }
            else
            {
                // Friends not available yet: re-check on each user-state update; Exit and
                // OnDestroy remove this subscription.
                MainUser.Instance.onUserStateUpdated += CheckShouldShowFriends;
            }

            // Kills a delay left from an earlier Enter so only one delayed call is pending.
            if (initDelay != null)
            {
                initDelay.Kill();
            }

            initDelay = DOVirtual.DelayedCall(0.5f, () =>
            {
                // Skips the work if the user left the Friends screen within the half second.
                if (AppManager.Flow.CurrentPlace == AppPlace.Friends)
                {
                    SetFbConnectVisiblity();
                    openOnInvite = false;
                    OnTabChange(isTabLeaderboard);
                }
               initDelay = null;
            });

            return base.Enter();
        }

        private void CheckShouldShowFriends(UserState oldState, UserState newState)
        {
            if (!showingFriends && ShouldShowFriends())
            {
                Init();
            }
        }
        public void Init()
        {
            // A false value lets CheckShouldShowFriends call Init again once a user-state update
            // makes friends available.
            showingFriends = ShouldShowFriends();

            if (!ShouldShowFriends())
            {
                MetaGameServerManager.Instance.RefreshUserState();
            }

            UserState userState = MainUser.Instance.GetUserState();
            // The leaderboard tab is the default only when the user has friends and no
            // invite-first opening was requested.
            isTabLeaderboard = userState.friendsData.Count > 0 && !openOnInvite;
            openOnInvite = false;
            SetFbConnectVisiblity();

            if (ShouldShowFriends())
            {
                // Populates only on the first Init that can show friends; later tab switches go
                // through OnTabChange.
                if (!isPopulateOnce)
                {
                    isPopulateOnce = true;
                    OnTabChange(isTabLeaderboard);
                }
            }
            else
            {
                friendsLeaderboardPanel.gameObject.SetActive(false);
                friendsInvitePanel.gameObject.SetActive(false);
            }
        }

        private bool ShouldShowFriends()
        {
            return MainUser.IsFbConnected || MainUser.HaveFriends;
        }

        private void Awake()
        {
            friendsLeaderboardPanel = transform.Find("Panels/Leaderboard").GetComponent<FriendsLeaderboardPanel>();
            friendsInvitePanel = transform.Find("Panels/Invite").GetComponent<FriendsInvitePanel>();
            fBConnect = transform.Find("Panels/FBConnect").GetComponent<FacebookConnectPanel>();

            fBConnect.connected += OnFBConnect;
        }

        public void OnTabChange(bool leftSelected)
        {
            friendsLeaderboardPanel.gameObject.SetActive(leftSelected);
            // The invite panel needs a Facebook connection; without one, the invite side shows
            // only what SetFbConnectVisiblity enables.
            friendsInvitePanel.gameObject.SetActive(!leftSelected && MainUser.IsFbConnected);

            UnityEngine.Debug.LogWarning("On tab changed " + leftSelected);
            if (leftSelected)
            {
                friendsLeaderboardPanel.Populate();
            }

            isTabLeaderboard = leftSelected;
            SetFbConnectVisiblity();
        }

        private void ShowTabs()
        {
            AppManager.Flow.topBar.SetTabsText("Friends", "Invite", isTabLeaderboard);
            AppManager.Flow.topBar.ToggleTabs(true);
            AppManager.Flow.topBar.onTabSelectionChange += OnTabChange;
        }

        private void SetFbConnectVisiblity()
        {
            // The connect panel shows when not connected and either the invite tab is active or
            // there are no friends; e.g. not connected, leaderboard tab, with friends: hidden.
            fBConnect.gameObject.SetActive(!MainUser.IsFbConnected && (!isTabLeaderboard || !MainUser.HaveFriends));
        }

        /// <summary>
        /// On a successful connect the tabs appear and the current tab is applied; a failed connect
        /// leaves the screen unchanged.
        /// </summary>
        private void OnFBConnect(bool success)
        {
            if (success)
            {
                fBConnect.gameObject.SetActive(false);
                showingFriends = true;
                ShowTabs();
                OnTabChange(isTabLeaderboard);
            }
        }
    }
}
