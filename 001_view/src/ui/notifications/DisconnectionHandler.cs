/*
 * Shows and hides a full-screen connection-problem overlay and keeps the Photon client
 * reconnecting. Each frame, Update checks the Photon state: while it is Disconnected it calls
 * Connect at most every half second and records when the outage began. CheckShow then fades the
 * overlay in once the outage passes 3.5 seconds, and CheckHide fades it out once the client is
 * connected and ready. Show and Hide are static and reach the instance stored in Awake, so Awake
 * must run before either is called. OnApplicationPause handles leaving and resuming the app,
 * adjusting server time, the match turn timer and the rejoin mode that OnConnectedToMaster later
 * uses.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using controls;
using Match3Engine;
using network;
using utils.facebook;
using utils;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using view.disconnectSign;
using Match3Engine.Match3Engine.Data;
using Match3Engine.Match3Engine.Models;
using view;
using Match3Engine.Models;
using Match3Engine.Data;
using ExitGames.Client.Photon.LoadBalancing;
using services;

namespace ui.notifications
{
    public class DisconnectionHandler : MonoBehaviour
    {
        private const int HIDE_POSITION_Y = 350;
        /// <summary>
        /// Seconds an outage must last before CheckShow calls Show, measured as Time.time minus
        /// disconnectedTime.
        /// </summary>
        private const float MIN_DISCONNECTED_TIME_UNTIL_SHOW = 3.5f;
        /// <summary>
        /// True while a fade sequence runs; Update returns before CheckShow/CheckHide in that case,
        /// so a new fade is never started on top of a running one.
        /// </summary>
        private static bool isAnimating;
        private RectTransform messageTransform;
        /// <summary>
        /// Time.time at which the current outage began, with 0 meaning no outage is being timed.
        /// Update only writes it while it is 0, so retries keep the first failure time. CheckHide,
        /// CheckShow and OnConnectedToMaster reset it.
        /// </summary>
        private float disconnectedTime = 0;
        /// <summary>
        /// Raised from the user-state refresh callback scheduled in GotBackToContext, not at the
        /// moment the app resumes.
        /// </summary>
        public static event Action onReturnToContext;

        /*
         * Since showing the pendingInvite takes priority - don't show anything (and thereby block) when IsProhibitShow is true
         */
        public static bool IsProhibitShow { get; set; }

        private bool IsDisconnected
        {
            get { return this.disconnectedTime > 0; }
        }

		/// <summary>
		/// Flips as soon as Show or Hide is called, before the 0.25 s fade finishes.
		/// </summary>
		public static bool IsShowingOverlay { get; private set; }
		/// <summary>
		/// Mirrors the last pause flag; while true, Update takes the CheckShow path even if the
		/// overlay is already visible.
		/// </summary>
		public static bool IsOutOfContext { get; private set; }
		/// <summary>
		/// When set, the next OnApplicationPause skips all context handling; a pause keeps it true
		/// and the following resume clears it, so one purchase round-trip is ignored.
		/// </summary>
		public static bool IsPurchase { get; set; }

		/// <summary>
		/// UTC time of the last pause; the default value means no pause has happened, which
		/// GotBackToContext treats as zero time away.
		/// </summary>
		private DateTime contextOutTime;

		private Transform container;

        /// <summary>
        /// Time.time of the last Connect call, used by Update to space retries at least 0.5 s
        /// apart.
        /// </summary>
        private float lastConnectTime = 0;

        private bool isDebugClick;

        private CanvasGroup backgroundGroup;

        private Transform spinner;

		/// <summary>
		/// Stores the instance for the static Show/Hide, starts the overlay hidden and transparent,
		/// starts the endless spinner tween and subscribes to Photon events; OnDestroy removes only
		/// the state-change subscription.
		/// </summary>
		void Awake()
		{
			Instance = this;
            this.didPhotonDisconnect = false;
            GetComponent<Canvas>().worldCamera = Camera.main;
            this.container = this.transform.Find("Container");
            this.backgroundGroup = this.container.GetComponent<CanvasGroup>();
            this.messageTransform = this.container.Find("MessageContainer").GetComponent<RectTransform>();
			// Starting at alpha 0 and inactive means the first Show fades in from fully
			// transparent.
			this.backgroundGroup.alpha = 0.0f;
			this.container.gameObject.SetActive(false);
            
            PhotonNetworkManager.onConnectedToMaster += OnConnectedToMaster;
            
            spinner = container.Find("spinner");
            // The spinner is optional; Show and Hide later play and pause its tween by target
            // rather than by the "Disconnection" id.
            if(spinner != null)
                spinner.DORotate(new Vector3(0,0,-360), 2, RotateMode.FastBeyond360)
                    .SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart).SetId("Disconnection");

            Debug.Log("Initializing Disconnection Handler");
            // The state-change handler is only attached if the manager exists at Awake time, while
            // OnDestroy detaches it unconditionally.
            if (PhotonNetworkManager.Instance != null)
            {
                Debug.Log("OnStateChangeAction");
                PhotonNetworkManager.Instance.OnStateChangeAction += this.OnPhotonStateChanged;
            }
		}
        
        

        /// <summary>
        /// A connecting state that has not changed after a wait triggers Reconnect. The wait is the
        /// larger of four round trips and the configured minimum, in milliseconds, converted to
        /// seconds. Example: 150 ms RTT gives 600, so with a minimum of 1000 the check runs after 1
        /// s.
        /// </summary>
        void OnPhotonStateChanged(ExitGames.Client.Photon.LoadBalancing.ClientState state)
        {
            UnityEngine.Debug.LogWarningFormat("PhotonNetworkManager State = {0}\nStats:", state, PhotonNetworkManager.Instance.GetStatistics());
            switch (state)
            {
                case ClientState.ConnectingToMasterserver:
                case ClientState.ConnectingToGameserver:
                {
                    float checkWait = Math.Max(PhotonNetworkManager.Instance.loadBalancingPeer.RoundTripTime * 4, controls.Configurations.general.photonConnectCheckMinWait) / 1000f;
                    // The final true makes the delay ignore Time.timeScale, so the check still
                    // fires when the game is slowed or paused.
                    DOVirtual.DelayedCall(checkWait, () =>
                    {
                        UnityEngine.Debug.LogWarningFormat("Testing current state {0} against the state {1} after {2} rtt*4: {3}",
                               PhotonNetworkManager.Instance.State, state, checkWait, PhotonNetworkManager.Instance.loadBalancingPeer.RoundTripTime * 4);
                        if (PhotonNetworkManager.Instance.State == state)
                        {
                            PhotonNetworkManager.Instance.Reconnect();
                        }
                    }, true);
                }
                break;
                
                case ClientState.Disconnected:
                {
                    // Consumed in OnConnectedToMaster, which clears it when the reconnect finds no
                    // room.
                    didPhotonDisconnect = true;
                }
                break;
            }

        }

        /// <summary>
        /// Activates the container at once, resumes the spinner and fades the background to alpha 1
        /// over 0.25 s; isAnimating is cleared when the fade ends.
        /// </summary>
        public static void Show()
        {
            Debug.LogFormat(" [{0}] SHOW CONNECTION PROBLEM : Photon state is {1} ", System.DateTime.Now.Ticks, PhotonNetworkManager.Instance.State);
            // Killing by id stops a running Hide sequence, so its OnComplete cannot deactivate the
            // container after this Show.
            DOTween.Kill("DisconnectionOverlay");
            Instance.container.gameObject.SetActive(true);
			IsShowingOverlay = true;
			isAnimating = true;
            DOTween.Play(Instance.spinner);
            DG.Tweening.Sequence s = DOTween.Sequence();
			s.SetId("DisconnectionOverlay").OnComplete(()=>
			{
				isAnimating = false;
			});
			s.Insert(0, Instance.backgroundGroup.DOFade(1, 0.25f));
        }

        /// <summary>
        /// Fades the background to 0 over 0.25 s; the spinner is paused and the container
        /// deactivated only when the fade completes.
        /// </summary>
        public static void Hide()
        {
            Debug.LogFormat(" [{0}] HIDE CONNECTION PROBLEM : Photon state is {1} ", System.DateTime.Now.Ticks, PhotonNetworkManager.Instance.State);
            
            DOTween.Kill("DisconnectionOverlay");
			IsShowingOverlay = false;
			isAnimating = true;
			
            DG.Tweening.Sequence s = DOTween.Sequence();
			s.SetId("DisconnectionOverlay").OnComplete(()=>
			{
				isAnimating = false;
                DOTween.Pause(Instance.spinner);
                Instance.container.gameObject.SetActive(false);
			});
			s.Insert(0, Instance.backgroundGroup.DOFade(0, 0.25f));
		}

		private void OnDestroy()
		{
			PhotonNetworkManager.Instance.OnStateChangeAction -= this.OnPhotonStateChanged;
		}

		/// <summary>
		/// Example: the state goes Disconnected at Time.time 10.0, which sets disconnectedTime to
		/// 10.0 and calls Connect. At 10.3 the call is skipped and at 10.6 it retries, while
		/// disconnectedTime stays 10.0. After 13.5, CheckShow shows the overlay.
		/// </summary>
		private void Update()
		{
			// This reconnect step sits before the isAnimating return, so retries continue during
			// fades.
			if (PhotonNetworkManager.Instance.State == ClientState.Disconnected && Time.time - this.lastConnectTime > 0.5f)
			{
				Debug.Log("DisconnectionHandler: Trying to reconnect!");
				if (this.disconnectedTime == 0)
				{
					this.disconnectedTime = Time.time;
				}
				PhotonNetworkManager.Instance.Connect(true);
				this.lastConnectTime = Time.time;
			}
			
			if (isAnimating)
			{
				return;
			}
			
			if (IsShowingOverlay && !IsOutOfContext)
			{
				this.CheckHide();
			}
			else
			{
				this.CheckShow();
			}
		}

		/// <summary>
		/// Requires IsConnectedAndReady. In a multiplayer game it also keeps the overlay while the
		/// client is only on the master server, not yet back in the room, or while the match is
		/// rebuilding.
		/// </summary>
		private void CheckHide()
        {
            if (!PhotonNetworkManager.Instance.IsConnectedAndReady) 
				return;
			
			if (!Onboarding.IsInSinglePlayer && AppManager.Flow.IsInGame)
			{
				Match3Game currentMatch = AppManager.Flow.Section.GetComponent<Match3Game>();
				if (PhotonNetworkManager.Instance.IsMaster)
				{
					Debug.Log("on master server, not hiding overlay");
					return;
				}
				
				if (currentMatch.isRebuilding)
				{
					Debug.Log("game is rebuilding, not hiding overlay");
					return;
				}
			}
			
			// We are online and there is no reason to be offline - hide the disconnection
			this.disconnectedTime = 0;
			Hide();
		}

        /// <summary>
        /// IsProhibitShow blocks everything. If no outage is being timed or the client is ready
        /// again, the timer is cleared; otherwise Show runs once the threshold passes, unless the
        /// current place is marked as no-disconnect.
        /// </summary>
        private void CheckShow()
        {
            if (IsProhibitShow)
            {
                return;
            }

            if (this.disconnectedTime == 0 || PhotonNetworkManager.Instance.IsConnectedAndReady)
            {
                this.disconnectedTime = 0;
            }
            else
            {
                if (!AppPlaceExtensions.IsNoDisconnect(AppManager.Flow.CurrentPlace))
                {
                    
                    if (Time.time - this.disconnectedTime > MIN_DISCONNECTED_TIME_UNTIL_SHOW)
                    {
                        Show();
                    }
                }                
            }
        }

        /// <summary>
        /// IsOutOfContext is updated before any early return, so it always tracks the pause flag
        /// even when purchase or prohibit handling skips the rest.
        /// </summary>
        void OnApplicationPause(bool isPaused)
		{
			Debug.LogFormat(" [{0}] OnApplicationPause ", System.DateTime.Now.Ticks);

			IsOutOfContext = isPaused;
			if (IsPurchase)
			{
				IsPurchase = isPaused;
				return;
			}

			if (IsProhibitShow)
            {
                return;
            }
            if (isPaused)
                this.GotOutOfContext();
            else
                this.GotBackToContext();
		}

		private bool forceHardResync;

		/// <summary>
		/// Records when the app left; GotBackToContext subtracts this to get the time spent away.
		/// </summary>
		public void GotOutOfContext()
        {
			Debug.LogFormat(" [{0}] Getting out of context while in {1} Time.realtimeSinceStartup={2} ", System.DateTime.Now.Ticks, AppManager.Flow.CurrentPlace, Time.realtimeSinceStartup);

			this.contextOutTime = DateTime.UtcNow;

            if (AppManager.Flow.IsInGame)
            {
		
                Match3Game match3Game = AppManager.Flow.Section.GetComponent<Match3Game>();
            }
        }

		/// <summary>
		/// Set in Awake; the static Show and Hide dereference it, so it must be set before they
		/// run.
		/// </summary>
		private static DisconnectionHandler Instance = null;

		
		/// <summary>
		/// Away for over 2 minutes counts as a new session. Server time is advanced by the time
		/// away, and the running match is either abandoned or has its timers adjusted. A user
		/// refresh is queued after 0.25 s, Facebook friends update after 20 minutes, and the
		/// current place decides any extra handling.
		/// </summary>
		public void GotBackToContext()
		{
			Debug.LogFormat(" [{0}] Getting back to context while in {1} ", System.DateTime.Now.Ticks, AppManager.Flow.CurrentPlace);

			this.isDebugClick = false;
			Debug.Log("==============================================");
			Debug.Log("Getting back to context after");
			Debug.Log("==============================================");
			// With no recorded pause the span is zero, so no new session, timer change or
			// server-time shift follows.
			TimeSpan timeSpentOut = this.contextOutTime == default(DateTime) ? TimeSpan.Zero : DateTime.UtcNow.Subtract(this.contextOutTime);
			bool isNewSession = false ||
			                    timeSpentOut.TotalMinutes > 2;
                                
			bool isPendingMessages = NotificationsManager.Instance.PendingMessages;
			// Moves the cached server clock forward by the seconds spent away, e.g. 90 s away adds
			// 90.
			MetaGameServerManager.Instance.ServerTime += timeSpentOut.TotalSeconds;
			Debug.Log("Time spent out of context " + (DateTime.UtcNow - this.contextOutTime).TotalMinutes);
			
            FBManager.OnBackToContext();
			
			if (AppManager.Flow.IsInGame)
            {
                if (isNewSession)
                {
                    Match3Game match3Game = AppManager.Flow.Section.GetComponent<Match3Game>();
                    // On a new session, non-tournament matches are stopped, pending "auto_refund"
                    // reward messages are dropped, and the app returns from the game; tournament
                    // matches are left running.
                    if (match3Game.gameData.MatchType != MatchType.Tournament)
                    {
                        Debug.Log("New session but still in game. Destroying it and going directly to home screen");
                        match3Game.StopCurrentGame(true);
                        MainUser.Instance.GetUserState().pendingServerMessages.RemoveAll((PendingServerMessage m) => { return m is PendingNotificationRewardMessage && (m as PendingNotificationRewardMessage).source == "auto_refund"; });
                        AppManager.Instance.ReturnFromGame();
                    }
                }
                    else if(view.GameBuilder.Effects != null 
                    && view.GameBuilder.Effects.Find("DisconnectedSign") != null 
                    && view.GameBuilder.Effects.Find("DisconnectedSign").GetComponent<InGameDisconnectSign>() != null)                  
					{
					// This branch only runs when GameBuilder.Effects holds a DisconnectedSign
					// object carrying an InGameDisconnectSign.
					InGameDisconnectSign disconnectSignView = view.GameBuilder.Effects.Find("DisconnectedSign").GetComponent<InGameDisconnectSign>();
					                      Debug.LogFormat("Disconnection overlay is active: {0}", disconnectSignView.IsActive);
						bool isDisconnectSignVisible = disconnectSignView.IsActive;
						Match3Game currentGame = AppManager.Flow.Section.GetComponent<Match3Game>();

                        // Time away is compared in milliseconds against gameMonitorMinTimeout, so
                        // that setting is read as milliseconds.
                        bool suspendTimer = timeSpentOut.TotalMilliseconds > controls.Configurations.general.gameMonitorMinTimeout;
                        if (currentGame != null && currentGame.game != null && currentGame.game.Logic !=null
                         && disconnectSignView != null)
                        {
                            // Marking connectivity Disconnected forces a reconnect. When it is the
                            // remote player's turn, forceHardResync makes OnConnectedToMaster
                            // rejoin with HardSync instead of MoveSync.
                            if (suspendTimer && !isNewSession && currentGame.game.Logic.IsActive)
                                /* we don't wish to simulate a disconnect for the very first disconnect to be as fast as possible. therefore we also check suspendTimer */
                            {
                                Debug.LogFormat("Setting photon connectivity state to disconnecte to trigger a reconnect - IsCurrentPlayerLocal {0}", currentGame.game.IsCurrentPlayerLocal);
                                if(!currentGame.game.IsCurrentPlayerLocal)
						            forceHardResync = true;                                
                                PhotonNetworkManager.Instance.ConnectivityStatus = ConnectivityStatus.Disconnected;                          		 
				            }
                            // Example with a 5000 ms timeout and 8000 ms away: if the sign is
                            // hidden, its timer moves by -3000, and if it is visible, by -8000. In
                            // both cases the turn timer gets 3 s added.
                            if(suspendTimer || isDisconnectSignVisible)
                            {							
					            float timerDelta = 0;
					            if(isDisconnectSignVisible)
                                {
						            timerDelta = -(float)timeSpentOut.TotalMilliseconds;
						
					            }
                                else
                                {
						            timerDelta = -(float)(timeSpentOut.TotalMilliseconds - controls.Configurations.general.gameMonitorMinTimeout);
						
					            }							
					            disconnectSignView.UpdateTimer(timerDelta);
                                // Only the time beyond the timeout is added to the turn timer, in
                                // seconds.
                                if(timeSpentOut.TotalMilliseconds >= controls.Configurations.general.gameMonitorMinTimeout)
                                {
					                currentGame.game.Logic.turnTimer.Add((float)Math.Max(timeSpentOut.TotalMilliseconds - 
					                controls.Configurations.general.gameMonitorMinTimeout, 0)/1000f);
                                }
					        }
                        }                       
				}
            }

            if (MetaGameServerManager.Instance != null && MainUser.Instance != null)
			{
				Debug.Log("OnApplicationPause resume2");
				// Killing by id leaves only one pending refresh if the app resumes several times
				// in quick succession.
				DOTween.Kill("user_refresh_call");
				Sequence s = DOTween.Sequence().AppendInterval(0.25f)
							.AppendCallback(()=>{
                            Debug.Log("Refresh user after context switch");
                            {
                                Singleton<MetaGameServerManager>.Instance.RefreshUserState(
                                r =>
                                {
                                            if (DisconnectionHandler.onReturnToContext != null)
                                            {
                                                DisconnectionHandler.onReturnToContext();
                                            }
                                });
                            }										
						}).SetId("user_refresh_call");

				if (timeSpentOut.TotalMinutes > 20)
				{
					FBManager.UpdateFacebookFriendsIfNeeded();
				}
            }	
			
			
			// In multiplayer at match end, clearing isRebuilding releases CheckHide's rebuilding
			// guard so the overlay can hide.
			if (!Onboarding.IsInSinglePlayer)
			{
				switch (AppManager.Flow.CurrentPlace)
				{
                    case services.AppPlace.PopupMatchMaking:
                    case AppPlace.PopupMatchMakingWaiting:
                    {
					}
					break;
				    case AppPlace.PopupMatchEnd:
                    {
                        Match3Game match3Game = AppManager.Flow.Section.GetComponent<Match3Game>();
                        if (match3Game != null)
                        {
                            match3Game.isRebuilding = false;
                        }
                    }
					break;
                    default:
                    {
                        Debug.LogFormat("Do nothing with return from context, (pending wheel:{0},newSession:{1} )",MainUser.IsPendingWheel,isNewSession);
                    }
                    break;

				}
			}
		}

        /// <summary>
        /// Set when Photon reports Disconnected; cleared by OnConnectedToMaster when it returns
        /// with no room id.
        /// </summary>
        public bool didPhotonDisconnect;

        /// <summary>
        /// Clears the outage timer, then rejoins based on place and room. In a game with no room
        /// id, the app leaves the game unless the match is a tournament. An open room seen from
        /// matchmaking or Home rejoins with RestartMatchmaking or HardSync. In a game with a room,
        /// it uses HardSync when forced and MoveSync otherwise. A closed room on the matchmaking
        /// popup restarts matchmaking.
        /// </summary>
        void OnConnectedToMaster(string roomId, bool isRoomOpen)
        {       
            disconnectedTime = 0;
            Debug.LogFormat("OnConnectedToMaster: RoomID:{0} CurrentPlace:{1} Onboarding:{2} isRoomOpen:{3}", roomId, AppManager.Flow.CurrentPlace.ToString(), Onboarding.IsInSinglePlayer.ToString(), isRoomOpen);
                       
            // Joining the tournament lobby happens before, and regardless of, every later branch.
            if (AppManager.Flow.Section.appPlace == AppPlace.Events)
            {
                PhotonNetworkManager.Instance.JoinTournamentLobby();
            }

            // Single-player with no room stops here, so none of the rejoin branches run.
            if (String.IsNullOrEmpty(roomId) && Onboarding.IsInSinglePlayer)
            {
                        return;
            }            

			if (!AppManager.Flow.IsInGame)
			{
				PhotonNetworkManager.Instance.PingServer = false;
			}                        

            // A closed room resets the reconnect popup on the Home section's ArenaSelectView,
            // whatever the current place.
            if (!isRoomOpen)
            {
                var arenaSelectView = AppManager.Flow.GetSection(AppPlace.Home).GetComponent<ArenaSelectView>();
                arenaSelectView.SetReconnectPopupState(false);
            }
			
			if (AppManager.Flow.IsInGame && String.IsNullOrEmpty(roomId))
			{
				Debug.Log("OnConnectedToMaster: client is on game screen but the game is over...so go back to main menu");
                Match3Game game = AppManager.Flow.Section.GetComponent<Match3Game>();
                if (game.gameData.MatchType != MatchType.Tournament)
                {
                    AppManager.Instance.ReturnFromGame();
                }
			}
			else if (roomId != null && isRoomOpen && 
				(
					AppManager.Flow.CurrentPlace == AppPlace.PopupMatchMaking 
					|| 
					AppManager.Flow.CurrentPlace == AppPlace.Home
				)
			)
			{
				// we are returning to the actual room in the matchmaking state OR the arena select state					
				
				var rejoinSettings = new RejoinSettings();
				
				if (AppManager.Flow.CurrentPlace == AppPlace.PopupMatchMaking)
				{
					rejoinSettings.rejoinType = RejoinType.RestartMatchmaking;
				}
				else if (AppManager.Flow.CurrentPlace == AppPlace.Home)
				{
					rejoinSettings.rejoinType = RejoinType.HardSync;
                    rejoinSettings.timestamp = Time.realtimeSinceStartup;
				}

				PhotonNetworkManager.Instance.RejoinRoom(roomId, null, rejoinSettings);

			}
			else if (AppManager.Flow.IsInGame && roomId != null)
			{
				var rejoinSettings = new RejoinSettings();
                Match3Game game = AppManager.Flow.Section.GetComponent<Match3Game>();

				// forceHardResync is consumed once, so the next rejoin goes back to MoveSync with
				// the player's last moves.
				if (forceHardResync)
				{
					rejoinSettings.rejoinType = RejoinType.HardSync;
                    rejoinSettings.timestamp = Time.realtimeSinceStartup;
					forceHardResync = false;
				}
				else
				{
                    rejoinSettings.rejoinType = RejoinType.MoveSync;
                    rejoinSettings.lastMoves = game.GetPlayerLastMoves();
                    rejoinSettings.timestamp = Time.realtimeSinceStartup;
                }
				PhotonNetworkManager.Instance.RejoinRoom(roomId, null, rejoinSettings);
			}
			else if (!isRoomOpen && AppManager.Flow.CurrentPlace == AppPlace.PopupMatchMaking)
			{
				Debug.Log("OnConnectedToMaster: client is on matchmaking popup...restart matchmaking automatically");
				MetaGameServerManager.Instance.ReportEvent("restart_matchmaking", new Dictionary<string, object>(){
					{"current_place", AppManager.Flow.CurrentPlace.ToString()}
				});
				
                ui.screens.MatchmakingInProgressPopup popup = AppManager.Flow.Popup.GetComponent<ui.screens.MatchmakingInProgressPopup>();
                popup.StartArena(popup.Ability,popup.arenaTrophiesConfig,popup.MatchType,popup.ModeId);
            }            

            if (didPhotonDisconnect && String.IsNullOrEmpty(roomId))
			{                
				didPhotonDisconnect = false;
                /* When the user has been disconnected for too long time and the room has been closed from the server side */
            }

        }
    }
}
