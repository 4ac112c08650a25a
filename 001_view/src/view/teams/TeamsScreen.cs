using System.Collections.Generic;
using controls;
using DG.Tweening;
using Match3Engine.Data;
using services;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;

namespace view.teams
{
    public class TeamsScreen : MenuItem
    {
        public static TeamsScreen Instance { get; private set; }

        private GameObject loading;
        private TeamChatPanel chatPanel;
        private MyTeamPanel myTeamPanel;
        private SearchTeamPanel searchPanel;
        private CreateTeamPanel createPanel;
        private Dictionary<UIPanel, Button> tabButtons;
        private UIPanel currentTab;

        private void Awake()
        {
            Instance = this;
            appPlace = AppPlace.Teams;
            loading = transform.Find("Loading").gameObject;
            loading.SetActive(false);

            chatPanel = transform.Find("Panels/TeamChatPanel").GetComponent<TeamChatPanel>();
            myTeamPanel = transform.Find("Panels/MyTeamPanel").GetComponent<MyTeamPanel>();
            searchPanel = transform.Find("Panels/SearchTeamPanel").GetComponent<SearchTeamPanel>();
            createPanel = transform.Find("Panels/CreateTeamPanel").GetComponent<CreateTeamPanel>();

            tabButtons = new Dictionary<UIPanel, Button>();
            foreach (var panel in new UIPanel[] { chatPanel, myTeamPanel, searchPanel, createPanel })
            {
                var tab = panel;
                tabButtons[tab] = transform.Find("Tabs/" + tab.name).GetComponent<Button>();
                tabButtons[tab].onClick.AddListener(() => ShowTab(tab));
                tab.gameObject.SetActive(false);
            }
        }

        public override Tween Enter()
        {
            MainUser.Instance.onUserStateUpdated -= OnUserStateUpdated;
            MainUser.Instance.onUserStateUpdated += OnUserStateUpdated;
            SetState();
            return base.Enter();
        }

        public override Tween Exit()
        {
            MainUser.Instance.onUserStateUpdated -= OnUserStateUpdated;
            if (currentTab != null)
            {
                currentTab.Exit();
            }
            return DOTween.Sequence();
        }

        public override void OnDestroy()
        {
            MainUser.Instance.onUserStateUpdated -= OnUserStateUpdated;
            base.OnDestroy();
        }

        private void OnUserStateUpdated(UserState oldState, UserState newState)
        {
            bool hadTeam = oldState != null && oldState.team != null;
            if (hadTeam != (newState.team != null))
            {
                SetState();
            }
        }

        // Shows the tabs that fit the user's team membership and keeps the current one if it is still shown.
        public void SetState()
        {
            bool hasTeam = MainUser.Instance.GetUserState().team != null;
            tabButtons[chatPanel].gameObject.SetActive(hasTeam);
            tabButtons[myTeamPanel].gameObject.SetActive(hasTeam);
            tabButtons[createPanel].gameObject.SetActive(!hasTeam);

            if (currentTab == null || !tabButtons[currentTab].gameObject.activeSelf)
            {
                SetDefaultTab();
            }
            else
            {
                currentTab.Init();
                currentTab.Enter();
            }
        }

        public void SetDefaultTab()
        {
            bool hasTeam = MainUser.Instance.GetUserState().team != null;
            ShowTab(hasTeam ? (UIPanel)chatPanel : searchPanel);
        }

        public void ShowJoinTeamTab()
        {
            ShowTab(searchPanel);
        }

        private void ShowTab(UIPanel tab)
        {
            if (currentTab != null && currentTab != tab)
            {
                currentTab.Exit();
                currentTab.gameObject.SetActive(false);
            }
            foreach (var pair in tabButtons)
            {
                pair.Value.interactable = pair.Key != tab;
            }
            currentTab = tab;
            tab.gameObject.SetActive(true);
            tab.Enter();
        }

        public void ShowLoading()
        {
            loading.SetActive(true);
        }

        public void HideLoading()
        {
            loading.SetActive(false);
        }
    }
}
