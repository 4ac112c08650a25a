/*
 * Shows the entrance for the tournament of the day and opens the tournament tree once the player
 * enters it. Which tournament is shown comes from configured weekday and weekend sequences,
 * indexed by whole days of estimated server time since a configured start. FirstInit caches the UI
 * and builds the first entrance, and Enter subscribes to place changes. Arriving at Events
 * refreshes the entrance, joins the tournament lobby and reopens a tree the network layer still
 * reports. A countdown to the next day boundary triggers the next switch, and the tree's closed
 * callback clears it and refreshes.
 */
using System.Collections.Generic;
using controls;
using services;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using ui.screens;
using view.tournaments;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
using view.effects;

public class TournamentScreen : MenuItem
{
    private Transform tournamentsContainer;
    
    private Transform tournamentsDailyContainer;

    /// <summary>
    /// Entrance items now in the daily container; destroyed and rebuilt only when the day's
    /// tournament id changes.
    /// </summary>
    private List<TournamentEntranceItem> tournamentItems;

    private Countdown dailyTournamentCountdown;

    private TMP_Text dailyTournamentCountdownText;

    /// <summary>
    /// Starts null, so the first switch check finds a difference for any non-null id and builds the
    /// first entrance.
    /// </summary>
    private string currentDailyTournamentId;

    private Button tournamentsDailyLeaderboardButton;

    /// <summary>
    /// Non-null exactly while a tree is shown; OnReturnFromTree clears it, and OpenTournamentTree
    /// reuses it instead of creating a second one.
    /// </summary>
    private TournamentTree tournamentTree { get; set; }

    private Transform weekendTitle;

    private CupsCabinet cupsCabinet;

    public static TournamentScreen Instance { get; private set; }
    
    /// <summary>
    /// PlayerPrefs key holding the id of the last tournament whose tree was created, so a later
    /// rejoin can find its model.
    /// </summary>
    private static string LAST_EVENT_ID_KEY = "LastEventId";

    private void Awake()
    {
    }

    private void OnTournamentItemClicked(TournamentEventModel tournamentEvent, bool enterWithTicket)
    {
        // With a ticket the pick-booster popup opens the tree itself and closes itself; without
        // one the general booster selector is used.
        if (enterWithTicket)
        {
            var popup = AppManager.Flow.GoToPlace(AppPlace.PopupPickBoosterForTournament)
                .GetComponent<view.tournaments.PopupPickBoosterForTournament>();
            popup.Init(tournamentEvent, boosterType =>
            {
                OpenTournamentTree(tournamentEvent, boosterType: boosterType);
                popup.Close();
            });
        }
        else
        {
            // Only tournaments with the allowedBoosterTiers setup correctly.
            List<RarityTier> tiersToDimm = new List<RarityTier>()
                {RarityTier.BLUE, RarityTier.GREEN, RarityTier.ORANGE, RarityTier.RED}; //show all-default

            // Each allowed tier value is cast to RarityTier and kept visible; for example if only
            // the values of BLUE and GREEN are listed, ORANGE and RED stay hidden.
            foreach (int tier in tournamentEvent.allowedBoosterTiers)
            {
                tiersToDimm.Remove((RarityTier) tier);
            }
            
            var boosterSelector = AppManager.Flow.GoToPlace(AppPlace.PopupBoosterSelect)
                .GetComponent<PopupBoosterSelect>();
            boosterSelector.Init(Configurations.general.GetMatchRulesById(tournamentEvent.rulesId)
                .preventedBoosters);
            // Going back to Events first makes OnPlaceChanged see PopupBoosterSelect as the last
            // place, so it skips its refresh and lobby join here.
            boosterSelector.onAbilitySelect += boosterType =>
            {
                // proceed to enter the tournament only when connected to the tournaments lobby
                if (PhotonNetworkManager.Instance.CurrentLobby == ExitGames.Client.Photon.LoadBalancing.TypedLobby.TournamentsLobby)
                {
                    AppManager.Flow.GoToPlace(AppPlace.Events);
                    OpenTournamentTree(tournamentEvent, boosterType: boosterType);
                }
            };
            boosterSelector.HideTiers(tiersToDimm);
        }
    }

    public override void FirstInit()
    {
        // Instance is set here, not in Awake, so CurrentDailyTournamentId returns empty until the
        // screen is first initialized.
        Instance = this;
        appPlace = AppPlace.Events;
        
        tournamentsDailyContainer = transform.Find("ScrollView/Viewport/Content/TournamentItems");
        // Added at runtime; it is restarted only by SwitchDailyTournamentIfNeeded when the
        // tournament id changes.
        dailyTournamentCountdown = gameObject.AddComponent<Countdown>();
        dailyTournamentCountdownText =
            tournamentsDailyContainer.Find("TopContainer/DailyTournamentTimeLeft/Text").GetComponent<TMP_Text>();

        dailyTournamentCountdown.onCountdownUpdate = OnDailyTournamentCountdownUpdate;
        dailyTournamentCountdown.onCountdownComplete += OnDailyTournamentCountdownComplete;

        weekendTitle = tournamentsDailyContainer.Find("WeekendTitle");
        cupsCabinet = tournamentsDailyContainer.Find("Cups").GetComponent<CupsCabinet>();
        
        tournamentItems = new List<TournamentEntranceItem>();

        // Needs weekendTitle, cupsCabinet, the countdown and the item list, so it must run after
        // they are set above.
        UpdateTournamentItemsState();

        tournamentsDailyLeaderboardButton =
            tournamentsDailyContainer.Find("TopContainer/DailyTournamentLeaderboardButton").GetComponent<Button>();
        tournamentsDailyLeaderboardButton.onClick.AddListener(() =>
        {
            AppManager.Flow.GoToPlace(AppPlace.PopupDailyTournamentLeaderboard);
        });
    }
    
    private void OnConnectedToMaster(string roomId, bool isRoomOpen)
    {
        Debug.LogFormat("OnConnectedToMaster - TournamentScreen");
        
        // Rechecks whether a tree should be reopened or closed once the network reports it is
        // connected.
        UpdateTournamentScreenState();
    }

    private void OnDailyTournamentCountdownUpdate(int timeLeft, string text)
    {
        // The text argument from the countdown is ignored; the label is rebuilt from the remaining
        // seconds.
        dailyTournamentCountdownText.text =
            $"Ends in {Helpers.SecondsToTimerString4(timeLeft, true)}";
    }

    private void OnDailyTournamentCountdownComplete()
    {
        // Fires at the day boundary computed by CurrentDailyTournamentEndTime, which lets the
        // switch pick the next tournament.
        UpdateTournamentItemsState();
    }

    public override Tween Enter()
    {
        // Removing before adding keeps one subscription when the screen is entered more than once.
        AppManager.Flow.PlaceChanged -= OnPlaceChanged;
        AppManager.Flow.PlaceChanged += OnPlaceChanged;

        return base.Enter();
    }
    
    private void OnApplicationPause(bool pause)
    {
        // Refresh the state when resuming on this screen.
        if ((AppManager.Flow.CurrentPlace == AppPlace.Events) && !pause)
        {
            // Runs one second after resume; the third argument makes the delay ignore
            // Time.timeScale.
            DOVirtual.DelayedCall(1f, () => {
                Debug.Log("refreshing state after context switch back");
                UpdateTournamentItemsState();
            }, true);
        }
    }

    private void OnPlaceChanged(AppPlace current, AppPlace last)
    {
        // Returning from the two booster popups is skipped, so picking a booster does not refresh
        // the items or join the lobby again.
        if (current == AppPlace.Events &&
            last != AppPlace.PopupPickBoosterForTournament && last != AppPlace.PopupBoosterSelect)
        {
            Debug.LogFormat("Enter {0}", PhotonNetworkManager.Instance.TournamentClientStatus + "," + PhotonNetworkManager.Instance.TournamentID);
            
            UpdateTournamentItemsState();
            
            // Same remove-then-add pattern as Enter, so repeated arrivals at Events never stack
            // handlers.
            PhotonNetworkManager.onConnectedToMaster -= OnConnectedToMaster;
            PhotonNetworkManager.onConnectedToMaster += OnConnectedToMaster;

            AppManager.Flow.PlaceChanged -= OnPlaceChanged;
            AppManager.Flow.PlaceChanged += OnPlaceChanged;
            PhotonNetworkManager.Instance.JoinTournamentLobby();
            
            UpdateTournamentScreenState();
        }
    }
    
    public override Tween Exit()
    {
        PhotonNetworkManager.onConnectedToMaster -= OnConnectedToMaster;
        AppManager.Flow.PlaceChanged -= OnPlaceChanged;

        return base.Exit();
    }
    
    private void UpdateTournamentScreenState()
    {
        Debug.Log("UpdateTournamentScreenState");
        // A non-null TournamentID means the client is still in a tournament, so the tree is
        // reopened as a rejoin from the stored event id.
        if (PhotonNetworkManager.Instance.TournamentID != null)
        {
            var tournamentEvent = Configurations.general.tournaments.Find(eventModel =>
                eventModel.id == PlayerPrefs.GetString(LAST_EVENT_ID_KEY));
            if (tournamentEvent != null)
            {
                OpenTournamentTree(tournamentEvent, true);
            }
        }
        else if (tournamentTree != null &&
                 PhotonNetworkManager.Instance.TournamentClientStatus != TournamentClientStatus.None &&
                 PhotonNetworkManager.Instance.TournamentClientStatus != TournamentClientStatus.SYNCING)
        {
            Debug.LogWarning("Closing expired tournament. Tournament client state " + 
                             PhotonNetworkManager.Instance.TournamentClientStatus);
            tournamentTree.Close();
        }
    }

    public void UpdateTournamentItemsState()
    {
        // Must run first so SetState below acts on the current items and not on ones about to be
        // destroyed.
        SwitchDailyTournamentIfNeeded();
        
        foreach (TournamentEntranceItem item in tournamentItems)
        {
            item.SetState();
        }
        
        weekendTitle.gameObject.SetActive(IsInWeekend());
        
        cupsCabinet.Init(MainUser.Instance.GetUserState());
    }

    private void SwitchDailyTournamentIfNeeded()
    {
        string newDailyTournamentId = string.Empty;
        
        if (IsInWeekend())
        {
            // The index counts weekend days already passed; at day 12, which is weekend day 5 of
            // the second week, it is 2 modulo the sequence length.
            newDailyTournamentId = Configurations.general.weekendTournamentSequence[
                WeekendDaysSinceDailyTournamentStart() % Configurations.general.weekendTournamentSequence.Count];
        }
        else
        {
            newDailyTournamentId = Configurations.general.dailyTournamentSequence[
                WeekdaysSinceDailyTournamentStart() % Configurations.general.dailyTournamentSequence.Count];
        }
        
        Debug.LogFormat("Days since start: {2}, daily tournament is {0}, current tournament on screen {1}, weekdays since start: {3}, weekend days since start: {4}", newDailyTournamentId, currentDailyTournamentId,
            DaysSinceDailyTournamentStart(), WeekdaysSinceDailyTournamentStart(), WeekendDaysSinceDailyTournamentStart());
        
        if (newDailyTournamentId != currentDailyTournamentId)
        {
            // Old entrances are destroyed before the new one is built, so the container holds only
            // the current day's item.
            foreach (TournamentEntranceItem tournamentItem in tournamentItems)
            {
                Debug.Log("Destroying tournament " + tournamentItem);
                Destroy(tournamentItem.gameObject);
            }
            
            tournamentItems.Clear();

            List<TournamentEventModel> emaModels = new List<TournamentEventModel>();
            
            currentDailyTournamentId = newDailyTournamentId;

            // The id is looked up in the configured tournaments; Find returns null when none
            // matches.
            var dailyTournamentEvent = Configurations.general.tournaments.Find(eventModel => eventModel.id == currentDailyTournamentId);
            emaModels.Add(dailyTournamentEvent);

            foreach (TournamentEventModel emaModel in emaModels)
            {
                var tournamentItem = PrefabManager.InstantiatePrefab<TournamentEntranceItem>(
                    PrefabTypes.Tournaments.TournamentEntranceItem);
                tournamentItem.Init(emaModel, OnTournamentItemClicked);
                tournamentItem.transform.SetParent(tournamentsDailyContainer);
                tournamentItem.transform.localScale = Vector3.one;
                tournamentItem.transform.localPosition = Vector3.zero;
                // Places the entrance at child index 2 of the container, below its first two
                // children.
                tournamentItem.transform.SetSiblingIndex(2);
                Debug.Log("Adding tournament to tournament item " + emaModel.id);
                tournamentItems.Add(tournamentItem);
            }
            
            // The countdown is restarted only when the tournament changes, not on every refresh.
            dailyTournamentCountdown.StartCountdown(CurrentDailyTournamentEndTime());
        }
    }

    public static bool LockedByTrophies
    {
        get { return false; }
    }

    private void OpenTournamentTree(TournamentEventModel tournamentEvent, bool isRejoin = false,
        SpecialAbilityType boosterType = SpecialAbilityType.None)
    {
        Debug.Log("OpenTournamentTree " + isRejoin);
        
        // The weekend title is hidden while the tree is shown; UpdateTournamentItemsState sets it
        // again after the tree closes.
        weekendTitle.gameObject.SetActive(false);
        
        if (tournamentTree == null)
        {
            tournamentTree = PrefabManager.InstantiatePrefab(PrefabTypes.Tournaments.TournamentTree)
                .GetComponent<TournamentTree>();
            tournamentTree.transform.SetParent(transform, false);
            tournamentTree.transform.localPosition = Vector3.zero;
            tournamentTree.transform.localScale = Vector3.one;
            
            // Saved only when a new tree is created, so UpdateTournamentScreenState can find this
            // event again after a reconnect.
            PlayerPrefs.SetString(LAST_EVENT_ID_KEY, tournamentEvent.id);
            
            tournamentTree.Init(tournamentEvent, isRejoin, boosterType);
            tournamentTree.closed = OnReturnFromTree;
        }
        else
        {
            // An existing tree is re-entered with the new event instead of creating another one,
            // and PlayerPrefs is not updated.
            tournamentTree.Enter(tournamentEvent, true); 
        }
    }

    private void OnReturnFromTree()
    {
        UpdateTournamentItemsState();
        // Cleared after the refresh; from here IsDisplayingTournamentTree returns false and the
        // next open creates a new tree.
        tournamentTree = null;
        Debug.Log("Onreturn from tournament");
    }

    public bool IsDisplayingTournamentTree()
    {
        return tournamentTree != null;
    }

    private int CurrentDailyTournamentEndTime()
    {
        // Integer division gives whole days elapsed; for example start 0 and server time 100000
        // gives 1 day, so the end is 172800, the next day boundary.
        int daysSinceTournamentStart =
            (MetaGameServerManager.Instance.EstimatedServerTime - Configurations.general
                 .dailyTournamentSequenceStartTime) / 60 / 60 / 24;
        return Configurations.general.dailyTournamentSequenceStartTime + (daysSinceTournamentStart + 1) * 24 * 3600;
    }

    public static int DaysSinceDailyTournamentStart()
    {
        // Counts whole 86400-second days from the configured start in estimated server time, so
        // day boundaries follow that start and not the device's local midnight.
        return (MetaGameServerManager.Instance.EstimatedServerTime - Configurations.general
            .dailyTournamentSequenceStartTime) / 60 / 60 / 24;
    }
    
    public static int WeekdaysSinceDailyTournamentStart()
    {
        int daysSinceDailyTournamentStart = DaysSinceDailyTournamentStart();
        // The integer division runs before the float cast, so FloorToInt gets a whole number; each
        // full week adds five weekdays.
        int weekendsSinceDailyTournamentStart = Mathf.FloorToInt((float) (daysSinceDailyTournamentStart / 7));
        int weekdaysInWeekendsSinceDailyTournamentStart = weekendsSinceDailyTournamentStart * 5;
        // Days 0 to 4 of each week are weekdays; for example day 12 gives 1 full week × 5 plus
        // min(5, 5), so 10 weekdays have passed.
        return weekdaysInWeekendsSinceDailyTournamentStart + Mathf.Clamp(daysSinceDailyTournamentStart % 7, 0, 5);
    }
    
    public static int WeekendDaysSinceDailyTournamentStart()
    {
        int daysSinceDailyTournamentStart = DaysSinceDailyTournamentStart();
        int weekendsSinceDailyTournamentStart = Mathf.FloorToInt((float) (daysSinceDailyTournamentStart / 7));
        int weekendDaysInWeekendsSinceDailyTournamentStart = weekendsSinceDailyTournamentStart * 2;
        // Days 5 and 6 of each week are weekend days; day 12 gives 1 × 2 plus clamp(0, 0, 2), so 2
        // weekend days have passed.
        return weekendDaysInWeekendsSinceDailyTournamentStart + Mathf.Clamp(daysSinceDailyTournamentStart % 7 - 5, 0, 2);
    }

    public static string CurrentDailyTournamentId()
    {
        if (Instance == null)
        {
            return string.Empty;
        }
        
        return Instance.currentDailyTournamentId;
    }

    public static bool IsInWeekend()
    {
        // Weeks are counted from the configured start, so the two weekend days are day 5 and day 6
        // of each seven-day cycle.
        return DaysSinceDailyTournamentStart() % 7 == 5 || DaysSinceDailyTournamentStart() % 7 == 6;
    }
}
