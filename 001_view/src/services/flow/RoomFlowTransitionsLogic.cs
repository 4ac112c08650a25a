/*
 * Reacts to app place changes and to multiplayer network events, deciding where the app navigates
 * next. The constructor subscribes to the flow manager's place-change event, and Destroy must be
 * called to remove that subscription. Room-ready, match-found, cancel and challenge events are
 * routed by the current place and the match type into handlers. These handlers open popups, play
 * matchmaking end sequences, start or rebuild the game, or leave the game server for the master
 * server. Many steps run on DOTween delayed calls or on one-shot network callbacks, so their
 * effects land after the handler returns.
 */
using System;
using DG.Tweening;
using controls;
using network;
using Match3Engine.Data;
using ui.screens;
using ui.notifications;
using UnityEngine;
using utils;

namespace services.flow
{
    class RoomFlowTransitionsLogic
    {
        /// <summary>
        /// Flow manager given at construction; some handlers read AppManager.Flow instead.
        /// </summary>
        RoomFlowManager flow;

        public RoomFlowTransitionsLogic(RoomFlowManager flow)
        {
            this.flow = flow;
            // Kept subscribed until Destroy, which removes this same handler.
            flow.PlaceChanged += OnPlaceChanged;
        }

        public void Destroy()
        {
            this.flow.PlaceChanged -= OnPlaceChanged;
        }

        //
        // Callbacks from FlowManager:
        //

        public void OnPlaceChanged(AppPlace newPlace, AppPlace oldPlace)
        {
            Debug.LogFormat("MOVED from {0} to {1}", oldPlace, newPlace);

            if (newPlace == AppPlace.Home)
            {
                // Waits 0.2s after reaching Home, then flushes buffered push notifications and
                // sets the notifications manager's Sleep to false.
                DOVirtual.DelayedCall(0.2f, () =>
                {
                    PushNotifications.FlushBuffer();
                    NotificationsManager.Instance.Sleep = false;
                });
            }

            CheckGameMenuSwitch(newPlace, oldPlace);
            CheckMusicChanges(newPlace, oldPlace);

            // Turns top bar auto update on or off on every place change, depending on the new
            // place.
            if (newPlace.IsAutoUpdateDisabled()) flow.topBar.DisableAutoUpdate();
            else flow.topBar.EnableAutoUpdate();
        }

        /// <summary>
        /// Checks popups before sections; Boot throws, and any other place returns null.
        /// </summary>
        public GameObject GoTo(AppPlace place)
        {
            GameObject toReturn = null;
            if (place.IsPopup())
            {
                var _popup = flow.GoToPopup(place);
                toReturn = _popup.gameObject;
            }
            else if (place.IsSection())
            {
                var _section = flow.GoToSection(place);
                toReturn = _section.gameObject;
            }
            else if (place == AppPlace.Boot)
            {
                throw new Exception(string.Format("{0} SHOULD NOT BE Accessed with GOTO !", place));
            }
            return toReturn;
        }

        //
        // Game events handlers (from NetworkCallbacks):
        //

        public void OnGameCanceled()
        {
            Debug.LogFormat("OnGameCanceled {0} {1}", AppManager.Flow.CurrentPlace.ToString(), AppManager.Flow.IsInGame);

            // From matchmaking, leaves the game server at once while the canceled animation plays,
            // and only goes Home when the animation completes.
            if (AppManager.Flow.CurrentPlace == AppPlace.PopupMatchMaking ||
               AppManager.Flow.CurrentPlace == AppPlace.PopupMatchMakingWaiting)
            {
                MainCameraController.Instance.ShowCanceledGame()
                    .OnComplete(() => {
                        AppManager.Flow.GoToPlace(AppPlace.Home);
                    });
                PhotonNetworkManager.Instance.MoveFromGameToMaster ();
            }
            else if(AppManager.Flow.IsInGame)
            {
                // In game, cancels the transition first, then returns from the game after the
                // canceled animation.
                AppManager.Instance.CancelGameTransition();
                MainCameraController.Instance.ShowCanceledGame()
                   .OnComplete(() => {
                       AppManager.Instance.ReturnFromGame();
                   });
            }
            else if(TournamentScreen.Instance.IsDisplayingTournamentTree())
            {
                // While the tournament tree is shown, only the game server is left, with no
                // navigation.
                PhotonNetworkManager.Instance.MoveFromGameToMaster();
            }
        }

        /// <summary>
        /// Relay of events is turned off first. The branches are tested in order, so crash recovery
        /// wins over a challenge, and a challenge wins over the place-based cases: a Challenge
        /// match arriving while the matchmaking popup is open goes to the challenge handler.
        /// </summary>
        public void OnRoomReady(Match3GameData gameData)
        {
            PhotonNetworkManager.RelayEvents = false;
            if (gameData.CrashRecoveryGameModel != null)
            {
                HandleCrashRecovery(gameData);
            }
            else if (gameData.MatchType == MatchType.Challenge)
            {
                HandleRoomReadyByChallenge(gameData);
            }
            else if (flow.CurrentPlace == AppPlace.PopupMatchMaking || 
                flow.CurrentPlace == AppPlace.PopupMatchMakingWaiting)
            {
                HandleRoomReadyFromSearchOpponent(gameData);
            }
            else if (flow.CurrentPlace == AppPlace.PopupMatchEnd)
            {
                HandleRoomReadyByRematch(gameData);
            }
            else if (flow.CurrentPlace == AppPlace.Events && PhotonNetworkManager.Instance.TournamentClientStatus == TournamentClientStatus.WaitingToJoin)
            {
                HandleRoomReadyByTournament(gameData);
            }
            else
            {
                Debug.Log(string.Format("WTF - Avoided 'OnRoomReady' event. current place - {0}", flow.CurrentPlace.ToString()));
                // An unmatched room is left, unless the app is already in Game.
                if (flow.CurrentPlace != AppPlace.Game)
                {
                    PhotonNetworkManager.Instance.MoveFromGameToMaster();
                }
            }
        }

        public void OnMatchFound()
        {
            if (flow.CurrentPlace == AppPlace.PopupMatchMaking || 
                flow.CurrentPlace == AppPlace.PopupMatchMakingWaiting)
            {
                // The cancel button is locked only if the open popup really is a matchmaking
                // popup.
                var _popup = flow.Popup.GetComponent<MatchmakingInProgressPopup>();
                if(_popup != null)
                {
                    _popup.LockCancelButton();
                }
            }
        }

        public void OnJoinError(string reason, short returnCode)
        {
        }
        
        /// <summary>
        /// When the connection is not ready, the challenge is kept in a one-shot state-change
        /// handler. That handler removes itself once the connection is ready, then re-enters this
        /// method so the readiness check runs again.
        /// </summary>
        public void OnChallengeEvent(ChallengeDetails challenge)
        {
            Debug.LogFormat("OnChallengeEvent {1} {0}", challenge.state, flow.CurrentPlace);

            if (PhotonNetworkManager.Instance.IsConnectedAndReady)
            {
                ProcessChallengeEvent(challenge);
            }
            else
            {
                Debug.LogWarning("Server isn't connected & ready. waiting for it connect again, then handle this challenge");
                // Declared null first so the lambda can refer to itself when unsubscribing.
                Action<ExitGames.Client.Photon.LoadBalancing.ClientState> OnPhotonStateChange = null;
                OnPhotonStateChange = (ExitGames.Client.Photon.LoadBalancing.ClientState newState) =>
                {
                    if (PhotonNetworkManager.Instance.IsConnectedAndReady)
                    {
                        PhotonNetworkManager.Instance.OnStateChangeAction -= OnPhotonStateChange;
                        OnChallengeEvent(challenge);
                    }
                };
                PhotonNetworkManager.Instance.OnStateChangeAction += OnPhotonStateChange;
            }
        }

        void ProcessChallengeEvent(ChallengeDetails challenge)
        {
            // In places that suppress notifications, a rejection with reason 0 while waiting goes
            // Home and shows the notification 1s later. Any other rejection is dropped, and every
            // other state is auto-rejected with a delayed notification.
            if (flow.CurrentPlace.IsNotificationSuppressed())
            {
                if(challenge.state == ChallengeState.Rejected && challenge.rejectionReason == 0 && flow.CurrentPlace == AppPlace.PopupMatchMakingWaiting) //if match was canceled at merge
                {
                    Debug.Log("GOT REJECTION");
                    flow.GoToPlace(AppPlace.Home);
                    DOVirtual.DelayedCall(1f, () =>
                    {
                        flow.ShowChallengeNotification(challenge);
                    });
                }
                else if(challenge.state != ChallengeState.Rejected) //dont flush rejection
                {
                    Debug.Log("nd calls  ");
                    DOVirtual.DelayedCall(1f, () =>
                    {
                        flow.ShowChallengeNotification(challenge);
                    });
                    PhotonNetworkManager.Instance.RejectChallenge(challenge);
                }
            }
            else //Show or Reject automatically
            {
                Debug.LogFormat("=========== Got challenge {0} ===============", challenge.state);

                // States other than these three are ignored.
                switch (challenge.state)
                {
                    case ChallengeState.Challenged:
                        flow.ShowChallengePopup(challenge);
                        break;
                    case ChallengeState.Rejected:
                        flow.ShowChallengeNotification(challenge);
                        break;
                    case ChallengeState.Accepted:
                        handleChallengeAccepted(challenge);
                        break;
                }
            }
        }

        private void handleChallengeAccepted(ChallengeDetails challengeDetails)
        {
            Debug.Log("handleChallengeAccepted");
            // Top bar interaction stays off until a booster ability is selected.
            AppManager.Flow.topBar.ToggleInteractivity(false);

            // Opens booster selection in challenge mode with the configured blocked boosters. On
            // selection it opens the waiting popup, starts the challenge with the friend's state
            // and joins the named room in the challenges lobby with the chosen ability.
            Action joinChallengerInRoom = () =>
            {
                var popup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupBoosterSelect).GetComponent<PopupBoosterSelect>();
                popup.Init(Configurations.general.challengePreventedBoosters);
                popup.SetToBoosterChallengeMode(string.Format("{0} accepted your challenge!", challengeDetails.friendName));
                popup.onAbilitySelect += (SpecialAbilityType selectedAbility) =>
                {
                    AppManager.Flow.topBar.ToggleInteractivity(true);
                    var _popup = this.flow.GoToPlace(AppPlace.PopupMatchMakingWaiting)
                                            .GetComponent<MatchmakingInProgressPopup>();
                    _popup.StartChallenge(challengeDetails.ToUserState(), true);

                    PhotonNetworkManager.Instance.JoinRoom(challengeDetails.roomName, MatchType.Challenge, null, ExitGames.Client.Photon.LoadBalancing.TypedLobby.ChallengesLobby, selectedAbility, false);
                };
            };

            // With an address, the master server is switched first, and a one-shot
            // connected-to-master callback joins the room once the switch completes; otherwise the
            // room is joined at once.
            if (challengeDetails.address != null)
            {
                Action<string, bool> masterConnectCallback = null;
                masterConnectCallback = (string roomName, bool isOpen) =>
                {
                    PhotonNetworkManager.onConnectedToMaster -= masterConnectCallback;
                    joinChallengerInRoom.Invoke();
                };

                PhotonNetworkManager.onConnectedToMaster += masterConnectCallback;
                PhotonNetworkManager.Instance.ChangeMasterServer(challengeDetails.address);
            }
            else
            {
                joinChallengerInRoom.Invoke();
            }
        }

        void HandleRoomReadyByChallenge(Match3GameData gameData)
        {
            Debug.Log("CreatedByDirectChallenge");

            // From the matchmaking popups the game starts only after the end sequence, and only if
            // the popup is waiting; from any other place it starts directly.
            if(flow.CurrentPlace == AppPlace.PopupMatchMaking || 
               flow.CurrentPlace == AppPlace.PopupMatchMakingWaiting)
            {
                var popup = flow.Popup.GetComponent<MatchmakingInProgressPopup>();
                if (popup.IsWaiting)
                {
                    popup.ShowEndSequenceAfterMatchFound(gameData,
                        () => { 
                            AppManager.Instance.StartGame(gameData);
                        });
                }
                else
                {
                    Debug.LogError("Avoided entering a challange");
                }
            }
            else
            {
                AppManager.Instance.StartGame(gameData);
            }
        }

        void HandleRoomReadyByTournament(Match3GameData gameData)
        {
            Debug.Log("HandleRoomReadyByTournament");
            // The hardware back button is allowed before a tournament game starts.
            AppManager.Instance.allowHardwareBackButton = true;
            AppManager.Instance.StartGame(gameData);
        }

        void HandleCrashRecovery(Match3GameData gameData)
        {
            // Recovery is ignored, and the game server left, unless the app is in game, at Home,
            // or in Events with a tournament ID set.
            if (AppManager.Flow.IsInGame == false && (
                AppManager.Flow.CurrentPlace != AppPlace.Events ||
                PhotonNetworkManager.Instance.TournamentID == null))
            {
                if (AppManager.Flow.CurrentPlace != AppPlace.Home)
                {
                    Debug.LogWarningFormat("HandleCrashRecovery while in {0}. Ignoring.", AppManager.Flow.CurrentPlace);
                    PhotonNetworkManager.Instance.MoveFromGameToMaster();
                    return;
                }
            }

            // Only PopupMatchMaking takes the search-opponent path here, not the waiting variant.
            if (AppManager.Flow.CurrentPlace == AppPlace.PopupMatchMaking)
            {
                HandleRoomReadyFromSearchOpponent(gameData);
            }
            else
            {
                // An existing game section is rebuilt in place; otherwise a new game is started.
                var _game = AppManager.Flow.Section.GetComponent<Match3Game>();
                if (_game != null)
                {
                    _game.RebuildGame(gameData);
                }
                else
                {
                    AppManager.Instance.StartGame(gameData);
                }
            }
        }

        void HandleRoomReadyFromSearchOpponent(Match3GameData gameData)
        {
            Debug.Log("Match Found");
            // Expects the current popup to be the matchmaking popup; the game starts from the
            // end-sequence callback.
            var popup = flow.Popup.GetComponent<MatchmakingInProgressPopup>();

            popup.ShowEndSequenceAfterMatchFound(gameData,
                () => { 
                    Debug.Log("HandleRoomReadyFromSearchOpponent CALLBACK");
                    AppManager.Instance.StartGame(gameData);
                });
        }

        void HandleRoomReadyByRematch(Match3GameData gameData)
        {
            Debug.Log("ReMatch");

            // After 2s the matchmaking popup opens on the opponent's state, and 1s later the end
            // sequence runs and starts the game. Both delays are tagged "DisableContext" so they
            // can be reached by that DOTween id.
            DOVirtual.DelayedCall(2f, () =>
            {
                var opponet = gameData.GetOtherPlayer(MainUser.Instance.GetUserState().userId);
                var popup = flow.GoToPlace(AppPlace.PopupMatchMaking).GetComponent<MatchmakingInProgressPopup>();
                popup.DarkenBackground();
                popup.StartChallenge(opponet.UserState, false);

                DOVirtual.DelayedCall(1f, () =>
                {
                    popup.ShowEndSequenceAfterMatchFound(gameData,
                    () => {
                        AppManager.Instance.StartGame(gameData);
                    });
                })
                .SetId<Tween>("DisableContext");
            })
            .SetId<Tween>("DisableContext");
        }

        //
        // Music and menu
        //

        public void CheckMusicChanges(AppPlace newPlace, AppPlace oldPlace)
        {
            // Switches to main menu music on entering a non-game section, unless it is already
            // playing.
            if (!newPlace.IsInGame() && newPlace.IsSection() && SoundsManager.GetMusicPlaying() != audio.Music.MUSIC_MAIN_MENU)
            {
                SoundsManager.PlayMusic(audio.Music.MUSIC_MAIN_MENU, 0.0f, 0.5f);
            }
        }

        /// <summary>
        /// Entering Game switches menus to game. Leaving game or matchmaking for one of the five
        /// listed menu places switches back. Other transitions, such as game to a popup, change
        /// nothing.
        /// </summary>
        public void CheckGameMenuSwitch(AppPlace newPlace, AppPlace oldPlace)
        {
            if (newPlace == AppPlace.Game)
            {
                flow.FromMenusToGame();
            }
            else if ((oldPlace.IsInGame() || oldPlace.IsInMatchMaking()) &&
                     (newPlace == AppPlace.MainMenu || 
                      newPlace == AppPlace.Home || 
                      newPlace == AppPlace.Events || 
                      newPlace == AppPlace.Teams || 
                      newPlace == AppPlace.Store))
            {
                flow.FromGameToMenus();
            }
        }
    }
}
