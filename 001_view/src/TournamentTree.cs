/*
 * Drives a Unity screen that shows a knockout tournament bracket and the player's progress through
 * it. Init sets up logos, trophy, prize panel and the bracket tiers from the event config, enrolls
 * through the Photon network manager after a one-second delay unless rejoining, and subscribes to
 * tournament operations, tournament events and navigation changes. Each server state update goes
 * through OnTournamentUpdate: the first one maps match ids to bracket nodes, later ones are drawn
 * by UpdateTree or held in nextState while the tree is hidden or animating, and
 * ProcessTournamentState then joins or rejoins the player's game room. Update runs a timer-based
 * TreeState machine for the info banner, countdown, enroll timeout and start states, applies any
 * held state, clamps scrolling and tilts the lamps. End-of-tournament checks lead to a leave
 * prompt or an end popup, and Close undoes the UI changes, unsubscribes and destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ExitGames.Client.Photon.LoadBalancing;
using Match3Engine.Data;
using Match3Engine.Match3Engine.Data;
using Match3Engine.Match3Engine.Models;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class TournamentTree : MonoBehaviour
{
    /// <summary>
    /// Id given to the delayed calls in the end-of-tournament code, so that OnDestroy can kill all
    /// of them with one DOTween.Kill.
    /// </summary>
    private const string TOURNAMENT_TREE_TWEENS = "TOURNAMENT_TREE_TWEENS";

    /// <summary>
    /// SetTip sets these three statics when the player's match is about to start. Close resets only
    /// TournamentStage to null and leaves the two id fields as they were.
    /// </summary>
    public static string TournamentStage = "QuarterFinals";
    public static string TournamentId = string.Empty;
    public static string TournamentIdGroup = string.Empty;
    
    /// <summary>
    /// Declaration order matters: OnTournamentUpdate treats every state declared before TreeView
    /// (BoosterSelect, WaitingForEnrollResponse, EnrollTimeout) as not yet showing the tree, and
    /// jumps to TreeView.
    /// </summary>
    enum TreeState
    {
        BoosterSelect,
        WaitingForEnrollResponse,
        EnrollTimeout,
        TreeView,
        TournamentReadyToStart,
        InfoTournamentStarting,
        InfoGameStartingCountdown,
        InfoGameStarting,
        InfoWaitingForOpponent,
        InfoOpponentDisconnected,
    }

    private CanvasGroup mainCanvasGroup;
    /// <summary>
    /// Maps a server match id to the match view of the bracket node that shows it. Populate fills
    /// it, UpdateTree and SetTip read it, and OnDestroy releases every view in it.
    /// </summary>
    private Dictionary<string, TournamentMatch> matches = new Dictionary<string, TournamentMatch>();
    /// <summary>
    /// Latest state held back while the tree is hidden or mid-animation. Only the newest is kept;
    /// Update draws it once isAnimating is false, and OnPlaceChanged discards it.
    /// </summary>
    private TournamentStateModel nextState;
    /// <summary>
    /// Last state received from the server, stored even when drawing it is deferred.
    /// </summary>
    private TournamentStateModel realState;
    private bool isPopulated;
    private bool isShowingTree;
    /// <summary>
    /// True while an animated UpdateTree sequence is running, which makes new states wait in
    /// nextState.
    /// </summary>
    private bool isAnimating;
    /// <summary>
    /// Starts false, so the first UpdateTree draws instantly without staggering; the end of every
    /// UpdateTree sequence sets it to true.
    /// </summary>
    private bool animate;
    private bool isDestroyed;

    /// <summary>
    /// In seconds: TreeView switches to the countdown banner once the match start is 0 or more but
    /// under 4 seconds away.
    /// </summary>
    const int MAX_COUNTDOWN = 4;
    private int currCountdown;
	/// <summary>
	/// Local Time.time at which the player's next match starts, converted from server time.
	/// ResetState sets it to -1, so timeUntilMatchStarts stays negative and no countdown begins.
	/// </summary>
	private float matchStartTime;

    private Transform scrollContent;
    private ScrollRect scrollRect;
    /// <summary>
    /// maxAutoScrollY is how far the content can move up before its bottom reaches the viewport
    /// bottom; manual dragging is allowed 40 units further.
    /// </summary>
    private float maxAutoScrollY;
    private float maxManualScrollY;

    private Button retireButton;
    private ui.screens.PopupConfirmation retireConfirmationPopup;
    private Button addBotButton;

    private Transform info;
    private TMP_Text infoText;
    /// <summary>
    /// Ensures a join or rejoin is requested only once per match; ResetState clears it when the
    /// match leaves the STARTING/IN_PROGRESS states.
    /// </summary>
    private bool joinRoomCalled = false;

    private SpecialEventRewardsPanel rewardsPanel;

	/// <summary>
	/// Set by Enter for brackets of 8 or more, so that the next processed update starts InitScroll
	/// once.
	/// </summary>
	private bool scrollOnNextTournamentUpdate = false;
    /// <summary>
    /// Starts at -1, so the first enrolling update always computes a wait estimate.
    /// </summary>
    private int missingPlayers = -1;

    /// <summary>
    /// Makes the end-of-tournament handling run at most once.
    /// </summary>
    private bool handledTournamentEnd = false;
    /// <summary>
    /// Prevents a second user-state refresh request while one is still pending.
    /// </summary>
    private bool waitingForUserRefresh = false;

    public Action closed;
    private TournamentEventModel tournamentConfig;

    private TMP_Text statusText;
    private Transform leftLamp;
    private Transform rightLamp;
    private Image leftLampLight;
    private Image rightLampLight;

    /// <summary>
    /// Looks up child objects by fixed hierarchy paths, so renaming any of them breaks these
    /// lookups. Vertical scrolling stays off until an InitScroll sequence turns it on.
    /// </summary>
    void Awake()
    {
        this.mainCanvasGroup = GetComponent<CanvasGroup>();
        this.scrollRect = transform.Find("Content/Scroll View").GetComponent<ScrollRect>();
        this.scrollContent = transform.Find("Content/Scroll View/Viewport/Content");
        this.retireButton = transform.Find("RetireButton").GetComponent<Button>();
        this.addBotButton = transform.Find("AddBotButton").GetComponent<Button>();
        this.info = transform.Find("Content/InfoText");
        this.infoText = info.GetComponentInChildren<TMP_Text>();

        this.statusText = scrollContent.Find("Title/StatusText").GetComponent<TMP_Text>();

        this.leftLamp = transform.Find("Content/TopOverlay/Lamps/Left");
        this.leftLampLight = leftLamp.Find("Light").GetComponent<Image>();
        this.rightLamp = transform.Find("Content/TopOverlay/Lamps/Right");
        this.rightLampLight = rightLamp.Find("Light").GetComponent<Image>();

        this.scrollRect.vertical = false;

        isDestroyed = false;

		retireButton.onClick.AddListener(OnBackClicked);
        // The add-bot button only acts once a server state has provided the tournament id.
        addBotButton.onClick.AddListener(() =>
        {
            if (realState != null)
            {
                network.PhotonNetworkManager.Instance.AddBotToTournament(realState.TournamentID);
            }
        });
        addBotButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Also called again by OnTournamentUpdate when the server reports a different event; that path
    /// unsubscribes first, so the handlers added at the end are not registered twice.
    /// </summary>
    public void Init(TournamentEventModel tournamentModel, bool isRejoin, SpecialAbilityType boosterType = SpecialAbilityType.None)
    {
        this.tournamentConfig = tournamentModel;
        // Prefix placed in front of every status line that UpdateStatusText and
        // UpdateStatusWhenEnrolling write.
        specialRulesText = tournamentModel.showRulesInTree
            ? string.Format("<color=yellow>SPECIAL RULES: {0}</color>\n", tournamentModel.description.ToUpper())
            : string.Empty;

        // Only the logo whose object name equals the event id with "32" removed stays active.
        string modelIdGroup = tournamentModel.id.Replace("32", string.Empty);
        foreach(Transform logo in scrollContent.Find("Title/Logo"))
        {
            logo.gameObject.SetActive(logo.name == modelIdGroup);
        }

        SpecialEventTrophy.CreateTrophy(tournamentModel.prizes.cupType, scrollContent.Find("Title/Trophy"));

        // Deactivate tournament tiers
        foreach (Transform child in scrollContent)
        {
            // Only Title stays on here; ActivateTiers then turns on Prizes, Final and the rounds
            // that the bracket size needs.
            child.gameObject.SetActive(child.name == "Title");
        }

        // The panel is reparented into the prizes container, and its scale and position are reset
        // so that it sits at the container's origin at normal size.
        this.rewardsPanel = PrefabManager.InstantiatePrefab<SpecialEventRewardsPanel>(PrefabTypes.MasterLeague.SpecialEventRewardsPanel);
	    this.rewardsPanel.transform.SetParent(scrollContent.Find("Prizes/PrizesContainer"));
	    this.rewardsPanel.transform.localScale = Vector3.one;
	    this.rewardsPanel.transform.localPosition = Vector3.zero;
	    this.rewardsPanel.Init(tournamentModel.prizes, true);

        ActivateTiers(tournamentModel.size);

	    scrollContent.localPosition = Vector3.zero;
        // isRejoin is passed as isJoined: a rejoin starts in TreeView, while a new entry starts in
        // BoosterSelect and is moved straight to WaitingForEnrollResponse below.
        this.Enter(tournamentModel, isRejoin);

        if (!isRejoin)
        {
            // Update's 12-second enroll timeout is measured from this state change.
            SetTreeState(TournamentTree.TreeState.WaitingForEnrollResponse);
            // Wait for booster select animation to finish
            DOVirtual.DelayedCall(1f, () =>
            {
                network.PhotonNetworkManager.Instance.EnrollTournament(this.tournamentConfig.id, boosterType);
            });
        }

        // Close and the re-init path in OnTournamentUpdate remove these same three handlers.
        network.PhotonNetworkManager.onTournamentOperation += OnTournamentOperationResponse;
        network.PhotonNetworkManager.onTournamentEvent += OnTournamentEvent;
        controls.AppManager.Flow.PlaceChanged += OnPlaceChanged;
    }

    private void OnPlaceChanged(services.AppPlace current, services.AppPlace last)
    {
        // Opening the confirmation popup from the Events place does not count as leaving the tree.
        var isShowingConfirmationPopup = current == services.AppPlace.PopupConfirmation && last == services.AppPlace.Events;
        if (current != services.AppPlace.Events && !isShowingConfirmationPopup)
        {
            // After leaving, updates are only stored in nextState and never drawn, and the state
            // held so far is dropped.
            this.isShowingTree = false;
            this.nextState = null;
        }
    }

    /// <summary>
    /// Shows tiers by bracket size; for example, size 8 shows Prizes, Final, SemiFinals and
    /// QuarterFinals, and hides RoundOf16 and RoundOf32.
    /// </summary>
    private void ActivateTiers(int tournamentSize)
    {
        scrollContent.Find("Prizes").gameObject.SetActive(true);
        scrollContent.Find("Final").gameObject.SetActive(true);
        scrollContent.Find("SemiFinals").gameObject.SetActive(tournamentSize >= 4);
        scrollContent.Find("QuarterFinals").gameObject.SetActive(tournamentSize >= 8);
        scrollContent.Find("RoundOf16").gameObject.SetActive(tournamentSize >= 16);
        scrollContent.Find("RoundOf32").gameObject.SetActive(tournamentSize >= 32);
    }

    /// <summary>
    /// Waits until the end of the frame so that layout sizes are final. It then walks the bracket
    /// tier by tier from the final outward and adds the height of each tier whose matches all have
    /// a winner. For example, in an 8-player bracket where every quarter-final is decided but the
    /// semi-finals are not, only the QuarterFinals tier height is added.
    /// </summary>
    private IEnumerator InitScroll()
    {
        yield return new WaitForEndOfFrame();

        // Wait for canvas layout to finish and then calculate scroll position so current active tree matches can be visible
        maxAutoScrollY = scrollContent.GetComponent<RectTransform>().rect.height - scrollRect.GetComponent<RectTransform>().rect.height;
        maxManualScrollY = maxAutoScrollY + 40f;

        float initialScrollY = 0;

        // Find root node
        var tierNodes = new List<TournamentTreeNode>();
        var rootNode = transform.GetComponentInChildren<TournamentTreeNode>();
        // Follows child links from whichever node was found first until it reaches the node with
        // no child, which is the final.
        while(rootNode.child != null)
        {
            rootNode = rootNode.child;
        }
        tierNodes.Add(rootNode);

        bool done = false;

        while(!done)
        {
            bool canScrollDown = false;
            var prevTierNodes = new List<TournamentTreeNode>();
            foreach(var node in tierNodes)
            {
                // A null entry means the previous tier had no feeder nodes, so the outermost round
                // has been passed.
                if (node == null)
                {
                    done = true;
                    break;
                }

                // One match in the tier with no state or no winner is enough to keep that tier's
                // height out of the sum.
                if (node.match.state == null || String.IsNullOrEmpty(node.match.state.WinnerUserId))
                {
                    canScrollDown = true;
                }

                prevTierNodes.Add(node.leftParent);
                prevTierNodes.Add(node.rightParent);
            }

            if (!done && !canScrollDown)
            {
                // The height comes from the tier's container, which is the parent of its first
                // node.
                initialScrollY += tierNodes[0].transform.parent.GetComponent<RectTransform>().rect.height;
            }

            tierNodes = prevTierNodes;
        }

        // Capped so that the automatic scroll never moves past the end of the content.
        initialScrollY = Mathf.Min(initialScrollY, maxAutoScrollY);

        var sequence = DOTween.Sequence();

        if (initialScrollY > 0)
        {
            sequence.Append(scrollContent.DOLocalMoveY(initialScrollY, 1).SetEase(Ease.InOutSine));
        }
        else if (initialScrollY == 0)
        {
            scrollContent.localPosition = Vector3.zero;
        }

        // Manual scrolling turns on only when the sequence reaches this callback, which is after
        // the one-second scroll tween when there is one.
        sequence.AppendCallback(() =>
        {
            scrollRect.vertical = true;
        });
    }

    /// <summary>
    /// An enroll response moves the view to TreeView, which also ends Update's enroll timeout. A
    /// retire response changes nothing here.
    /// </summary>
    private void OnTournamentOperationResponse(TournamentOperationType opType)
    {
        switch (opType)
        {
            case TournamentOperationType.Enroll:
                SetTreeState(TournamentTree.TreeState.TreeView);
                break;
            case TournamentOperationType.Retire:
                break;
        }
    }

    private void OnTournamentEvent(TournamentEventType eventType, TournamentStateModel tournamentState)
    {
        switch (eventType)
        {
            case TournamentEventType.UPDATE_TOURNAMENT_STATE:
                OnTournamentUpdate(tournamentState);
                break;
            // The server reported that the player retired, so the view closes.
            case TournamentEventType.TOURNAMENT_MANUALLY_RETIRED:
                Close();
                break;
        }
    }

    /// <summary>
    /// Relies on the numeric order of TournamentStatus: any status at or below Enrolling adds the
    /// "not charged" line to the prompt.
    /// </summary>
    private void OnBackClicked()
    {
        if (this.realState != null)
        {
            Debug.Log(this.realState.Status);
        }
        if (this.realState != null && (int) this.realState.Status <= (int) TournamentStatus.Enrolling)
        {
            this.OnBackClicked("Quit tournament?\n<size=38>You will not be charged</size>");
        }
        else
        {
            this.OnBackClicked("Quit tournament?");
        }
    }

    /// <summary>
    /// The prompt opens only in TreeView; in every other state the back action does nothing. Yes
    /// retires and closes; No forgets the popup so that Escape can open it again.
    /// </summary>
    private void OnBackClicked(string messageText)
    {

        if (treeState == TreeState.TreeView)
        {
            retireConfirmationPopup = controls.AppManager.Instance.flow.GoToPlace(services.AppPlace.PopupConfirmation)
                .GetComponent<ui.screens.PopupConfirmation>();
            retireConfirmationPopup.SetText(messageText, null, null);
            retireConfirmationPopup.onYes = () =>
            {
                this.CloseAndRetire();
            };
            retireConfirmationPopup.onNo = () =>
            {
                this.retireConfirmationPopup = null;
            };
        }
    }

    /// <summary>
    /// The retire request is sent only once a server state has provided the tournament id, but the
    /// view closes either way.
    /// </summary>
    private void CloseAndRetire()
    {
        if (this.realState != null)
        {
            network.PhotonNetworkManager.Instance.RetireTournament(this.realState.TournamentID);
        }
        this.Close();
    }

    /// <summary>
    /// Called on the state changes that lead up to a game start, and from Close.
    /// </summary>
    private void CloseConfirmationPopup()
    {
        if (this.retireConfirmationPopup != null)
        {
            this.retireConfirmationPopup.Close();
            this.retireConfirmationPopup = null;
        }
    }

    /// <summary>
    /// realState is stored before any other check, so it is current even when drawing is deferred.
    /// </summary>
    private void OnTournamentUpdate(TournamentStateModel tournamentState)
    {
        if (isDestroyed)
        {
            return;
        }

        this.realState = tournamentState;

        // When the state belongs to a different event, the handlers, match map and prize panel are
        // torn down and Init runs again with that event's config as a rejoin. The current update
        // is then dropped; the next one populates the rebuilt tree.
        if (this.tournamentConfig.id != this.realState.EventID)
        {
            Debug.Log("Wrong config id - re-init tree");
            network.PhotonNetworkManager.onTournamentOperation -= OnTournamentOperationResponse;
            network.PhotonNetworkManager.onTournamentEvent -= OnTournamentEvent;
            controls.AppManager.Flow.PlaceChanged -= OnPlaceChanged;
            this.isPopulated = false;
            this.matches.Clear();
            if (this.rewardsPanel != null) {
                Destroy(this.rewardsPanel.gameObject);
            }
            var config = controls.Configurations.general.tournaments.Find((eventModel => eventModel.id == this.realState.EventID));
            Init(config, true);
            return;
        }

        // A state from the server means enrollment has succeeded, so any pre-tree state is
        // replaced by TreeView.
        if (this.treeState < TreeState.TreeView)
        {
            Debug.Log("Wrong tree state - jumping to tree view");
            ActivateTiers(this.tournamentConfig.size);
            this.SetTreeState(TreeState.TreeView);
        }

        // The node-to-match mapping is built only from the first state after Init.
        if (!this.isPopulated)
        {
            this.isPopulated = true;
            ActivateTiers(tournamentConfig.size);

            this.Populate(tournamentState);
        }
        
        // Only the newest pending state is kept; Update applies it once the current animation
        // ends.
        if (!this.isShowingTree || this.isAnimating)
        {
            this.nextState = tournamentState;
        }
        else
        {
            this.UpdateTree(tournamentState);
        }

        // Runs on every update, even when drawing is deferred, so that room joins are never
        // delayed by animation.
        ProcessTournamentState(realState);
    }

    /// <summary>
    /// Returns a DOTween sequence targeted at this transform. After destruction it returns an empty
    /// sequence and touches nothing.
    /// </summary>
    private Sequence UpdateTree(TournamentStateModel tournamentState)
    {
        var seq = DOTween.Sequence().SetTarget(this.transform);
        
        if (isDestroyed)
        {
            return seq.AppendCallback(() => { });
        }
        
        seq.AppendCallback(() =>
        {
            this.UpdateStatusText(tournamentState);
        });
        // Mirrors animate, so the first, non-animated call never blocks Update from draining
        // nextState.
        this.isAnimating = animate;

        // Orders matches by descending node depth and starts each one's animation 0.2 seconds
        // after the previous; with 7 matches, the last starts 1.2 seconds in.
        var matchesSortedByDepth = this.matches.Values.ToList().OrderByDescending(match => match.node.depth).ToList();

        for(int i=0;  i < matchesSortedByDepth.Count; i++)
        {
            TournamentMatch match = matchesSortedByDepth[i];
            // Players are looked up from the first two user ids; an empty slot or an id that is
            // not found gives null.
            TournamentMatchModel matchModel = tournamentState.Matches.Find(model => model.Id == match.state.Id);
            var matchPlayer1 = matchModel.UserIds.Count > 0 ? tournamentState.Players.Find(player => player.UserId == matchModel.UserIds[0]) : null;
            var matchPlayer2 = matchModel.UserIds.Count > 1 ? tournamentState.Players.Find(player => player.UserId == matchModel.UserIds[1]) : null;

            match.Animate = animate;
            var sequence = match.UpdateMatchState(matchModel, matchPlayer1, matchPlayer2);

            // When animate is false, the per-match sequences are not added to seq.
            if (animate)
            {
                seq.Insert(0.2f * i, sequence);
            }
        }

        // At the end of the sequence, new states may be drawn again and every later update is
        // animated.
        seq.AppendCallback(() =>
        {
            this.isAnimating = false;
            this.animate = true;
        });

        // The end check is skipped while this view has a room join pending, and it runs only after
        // all match animations have been appended.
        if (!this.joinRoomCalled)
        {
            seq.AppendCallback(() =>
            {
                CheckForTournamentEnd(tournamentState);
            });
        }

        return seq;        
    }

    /// <summary>
    /// Works on the first unfinished match that contains the main user. allowRoomControls records
    /// whether that match is STARTING or IN_PROGRESS.
    /// </summary>
    private void ProcessTournamentState(TournamentStateModel tournamentState)
    {
        bool allowRoomControls = false;
        string mainUserId = controls.MainUser.Instance.GetUserState().userId;
        // finding the current match of this mainUser
        var mainUserMatchModel = tournamentState.Matches.Find(match => match.UserIds.Contains(mainUserId) && match.Status != TournamentMatchStatus.Finished);

        if (mainUserMatchModel != null)
        {
            // Converts a server start time in milliseconds into local Time.time; for example, a
            // start 5000 ms after the current server time gives Time.time + 5.
            var timeUntilStarts = mainUserMatchModel.StartTime - network.PhotonNetworkManager.Instance.loadBalancingPeer.ServerTimeInMilliSeconds;
            this.matchStartTime = Time.time + (timeUntilStarts / 1000);

            var matchPlayer1 = mainUserMatchModel.UserIds.Count > 0 ? tournamentState.Players.Find(player => player.UserId == mainUserMatchModel.UserIds[0]) : null;
            var matchPlayer2 = mainUserMatchModel.UserIds.Count > 1 ? tournamentState.Players.Find(player => player.UserId == mainUserMatchModel.UserIds[1]) : null;

            switch (mainUserMatchModel.Status)
            {
                // The ability type is taken from whichever of the two player slots holds the main
                // user.
                case TournamentMatchStatus.STARTING:
                    allowRoomControls = true;
                    if (!this.joinRoomCalled)
                    {
                        this.joinRoomCalled = true;
                        SetTreeState(TreeState.InfoGameStarting);
                        SetTip(mainUserMatchModel.Id);
                        Debug.Log("JoinRoom called from tournament tree");
                        network.PhotonNetworkManager.Instance.JoinRoom(mainUserMatchModel.GameId, MatchType.Tournament, 
                            null, TypedLobby.TournamentsLobby,
                            matchPlayer1.UserId == mainUserId ? matchPlayer1.AbilityType : matchPlayer2.AbilityType);
                    }
                    break;
                // A match already in progress is rejoined rather than joined, using a
                // tournament-type rejoin stamped with the real time since startup.
                case TournamentMatchStatus.IN_PROGRESS:
                    allowRoomControls = true;
                    if (!this.joinRoomCalled)
                    {
                        this.joinRoomCalled = true;
                        SetTreeState(TreeState.InfoGameStarting);
                        SetTip(mainUserMatchModel.Id);
                        Debug.Log("RejoinRoom called from tournament tree");
                        var rejoinSettings = new RejoinSettings
                        {
                            rejoinType = RejoinType.TOURNAMENT,
                            timestamp = Time.realtimeSinceStartup
                        };
                        network.PhotonNetworkManager.Instance.RejoinRoom(mainUserMatchModel.GameId, TypedLobby.TournamentsLobby, rejoinSettings);
                    }
                    break;
                // When either player is flagged as disconnected, the banner shows; Update returns
                // to TreeView after 3 seconds.
                case TournamentMatchStatus.WAITING_OPPONENT1:
                case TournamentMatchStatus.WAITING_OPPONENT2:
                   if ((matchPlayer1 != null && matchPlayer1.IsDisconnected) || (matchPlayer2 != null && matchPlayer2.IsDisconnected))
                   {
                       SetTreeState(TreeState.InfoOpponentDisconnected);
                   }
                   break;
            }
        }

        // A join was requested earlier, but the match is no longer STARTING or IN_PROGRESS
        // (finished, waiting, or not found). Resetting returns the view to TreeView and clears
        // joinRoomCalled, so the next match can join again.
        if (joinRoomCalled && !allowRoomControls)
        {
            ResetState(isJoined: true);
        }

        // One-shot: the first update after Enter starts the scroll to the active tier.
        if (this.scrollOnNextTournamentUpdate)
        {
            this.scrollOnNextTournamentUpdate = false;
            this.StartCoroutine(this.InitScroll());
        }
    }

    /// <summary>
    /// Casts the match node's depth to TournamentTip and continues only when that value is a
    /// defined member. The tip id comes from the event config, otherwise from the match rules
    /// config, otherwise it stays an empty string.
    /// </summary>
    private void SetTip(string matchId)
    {
        if (!matches.ContainsKey(matchId))
        {
            return;
        }

        int matchDepth = matches[matchId].node.depth;
        var tip = (TournamentTipAnimator.TournamentTip)matchDepth;
        if (Enum.IsDefined(typeof(TournamentTipAnimator.TournamentTip), tip))
        {

            TournamentStage = tip.ToString();
            TournamentId = realState.EventID;
            // Built the same way as the logo name in Init: the event id with "32" removed.
            TournamentIdGroup = TournamentId.Replace("32", string.Empty);
            var customTipId = string.Empty;

            if (tournamentConfig.tipId != null)
            {
                customTipId = tournamentConfig.tipId;    
            } 
            else 
            {
                var rulesModel = controls.Configurations.general.GetMatchRulesById(tournamentConfig.rulesId);
                if (rulesModel.tipId != null)
                {
                    customTipId = rulesModel.tipId;
                }
            }
            ui.screens.TipScreen.SetSessionNextTip(customTipId);
        }
    }

    private TreeState treeState;
    private float treeStateChangeTime;
    private string specialRulesText;

    /// <summary>
    /// Records the change time that Update's timeouts measure against, and sets the retire button
    /// and info banner for the new state. The countdown state leaves the banner text to Update, and
    /// the countdown and later states leave the retire button as it was.
    /// </summary>
    private void SetTreeState(TreeState state)
    {
        Debug.LogFormat("TournamentTree SetTreeState {0} -> {1}", treeState, state);
        
        treeStateChangeTime = Time.time;
        treeState = state;
        
        switch(treeState)
        {
            case TreeState.BoosterSelect:
                retireButton.gameObject.SetActive(true);
                info.gameObject.SetActive(false);
                break;
            case TreeState.WaitingForEnrollResponse:
                retireButton.gameObject.SetActive(true);
                info.gameObject.SetActive(true);
                infoText.text = "Joining Tournament...";
                break;
            case TreeState.EnrollTimeout:
                retireButton.gameObject.SetActive(true);
                info.gameObject.SetActive(true);
                infoText.text = "Unable to join tournament";
                break;
            case TreeState.TreeView:
                retireButton.gameObject.SetActive(true);
                info.gameObject.SetActive(false);
                break;
            case TreeState.TournamentReadyToStart:
                CloseConfirmationPopup();
                retireButton.gameObject.SetActive(false);
                info.gameObject.SetActive(false);
                break;
            case TreeState.InfoTournamentStarting:
                CloseConfirmationPopup();
                retireButton.gameObject.SetActive(false);
                info.gameObject.SetActive(true);
                infoText.text = "Tournament about to start";
                break;
            case TreeState.InfoGameStartingCountdown:
                CloseConfirmationPopup();
                info.gameObject.SetActive(true);
                break;
            case TreeState.InfoGameStarting:
                CloseConfirmationPopup();
                info.gameObject.SetActive(true);
                infoText.text = "Game Starting";
                break;
            case TreeState.InfoWaitingForOpponent:
            case TreeState.InfoOpponentDisconnected:
                CloseConfirmationPopup();
                info.gameObject.SetActive(true);
                infoText.text = "Waiting For Opponent...";
                break;
        }
    }

    void Update()
    {
        // Keeps manually dragged content between 100 units above the top and the manual limit.
        if (scrollRect.vertical && maxManualScrollY > 0f)
        {
            scrollContent.localPosition = new Vector3(0f, Mathf.Clamp(scrollContent.localPosition.y, -100f, maxManualScrollY));
        }
        
        // Negative after ResetState (matchStartTime -1) or once the start time has passed.
        float timeUntilMatchStarts = matchStartTime - Time.time;

        switch (treeState)
        {
            case TreeState.BoosterSelect:
                break;
            case TreeState.WaitingForEnrollResponse:
                // No enroll response within 12 seconds shows the failure banner, and the view
                // closes 3 seconds after that.
                if (Time.time - treeStateChangeTime > 12f)
                {
                    SetTreeState(TreeState.EnrollTimeout);
                }
                break;
            case TreeState.EnrollTimeout:
                if (Time.time - treeStateChangeTime > 3f)
                {
                    Close();
                }
                break;
            case TreeState.TreeView:
                if (timeUntilMatchStarts >= 0 && timeUntilMatchStarts < MAX_COUNTDOWN)
                {
                    SetTreeState(TreeState.InfoGameStartingCountdown);
                }
                break;
            case TreeState.TournamentReadyToStart:
                if (Time.time - treeStateChangeTime > 2f)
                {
                    SetTreeState(TreeState.InfoTournamentStarting);
                }
                break;
            case TreeState.InfoGameStartingCountdown:
                if (timeUntilMatchStarts < 0)
                {
                    SetTreeState(TreeState.InfoGameStarting);
                }
                break;
            // After 3 seconds the banner changes to waiting; that state stays until
            // ProcessTournamentState resets the view.
            case TreeState.InfoGameStarting:
                if (Time.time - treeStateChangeTime > 3f)
                {
                    SetTreeState(TreeState.InfoWaitingForOpponent);
                }
                break;
            case TreeState.InfoOpponentDisconnected:
                if (Time.time - treeStateChangeTime > 3f)
                {
                    SetTreeState(TreeState.TreeView);
                }
                break;
            case TreeState.InfoWaitingForOpponent:
                break;
        }

        if (treeState == TreeState.InfoGameStartingCountdown)
        {
            // Rounds up: 2.3 seconds left shows 00:03. The text is rewritten only when the whole
            // number changes.
            var countdownInt = Mathf.CeilToInt(timeUntilMatchStarts);

            if (countdownInt != currCountdown)
            {
                currCountdown = countdownInt;
                infoText.text = String.Format("Game Starting\n<size=34>Estimated time: 00:{0:00}</size>", countdownInt);
            }
        }

        // Update Status Text
        if (this.realState != null && (int) this.realState.Status <= (int) TournamentStatus.Enrolling)
        {
            this.UpdateStatusWhenEnrolling();
        }

        // Switch to the tournament start state
        if (this.realState != null && this.realState.Status == TournamentStatus.STARTING &&
            this.treeState != TreeState.TournamentReadyToStart && this.treeState != TreeState.InfoTournamentStarting)
        {
            this.SetTreeState(TreeState.TournamentReadyToStart);
        }

        // Escape opens the quit prompt when none is showing, and otherwise closes the one that is
        // open.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (this.retireConfirmationPopup == null)
            {
                this.OnBackClicked();
            }
            else
            {
                this.retireConfirmationPopup.Close();
            }
        }

        // Draws the state held back while the tree was hidden or animating.
        if (!this.isAnimating && this.nextState != null)
        {
            this.UpdateTree(this.nextState);
            this.nextState = null;
        }

        if (maxManualScrollY > 0)
        {
            // Scroll progress from 0 to 1 turns the lamps up to ±16 degrees and fades their light
            // alpha from 65/255 to 30/255; halfway gives ±8 degrees and 47.5/255.
            float progress = Mathf.InverseLerp(0, maxManualScrollY, scrollContent.localPosition.y);
            leftLamp.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(0, -16, progress));
            rightLamp.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(0, 16, progress));

            leftLampLight.color = new Color(leftLampLight.color.r, leftLampLight.color.g, leftLampLight.color.b, Mathf.Lerp(65f, 30f, progress) / 255f);
            rightLampLight.color = new Color(rightLampLight.color.r, rightLampLight.color.g, rightLampLight.color.b, Mathf.Lerp(65f, 30f, progress) / 255f);
        }
    }

    /// <summary>
    /// Relies on the numeric order of TournamentStatus: enrolling statuses come first, and the last
    /// branch covers any other status whose value is at most FINISHED.
    /// </summary>
    private void UpdateStatusText(TournamentStateModel state)
    {
        if (state == null || tournamentConfig == null)
        {
            statusText.text = String.Empty;
        }
        else if ((int) state.Status <= (int) TournamentStatus.Enrolling)
        {
            // The estimate is redrawn only when the missing count changes: missing × (base
            // interval + 0..2) + 0..(9 + 2 × missing) seconds. With 3 missing and a base of 5,
            // that is 15 to 21 plus 0 to 15.
            int newMissingPlayers = tournamentConfig.size - state.Players.Count;
            if (newMissingPlayers != missingPlayers)
            {
                // New players have joined, update estimated time for waiting
                estimatedFullTimestamp = Time.time + (newMissingPlayers * (controls.Configurations.general.tournamentPhaseEnrollmentIntervalBase + Random.Range(0,3))) + Random.Range(0,10 + 2 * newMissingPlayers);
                missingPlayers = newMissingPlayers;
            }
            UpdateStatusWhenEnrolling();
        }
        else if (state.Status == TournamentStatus.STARTING)
        {
            statusText.text = (specialRulesText) + "Tournament starting";
        }
        else if (state.Status == TournamentStatus.IN_PROGRESS)
        {
            statusText.text = (specialRulesText) + "Tournament in progress";
        }
        else if ((int) state.Status <= (int) TournamentStatus.FINISHED)
        {
            statusText.text = (specialRulesText) + "Tournament has ended";
        }
    }

    private void UpdateStatusWhenEnrolling()
    {
        // Floors the remaining time to whole seconds. Once the estimate has passed, a random 7 to
        // 12 seconds is shown instead.
        int remainingSeconds = (int)Mathf.Max(0, estimatedFullTimestamp - Time.time);
        if (remainingSeconds == 0)
        {
            // If the estimation has passed already, add random number of seconds to give illusion that the timer isn't stuck
            remainingSeconds = Random.Range(7, 13);
        }
        statusText.text = (specialRulesText) + string.Format("Waiting for players  -  Estimated wait: {0}", utils.Helpers.SecondsToTimerString5(remainingSeconds));
    }

    /// <summary>
    /// Walks the bracket breadth-first from the final. The final match is the one with an empty
    /// ChildMatchId, and each node's feeder matches are those whose ChildMatchId equals its match
    /// id. The first feeder found goes to the left parent. A node with other than exactly two
    /// feeders is not expanded.
    /// </summary>
    private void Populate(TournamentStateModel tournamentState)
    {
        var nodesToPopulateNext = new List<TournamentTreeNode>();

        var finalNode = transform.GetComponentInChildren<TournamentTreeNode>();
        // Find the final node
        while(finalNode.child != null)
        {
            finalNode = finalNode.child;
        }

        nodesToPopulateNext.Add(finalNode);

        TournamentMatchModel finalMatch = tournamentState.Matches.Find(match => string.IsNullOrEmpty(match.ChildMatchId));

        finalNode.match.state = finalMatch;
        matches[finalMatch.Id] = finalNode.match;

        while(nodesToPopulateNext.Count > 0)
        {
            var tempNodes = new List<TournamentTreeNode>();

            foreach(var node in nodesToPopulateNext)
            {
                var nextMatches = tournamentState.Matches.Where(match => match.ChildMatchId == node.match.state.Id).ToList();

                if (nextMatches.Count == 2)
                {
                    node.leftParent.match.state = nextMatches[0];
                    node.rightParent.match.state = nextMatches[1];
                    matches[nextMatches[0].Id] = node.leftParent.match;
                    matches[nextMatches[1].Id] = node.rightParent.match;
                    tempNodes.Add(node.leftParent);
                    tempNodes.Add(node.rightParent);
                }
            }
            nodesToPopulateNext = tempNodes;
        }
    }

    /// <summary>
    /// Also re-shows the tree after a match: it clears the join guard and start time, hides the top
    /// and navigation bars, and locks background scrolling. Close undoes the UI changes.
    /// </summary>
    private void ResetState(bool isJoined)
    {
        this.SetTreeState(isJoined ? TreeState.TreeView : TreeState.BoosterSelect);

        this.joinRoomCalled = false;
        this.matchStartTime = -1;

        controls.AppManager.Flow.topBar.Hide(true, 0.3f);
        controls.AppManager.Flow.navigationBar.Hide(false, true);
        // Lock scroll background
        controls.AppManager.Flow.SetMainPanelsScrolling(false);
        statusText.text = String.Empty;
    }

    /// <summary>
    /// Only brackets of 8 or more auto-scroll to the active tier.
    /// </summary>
    private void SetScrollOnNextTournamentUpdate(TournamentEventModel tournamentModel)
    {
        if (tournamentModel.size >= 8)
        {
            this.scrollOnNextTournamentUpdate = true;
        }
    }

    /// <summary>
    /// Disables the hardware back button, which Close turns back on, and shows the tree, so later
    /// updates are drawn rather than only stored.
    /// </summary>
    public void Enter(TournamentEventModel tournamentModel, bool isJoined)
    {
        Debug.Log("TournamentTree Enter isJoined="+isJoined);

        this.isShowingTree = true;
        this.waitingForUserRefresh = false;

        controls.AppManager.Instance.allowHardwareBackButton = false;

        this.ResetState(isJoined);

        this.SetScrollOnNextTournamentUpdate(tournamentModel);
    }

    /// <summary>
    /// Time.time at which enrollment is estimated to fill up; set by UpdateStatusText and read by
    /// UpdateStatusWhenEnrolling.
    /// </summary>
    private float estimatedFullTimestamp;

    #region Final Screens
    /// <summary>
    /// A pending end message takes priority. Otherwise, once the status is LIMBO or later, a winner
    /// triggers one user-state refresh and checks for the message again, while any other player is
    /// asked to leave after 1.5 seconds. The winner path does not set handledTournamentEnd, so
    /// later updates retry until the message arrives.
    /// </summary>
    private void CheckForTournamentEnd(TournamentStateModel state)
    {
        if (handledTournamentEnd)
        {
            return;
        }
        
        UserState userState = controls.MainUser.Instance.GetUserState();
        
        var foundMatch = CheckForTournamentEndPendingMessage();
        
        if (state != null && state.Status >= TournamentStatus.LIMBO
            && !foundMatch)
        {
            // The final match is found as the one whose ChildMatchId is null.
            TournamentMatchModel finalMatchModel = state.Matches.Find(match => match.ChildMatchId == null);

            bool hasCurrentPlayerWon = (finalMatchModel.WinnerUserId == userState.userId);

            if (hasCurrentPlayerWon && !waitingForUserRefresh)
            {
                Debug.Log("Refreshing user state after tournament end");
                waitingForUserRefresh = true;
                Singleton<network.MetaGameServerManager>.Instance.RefreshUserState(delegate(network.MetaGameNetworkResponse response)
                {
                    waitingForUserRefresh = false;
                    CheckForTournamentEndPendingMessage();
                });
            }

            if (!hasCurrentPlayerWon)
            {
                handledTournamentEnd = true;
                DOVirtual.DelayedCall(1.5f, (() =>
                {
                    this.OnBackClicked("The tournament has ended, do you want to leave?");
                })).SetTarget(transform).SetId(TOURNAMENT_TREE_TWEENS);
            }
        }
    }

    /// <summary>
    /// Returns true when the end was already handled, the view is destroyed, or a pending end
    /// message for this tournament instance exists. In the last case, after 1 second it retires,
    /// closes the view and opens the end popup with that message.
    /// </summary>
    private bool CheckForTournamentEndPendingMessage()
    {
        if (handledTournamentEnd || isDestroyed)
        {
            return true;
        }
        
        UserState userState = controls.MainUser.Instance.GetUserState();

        var tournamentEndMessage = (PendingTournamentEndMessage)userState.pendingServerMessages
            .Find(message => message is PendingTournamentEndMessage);

        if (tournamentEndMessage != null
            && this.realState != null
            && tournamentEndMessage.tournamentInstanceId == this.realState.TournamentID)
        {
            handledTournamentEnd = true;
            DOVirtual.DelayedCall(1f, (() =>
            {
                CloseAndRetire();
                
                var popup = controls.AppManager.Flow.GoToPopup(services.AppPlace.PopupTournamentEnd)
                    .GetComponent<view.tournaments.PopupTournamentEnd>();
                popup.Init(tournamentEndMessage);
            })).SetTarget(transform).SetId(TOURNAMENT_TREE_TWEENS);

            return true;
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Kills the tagged delayed calls so they cannot act on a destroyed view, then hands each match
    /// view back to PrefabManager.
    /// </summary>
    private void OnDestroy()
    {
        isDestroyed = true;
        DOTween.Kill(TOURNAMENT_TREE_TWEENS);
        foreach (var match in this.matches.Values)
        {
            PrefabManager.ReleaseOrDestroy(match);
        }
    }

    /// <summary>
    /// Undoes what Enter and ResetState changed: it restores the back button, bars and panel
    /// scrolling, clears the session tip and stage, destroys this object and then invokes closed.
    /// </summary>
    public void Close()
    {
        if (isDestroyed)
        {
            return;
        }
        
        this.CloseConfirmationPopup();
        
        network.PhotonNetworkManager.onTournamentOperation -= OnTournamentOperationResponse;
        network.PhotonNetworkManager.onTournamentEvent -= OnTournamentEvent;
        controls.AppManager.Flow.PlaceChanged -= OnPlaceChanged;
        controls.AppManager.Instance.allowHardwareBackButton = true;
        controls.AppManager.Flow.topBar.Show();
        controls.AppManager.Flow.navigationBar.Show(false);
        controls.AppManager.Flow.SetMainPanelsScrolling(true);
        ui.screens.TipScreen.SetSessionNextTip(null);
        TournamentStage = null;
        GameObject.Destroy(this.gameObject);

        if (closed != null)
        {
            closed();
        }
    }
}
