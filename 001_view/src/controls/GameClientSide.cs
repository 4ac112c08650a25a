/*
 * Runs the client side of a two-player match-3 match in Unity. Init builds a GameLogic and two
 * player controls from the room data and hooks the logic's events, the board view's input events
 * and the static Photon manager events. Each logic response is then played as a DOTween animation
 * whose end calls the response's onDoneCallback, so the engine only moves on once the view has
 * caught up. StartProcessing and EndProcessing bracket these animations and gate hints and input.
 * Update drives the turn timer, timeups, hints, deferred leaving and forced rebuilds. Networked
 * games start from OnGameReady, and each turn advances through the UI controller's
 * ReadyForTurnStart and AnimationDone events.
 */
#define ENABLE_DOTWEEN
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using DG.Tweening;
using Facebook.Unity;
using Fabric.Crashlytics;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using Match3Engine.SpecialAbilities;
using network;
using services;
// using services.Analytics;
// using UI;
using UnityEngine;
using onboarding;
using UnityEngine.Events;
using utils;
using Ability = Match3Engine.Ability;
using Configurations = controls.Configurations;
using Debug = UnityEngine.Debug;
using Logger = Match3Engine.Logger;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using SpecialAbility = Match3Engine.SpecialAbility;

namespace controls
{
    /// <summary>
    /// Awake publishes the instance through CurrentGame, and OnDestroy tears down every
    /// subscription it made, so only one live instance is expected per scene.
    /// </summary>
    public class GameClientSide : MonoBehaviour
    {
        /// <summary>
        /// Upper bound, in seconds, of the running-out warning window. Update uses the smaller of
        /// this and a third of the turn time: a 15 s turn warns for the last 5 s, and a 45 s turn
        /// for the last 10 s.
        /// </summary>
        private const float MAX_TIMER_BLINK_TIME = 10f;
        private const float SATURATION_RIGHT = 0.5f;
        private const float SATURATION_LEFT = 1f;
        private const bool SHOW_OPENING = true;

        /// <summary>
        /// Filled by MakePlayer: whichever control belongs to this device's user, or player 0 in
        /// bot games, is stored here and gets the left-hand view.
        /// </summary>
        public PlayerClientControl localPlayer;
        /// <summary>
        /// The other control, which gets the right-hand view: the network player in online matches
        /// or the AI bot in practice and training.
        /// </summary>
        public PlayerClientControl remotePlayer;

        /// <summary>
        /// Set by RequestLeaveGame and consumed by Update. The leave itself is deferred until
        /// PhotonNetworkManager.RelayEvents is true, and LeaveGame clears the flag.
        /// </summary>
        public bool requestLeave = false;

        /// <summary>
        /// Found by name under the effects root in GetNeededComponentsFromScene. Update hides it or
        /// refreshes its visibility every frame.
        /// </summary>
        private view.disconnectSign.InGameDisconnectSign disconnectionOverlay;

        private BoardAnalyzer analyzer;
        /// <summary>
        /// Index 0 is the blue player and index 1 the red player, in the same order handed to
        /// Logic.PreparePlayers. LocalPlayer, RemotePlayer and ShowGameEnd all index it directly,
        /// so it must hold exactly two entries.
        /// </summary>
        private readonly List<PlayerClientControl> players = new List<PlayerClientControl>();
        private bool listening;

        /// <summary>
        /// True when the left-side player's valid swap leaves exactly one move. It is cleared again
        /// at each move start.
        /// </summary>
        private bool isLeftPlayerPlayedSwap = false;

        private GameClientState state;
        /// <summary>
        /// Reference point for the idle clock read by GetIdleTimerPassedSeconds. It is reset on
        /// every swap attempt and by Update once the idle time passes the warning window.
        /// </summary>
        private DateTime lastActionTime = DateTime.Now;

        /// <summary>
        /// Holds the completion of the current destroy step between OnDestroyed and the board
        /// view's destroyedAndRefilled event. The delegate clears this field before calling the
        /// engine back, so a nested destroy can store its own.
        /// </summary>
        private Action destroyedDoneCallback;
        /// <summary>
        /// Invoked 2.5 s after the opening sequence finishes, if anyone subscribed.
        /// </summary>
        public Action onOpeningSequenceComplete;

        private PlayerUI leftPlayerView;
        private PlayerUI rightPlayerView;

        /// <summary>
        /// Raised once by EndGame with the final result, after FinalizeGame has run.
        /// </summary>
        public event UnityAction<GameResultModel> gameEnd;

        /// <summary>
        /// Set in Awake, so it always refers to the most recently awoken instance.
        /// </summary>
        public static GameClientSide CurrentGame { get; set; }


        // Properties
        public GameLogic Logic { get; private set; }

        public Match3GameData RoomGameData { get; set; }

        // The matches against the client's own bot
        public static bool IsBots(MatchType matchType)
        {
            // Training and Practice are the only match types played against a local AI. Many
            // branches below use this test to skip the network handshake, the sync checks and the
            // shared timeup.
            return matchType == MatchType.Training || matchType == MatchType.Practice;
        }

        public view.BoardView boardView { get; private set; }

        public view.player.TurnsView turnsView { get; private set; }

        public bool IsCurrentPlayerLocal
        {
            // An AI control counts as local because its turns are simulated on this device. Timer,
            // hint and input checks therefore treat bot turns like the user's own.
            get { return CurrentPlayer.Type == PlayerType.Local || CurrentPlayer.Type == PlayerType.AI; }
        }

        /// <summary>
        /// Indicating that the the logic is processing the board(string, drop, destroy, etc...),
        /// and this is a good time to modify it
        /// </summary>
        public bool IsProcessingBoard { get; private set; }

        public ArenaItemConfig ArenaConfig { get; private set; }

        public PlayerClientControl CurrentPlayer
        {
            // The engine's current player, cast to the client control. The result is null when the
            // logic holds a control of another type.
            get { return Logic.CurrentPlayer as PlayerClientControl; }
        }

        public PlayerClientControl CurrentOpponent
        {
            get { return Logic.CurrentOpponent as PlayerClientControl; }
        }

        public PlayerClientControl LocalPlayer
        {
            // Only players[0] is tested: if it is not the Local type, players[1] is returned
            // whatever its type.
            get { return players[0].Type == PlayerType.Local ? players[0] : players[1]; }
        }

        public PlayerClientControl RemotePlayer
        {
            // In bot games neither control is a PlayerNetworkControl, so players[1], the bot, is
            // returned.
            get { return (players[0] is PlayerNetworkControl) ? players[0] : players[1]; }
        }

        public GameClientState State
        {
            get { return state; }
            // Every state change also flips PhotonNetworkManager.RelayEvents. Only the four
            // idle/waiting states turn relaying on; every processing, animating or turn-start
            // state turns it off. Update's deferred leave waits on the same flag.
            private set
            {
                Debug.LogFormat("Changing State [old:{0}, new:{1}]", state, value);
                state = value;
                switch (state)
                {
                    case GameClientState.WaitingEndGame:
                    case GameClientState.ConcedeGame:
                    case GameClientState.WaitingStartMove:
                    case GameClientState.WaitingPlayerInput:
                        PhotonNetworkManager.RelayEvents = true;
                        break;
                    default:
                        PhotonNetworkManager.RelayEvents = false;
                        break;
                }
            }
        }

        private bool IsFastHand
        {
            // fastHandTimeThreshold is in milliseconds and RemainingTime is in seconds. For
            // example, a threshold of 3000 makes this true once fewer than 3 s remain, and swaps
            // are then animated in fast mode.
            get { return Logic.RemainingTime < Configurations.general.fastHandTimeThreshold / 1000f; }
        }


        private void Awake()
        {
            // Set before anything else so RelayEvents starts off while the scene is still being
            // wired.
            State = GameClientState.Init;

            CurrentGame = this;
            GetNeededComponentsFromScene();
        }

        /// <summary>
        /// Marks the instance destroyed, ends each player, drops the static Photon subscriptions
        /// and the logic subscriptions (DisconnectFromLogic also nulls Logic), and finally kills
        /// every tween tagged "game_client_sequences", such as the game-end timeline and the
        /// move-praise delays.
        /// </summary>
        private void OnDestroy()
        {
        	Debug.Log("Game client destroyed");
        	isDestroyed = true;
            foreach (var player in players)
            {
                player.EndGame();
            }
            UnregisterFromPhotonControllerEvents();
            DisconnectFromLogic();
            DOTween.Kill("game_client_sequences");
        }

        private Material grayMaterial;
        private bool isTimerActive = false;
        private float timeStartDestroy = 0;
        /// <summary>
        /// Set when the last destroy step of a move starts. OnBoardDestroyAndRefilled uses it to
        /// reset timeStartDestroy and calm the board once that last refill lands.
        /// </summary>
        private bool isFinishedDestruction;
        /// <summary>
        /// Sum of destroy scores within one move, used to pick the praise effect. Reset to 0 at
        /// each move start and set to int.MinValue once an effect has been queued, so later
        /// cascades in the same move stay negative and cannot queue a second one.
        /// </summary>
        private int accumulatedMoveScore;
        /// <summary>
        /// Incremented before every destroy response and never reset in this class. Each destroy
        /// step therefore gets a distinct chain index for the score animation.
        /// </summary>
        private int destroyChainIndex;
        /// <summary>
        /// Counts EndRound completions across the whole game. A round's close-out runs when the
        /// count is a multiple of players.Count: after 2, 4, 6 and so on.
        /// </summary>
        private int playerViewEndRoundCompleteCount = 0;
        private bool endRoundComplete;

        private float lastViewChangingAction = 0;

        private bool isPaused;
        private bool isLocalTimeup;
        private bool isRemoteTimeup;
        private bool isShownGameEnd;
        private GameModel lastVerificationEngineState;

        /// <summary>
        /// Time.time after which ShowHintIfNeeded may show the next hint. RescheduleHint pushes it
        /// forward on moves, turns and pauses.
        /// </summary>
        private float hintScheduledTime = 0;
        private bool firstHintShown = false;

        /// <summary>
        /// Kept from OnTurnStart because the turn only really begins later:
        /// ReadyForTurnStartHandler and OnVerify read its player, and AnimationDoneHandler calls
        /// its onDoneCallback.
        /// </summary>
        private StartTurnResponse startTurnResponse;

        private GameObject showLogo;
        /// <summary>
        /// Pending restore of the previous flying text after an invalid click. It is killed and
        /// replaced when another invalid click arrives within 2 s.
        /// </summary>
        private Tween pickApieceDelayTween;
        private float refillCount;
        private float avgTotalTime;
        private bool isDestroyed;

        private void Update()
        {
            // Nothing runs until CreateGameLogic has set Logic, and nothing runs after
            // DisconnectFromLogic clears it.
            if (Logic == null)
            {
                return;
            }

            // Server pinging stays on for the whole match and stops only once the end of the game
            // is being awaited or reached.
            PhotonNetworkManager.Instance.PingServer = State != GameClientState.WaitingEndGame
                                                       && State != GameClientState.EndGame;

            if (Input.GetKeyDown(KeyCode.I))
            {
                SetGameClientLocked(true);
            }

            if (Input.GetKeyDown(KeyCode.U))
            {
                SetGameClientLocked(false);
            }
            

            // The disconnect overlay is forced hidden during init, concession and the end
            // sequence, so a late connectivity update cannot show it over the result screen.
            if (State == GameClientState.ConcedeGame
                || State == GameClientState.EndGame
                || State == GameClientState.Init
                || State == GameClientState.EndingGame)
            {
                disconnectionOverlay.Hide();
            }
            else
            {
                disconnectionOverlay.UpdateVisibility(IsCurrentPlayerLocal);
            }

            ShowHintIfNeeded();

            //NOTE: we wait for the relay events to be true - to prevent leaving the game
            // while we process the photon OnLeftRoom event.
            if (requestLeave && PhotonNetworkManager.RelayEvents)
            {
                // Runs only when relaying is on, which the State setter allows only in the waiting
                // and ending states.
                LeaveGame();
            }
            
            // Rebuilds the client from the server state when the board view has flagged an engine
            // mismatch. This happens only outside an ongoing rebuild, with the config switch on
            // and the game active. The flag is cleared first so one mismatch triggers a single
            // sync.
            if (
                AppManager.Instance.activeGame != null 
                && !AppManager.Instance.activeGame.isRebuilding 
                && boardView != null 
                && boardView.forceViewRebuild
                && Configurations.general.forceBoardRebuildOnEngineMismatch
                && Logic.IsActive)
            {
                Debug.Log("Forcing client rebuild");
                boardView.forceViewRebuild = false;
                PhotonNetworkManager.Instance.SyncGameState(true);
                MetaGameServerManager.Instance.ReportEvent("client_force_rebuild");
            }
            
            // During onboarding with timeups disabled, the timer is not driven on the local side
            // of bot games.
            var isOnboardingInstantTimeup = services.Onboarding.DisabledTimeup && IsCurrentPlayerLocal && IsBots(RoomGameData.MatchType);

            if (isTimerActive && !isOnboardingInstantTimeup)
            {
                // Only the left, local-side player gets the grace seconds cut from the bar.
                // Example: a 20 s turn, 2 s grace and 11 s left give (11-2)/(20-2) = 0.5; with 1 s
                // left the value is clamped to 0 instead of -0.06.
                var grace = CurrentPlayer.View.isLeft ? Configurations.logic.timerGrace : 0;
                var activeTimeInPercent = Mathf.Max(0, (Logic.RemainingTime - grace) / (Logic.gameRules.timePerTurn - grace));

                // With no moves left in the turn, the timer shows no time-up effect.
                GameUI.Elements.Timer.DisableTimeUpEffect = Logic.Moves == 0;
                GameUI.Elements.Timer.SetTimer(activeTimeInPercent, Logic.RemainingTime);
                // Timeup is raised only when the clock reads exactly 0 and no pause or board
                // animation is running. Bot games time out directly here. Online, only the left
                // player's clock is acted on, and only while relaying, so the right player's
                // timeup arrives through OnRemoteTimeup.
                if (!isPaused && !IsProcessingBoard && Logic.RemainingTime == 0 && !services.Onboarding.DisabledTimeup)
                {
                    if (IsBots(RoomGameData.MatchType))
                    {
                        OnTimeUp(false, Logic.Turns);
                    }
                    else if (CurrentPlayer.View.isLeft && PhotonNetworkManager.RelayEvents)
                    {
                        LocalTimeup();
                    }
                }

                if (CurrentPlayer.View.isLeft)
                {
                    // Warning window: the smaller of 10 s and a third of the turn. Example: 24 s
                    // per turn gives 8 s.
                    float mtime = Mathf.Min(MAX_TIMER_BLINK_TIME, Logic.gameRules.timePerTurn/3);
                    // The running-out sound is started once per warning window.
                    // PlaySoundIfNotPlaying prevents restarting it every frame.
                    if (!isLocalTimeup && Logic.RemainingTime < mtime)
                    {
                        if (State != GameClientState.ConcedeGame)
                        {
                            SoundsManager.PlaySoundIfNotPlaying(SFX.SFX_TIME_RUNNING_OUT);
                        }
                    }
                    else if (GetIdleTimerPassedSeconds() > mtime && Onboarding.IsPhaseDone(OnboardingPhase.Opening))
                    {
                        ResetIdleTimer();
                    }
                }
            }
        }

        /// <summary>
        /// All of these must hold for a hint: the turn timer is running, hints are enabled, it is
        /// the user's own (not the AI's) turn, the scheduled time has passed, the board is visible
        /// and idle, and the special ability energy is not full.
        /// </summary>
        private void ShowHintIfNeeded()
        {
            if (isTimerActive 
                && Logic.gameRules.hintsEnabled 
                && CurrentPlayer.Type == PlayerType.Local
                && Time.time > hintScheduledTime 
                && !services.Onboarding.IS_BOARD_HIDDEN 
                && !IsProcessingBoard
                && !Logic.CurrentPlayer.IsSpecialAbilityEnergyFull)
            {
                var hintPlayerMove = ((PlayerLocalControl)CurrentPlayer).GetHintMove();
                // A swap is symmetric, so the hint is matched against the engine's possible moves
                // with a and b in either order.
                var possibleMove = Logic.currentPossibleMoves.Find(move =>
                      (move.a == hintPlayerMove.a && move.b == hintPlayerMove.b) ||       
                      (move.a == hintPlayerMove.b && move.b == hintPlayerMove.a)
                );
                var sequence = boardView.ShowHint(possibleMove);
                // The next hint waits for the configured gap plus the length of this hint's
                // animation. Example: a 5 s gap and a 1.2 s animation give 6.2 s.
                hintScheduledTime = Time.time + Logic.gameRules.hintIntervalBetweenHints + sequence.Duration();
                firstHintShown = true;
            }
        }

        /// <summary>
        /// Pushes the next hint into the future. During onboarding, before any hint has been shown,
        /// the first one comes after 1 s; otherwise the first-hint interval applies. Nothing
        /// changes when hints are disabled.
        /// </summary>
        private void RescheduleHint()
        {
            if (Logic.gameRules.hintsEnabled)
            {
                if (!firstHintShown && !GameUI.Onboarding.IsDone)
                {
                    hintScheduledTime = Time.time + 1;
                }
                else
                {
                    hintScheduledTime = Time.time + Logic.gameRules.hintIntervalToFirstHint;
                }
            }
        }

        /// <summary>
        /// Stops listening to Photon and ends each player. EndGame calls it before raising gameEnd.
        /// </summary>
        public void FinalizeGame()
        {
            UnregisterFromPhotonControllerEvents();
            foreach (var player in players)
            {
                player.EndGame();
            }
        }

        /// <summary>
        /// Also delays the next hint so one does not pop up right after resuming.
        /// </summary>
        public void TogglePause(bool val)
        {
            Debug.LogWarning("Toggleing pause " + val + "," + RoomGameData.IsTutorial);

            isPaused = val;
            RescheduleHint();
            Logic.TogglePause(val);
        }

        /// <summary>
        /// Scene objects are looked up by child names ("View", "Turns", "DisconnectedSign"), so
        /// renaming them in the scene breaks this lookup. The gem material is loaded from
        /// Resources.
        /// </summary>
        private void GetNeededComponentsFromScene()
        {
            boardView = view.GameBuilder.GameBoard.Find("View").GetComponent<view.BoardView>();
            boardView.gameObject.SetActive(true);
            turnsView = view.GameBuilder.GameBoard.Find("Turns").GetComponent<view.player.TurnsView>();
            leftPlayerView = GameUI.PlayerLeft;
            rightPlayerView = GameUI.PlayerRight;
            grayMaterial = Resources.Load<Material>("materials/core/GemMaterial");
            disconnectionOverlay = view.GameBuilder.Effects.Find("DisconnectedSign").GetComponent<view.disconnectSign.InGameDisconnectSign>();
            disconnectionOverlay.Initialize();
        }
        
        /// <summary>
        /// Disposes the engine when one exists. This parameterless method shares its name with
        /// UnityEngine.Object.Destroy, but calls with arguments below still resolve to the Unity
        /// method.
        /// </summary>
        public void Destroy()
        {
            if( Logic != null )
            {
				Logic.Dispose();
            }
        }

        /// <summary>
        /// Entry point after Awake. The logic is created before InitView because the view reads
        /// Logic.Board and the current player. A rebuild's restore callback runs only after the
        /// view and the Photon handlers exist.
        /// </summary>
        public void Init(Match3GameData gameData, GameModel gameModel = null)
        {
            // Colors are reset here, and CreateGameLogic may then swap them for the local user.
            GameColors.Init();

            RoomGameData = gameData;

            Debug.LogFormat("PLAYER 0 IS {0} PLAYER 1 IS {1}", RoomGameData.Players[0].UserState.userName, RoomGameData.Players[1].UserState.userName);

            var arenaConfig = RoomGameData.ShowSettings;
            // The arena id "test" switches to a locally built arena, and CreateMockArenaConfig
            // also edits the shared logic config.
            if (arenaConfig.id == "test")
                arenaConfig = CreateMockArenaConfig();
            
            // For a fresh game this returns null, so it is only invoked on the rebuild path.
            var createLogicFunction = CreateGameLogic(gameModel, arenaConfig);

            var isRebuild = gameModel != null;

            InitView(isRebuild, arenaConfig);

            RegisterToPhotonControlEvents();

            if (isRebuild)
            {
                // The Rebuilding state keeps RelayEvents off while the engine replays the saved
                // model.
                State = GameClientState.Rebuilding;
                createLogicFunction();
              	Debug.LogFormat("Rebuild {0}", Logic.CurrentGameState);
              }
            else
            {
                // A fresh game clears the per-turn activation record of the TapTime ability.
                view.abilities.TapTimeEffect.ResetActivatedTimeByTurn();
            }

            // Turn starts continue through these UI controller events: OnTurnStart starts the
            // round or switch-turn animation, the controller raises ReadyForTurnStart and later
            // AnimationDone.
            GameUI.Controller.ReadyForTurnStart += ReadyForTurnStartHandler;
            GameUI.Controller.AnimationDone += AnimationDoneHandler;
        }

        /// <summary>
        /// Plays the special ability activation and hands control back to the engine through
        /// callback. Abilities that need a target piece or a swap leave processing and wait for
        /// input; the others stay in processing until their use response arrives.
        /// </summary>
        public void SetSpecialAbilityOverlay(SpecialAbility ability, Action callback)
        {
            Debug.LogFormat("SetSpecialAbilityOverlay");

            //NOTE: We are using the wrong "CurrentPlayer" from the logic. The current player there is the player that has to act.
            // In case of ability use, we play the ability that the other player can play or is in the middle of playing.
            if (CurrentPlayer.Type == PlayerType.Local)
            {
                //NOTE: thats the sign of am overlay i need to draw
                switch (ability.Type)
                {
                    //NOTE: Marked as target
                    case SpecialAbilityType.ClearTile:
                    // ClearTile falls through and shows the same prompt as Painter.
                    case SpecialAbilityType.Painter:
                        view.effects.OnScreenEffects.ShowFlyingText("Pick a color");
                        break;
                    case SpecialAbilityType.FreezeTimeForOpponent:
                    case SpecialAbilityType.FreezeTimeForSelf:
                    case SpecialAbilityType.MakeMove:
                        view.effects.OnScreenEffects.ShowFlyingText("Pick a piece");
                        break;
                    case SpecialAbilityType.AutoMatcher:
                        {
                            view.effects.OnScreenEffects.ShowFlyingText("Make a move", 2, 0);
                            break;
                        }
                }
            }

            // Input is blocked while the activation animation plays.
            StartProcessing();
            boardView.ShowAbilityActivate(CurrentPlayer.View, CurrentOpponent.View, ability, () =>
            {
                CurrentPlayer.View.SetScoreTabCloseDelayLong();
                CurrentPlayer.View.SetBoosterState(BoosterState.ActivateButtonPressed);
                if (ability.IsRequiredPosition() || ability.IsRequiredSwap())
                {
                    EndProcessing();
                    WaitForPlayerInput();
                }
                else
                {
                    // Runs when the ability needs no target. Processing is normally still on here,
                    // so this only logs and keeps input blocked.
                    StartProcessing();
                }
                
                Debug.Log("boardView.ShowAbilityActivate callback");
                callback();
            });
        }

        /// <summary>
        /// Same flow as SetSpecialAbilityOverlay for board abilities (the helper buttons), but only
        /// a required position decides whether input is reopened after the activation animation.
        /// </summary>
        public void SetBoardAbilityOverlay(BoardAbility ability, Action callback)
        {
            Debug.LogFormat("SetBoardAbilityOverlay {0}",ability.IsRequiredPosition());

            //NOTE: We are using the wrong "CurrentPlayer" from the logic. The current player there is the player that has to act.
            // In case of ability use, we play the ability that the other player can play or is in the middle of playing.
            if (CurrentPlayer.Type == PlayerType.Local)
            {
                //NOTE: thats the sign of am overlay i need to draw
                Debug.LogFormat("SetBoardAbilityOverlay LOCAL {0}",ability.Type );
                switch (ability.Type)
                {
                    //NOTE: Marked as target
                    case BoardAbilityType.Hammer:
                        view.effects.OnScreenEffects.ShowFlyingText("Pick a piece");
                        break;
                    case BoardAbilityType.Teleport:
                        view.effects.OnScreenEffects.ShowFlyingText("Pick two pieces to switch");
                        break;
                }
            }
            StartProcessing();
            boardView.ShowBoardAbilityActivate(CurrentPlayer.View, CurrentOpponent.View, ability, () =>
            {
                if (ability.IsRequiredPosition())
                {
                    EndProcessing();
                    WaitForPlayerInput();
                }
                else
                {
                    StartProcessing();
                }
                callback();
            });
        }

        /// <summary>
        /// Pauses the engine and drops every Photon handler, then re-adds only the game-end handler
        /// so the server's final result still reaches OnRemoteGameEnd.
        /// </summary>
        public void UserLeaveGame()
        {
            Logic.TogglePause(true);
            UnregisterFromPhotonControllerEvents();
            PhotonNetworkManager.onGameEnd += OnRemoteGameEnd;
        }

        /// <summary>
        /// Builds the engine from the room seed and arena, creates both player controls and returns
        /// the restore callback from Logic.Rebuild, or null when gameModel is null.
        /// </summary>
        public Action CreateGameLogic(GameModel gameModel, ArenaItemConfig arena)
        {
            Action rebuildCallback = null;

            Debug.LogFormat("SHOW ID IS {0}", RoomGameData.ShowSettings.id);
            ArenaConfig = arena;
            Logic = new GameLogic(RoomGameData.Seed);
            Logic.PrepareGame(arena);

            // Player 0 is never an AI (level -1). Player 1 becomes a bot in bot games: level 0.5
            // in the tutorial, 1 otherwise, in which case the practice skin is also set.
            var playerOneAIlevel = -1f;
            var playerOneAIType = AnalyzerType.Control;

            if (IsBots(RoomGameData.MatchType))
            {
                if (RoomGameData.IsTutorial)
                {
                    playerOneAIlevel = 0.5f;
                    playerOneAIType = AnalyzerType.Control;
                }
                else
                {
                    playerOneAIlevel = 1f;
                    playerOneAIType = AnalyzerType.Control;
                    MainUser.Instance.practiceState.skinId = "koala-80s";
                }
            }
            players.Add(MakePlayer(0, "Blue", SlotColor.Blue,
                -1f, AnalyzerType.Control, RoomGameData.Players[0].UserState.spawnBonus));
            players.Add(MakePlayer(1, "Red", SlotColor.Red,
                playerOneAIlevel, playerOneAIType, RoomGameData.Players[1].UserState.spawnBonus));

            // In online matches where this user is not player 0, the two slot colors are swapped
            // in GameColors.
            if (!IsBots(RoomGameData.MatchType) && RoomGameData.GetPlayer(0).UserState.userId != MainUser.Instance.GetUserState().userId)
            {
                GameColors.Replace(players[0].SlotType, players[1].SlotType);
            }
                
            // Engine events are subscribed before the players are handed to the logic and before
            // any rebuild replays the model.
            ConnectToLogic();
            Logic.PreparePlayers(players.Cast<PlayerControl>().ToList());

            if (gameModel != null)
            {
                // On rebuild, both controls first take their saved state, and then the engine
                // restores the board and turn.
                players[0].Reset(gameModel.playerOne);
                players[1].Reset(gameModel.playerTwo);
                rebuildCallback = Logic.Rebuild(gameModel);
            }
            return rebuildCallback;
        }

        public void StartNewGame()
        {
            State = GameClientState.StartGame;
			Logic.StartGame(true);
		}

		/// <summary>
		/// Network player controls hook their own Photon events, then this instance subscribes to
		/// the static manager events. The static events keep a reference to this object until
		/// UnregisterFromPhotonControllerEvents removes it.
		/// </summary>
		public void RegisterToPhotonControlEvents()
        {
            foreach (PlayerClientControl player in players)
            {
                if (player is PlayerNetworkControl)
                {
                    (player as PlayerNetworkControl)?.RegisterToPhotonEvents();
                }
            }
            Debug.Log("GameClientSide.RegisterToPhotonControlEvents");
            
			PhotonNetworkManager.onGameReady += OnGameReady;
            PhotonNetworkManager.onGameEnd += OnRemoteGameEnd;
            PhotonNetworkManager.onTimeup += OnRemoteTimeup;
            PhotonNetworkManager.onVerify += OnVerify;
			PhotonNetworkManager.onTurnReady += OnTurnReady;
            PhotonNetworkManager.onFastForward += OnFastForward;
            PhotonNetworkManager.onConnectivityUpdate += onConnectivityUpdate;
        }

        /// <summary>
        /// Removing a handler that is not subscribed is a no-op, so this is harmless after
        /// OnGameReady has already removed itself or after UserLeaveGame.
        /// </summary>
        private void UnregisterFromPhotonControllerEvents()
        {
            Debug.Log("GameClientSide.UnregisterFromPhotonControllerEvents");
            
			PhotonNetworkManager.onGameReady -= OnGameReady;
			PhotonNetworkManager.onGameEnd -= OnRemoteGameEnd;
			PhotonNetworkManager.onTurnReady -= OnTurnReady;
			PhotonNetworkManager.onTimeup -= OnRemoteTimeup;
            PhotonNetworkManager.onVerify -= OnVerify;
            PhotonNetworkManager.onFastForward -= OnFastForward;
            PhotonNetworkManager.onConnectivityUpdate -= onConnectivityUpdate;
		}

        /// <summary>
        /// Each engine event is mapped to the handler that animates it and calls the response's
        /// completion.
        /// </summary>
        private void ConnectToLogic()
        {
            Logic.onPlayerSwappedValid += OnPlayerSwappedValid;
            Logic.onPlayerSwappedInvalid += OnPlayerSwappedInvalid;
            Logic.onPlayerClickedInvalid += OnPlayerClickedInvalid;
            Logic.onAutoMatchPerformed += OnAutoMatchPerformed;
            Logic.onTurnEnd += OnTurnEnd;
            Logic.onTurnStart += OnTurnStart;
            Logic.onAbilityPassive += OnAbilityPassive;
            Logic.onDestroyed += OnDestroyed;
            Logic.onConvertion += OnConverted;
            Logic.onCellsConvertion += OnCellsConverted;
            Logic.onShuffleBoard += OnShuffleBoard;

            Logic.onPlayerMoveStart += OnPlayerMoveStart;
            Logic.onPlayerMoveEnd += OnPlayerMoveEnd;

            Logic.onPlayerAbilityActivate += OnPlayerAbilityActivate;
            Logic.onPlayerBoardAbilityActivate += OnPlayerBoardAbilityActivate;
            Logic.onPlayerAbilityDeactivate += OnPlayerAbilityDeactivate;
            Logic.onPlayerAbilityUse += OnPlayerAbilityUse;
            Logic.onPlayerBoardAbilityUse += OnPlayerBoardAbilityUse;
            Logic.onBoardEvent += OnBoardEvent;
            Logic.onGameEnd += OnLocalGameEnd;
            //NOTE: By passing the timup only when the player has complete the two turn sequence - we make sure the timeup is shared
            // between both players.
            if (!IsBots(RoomGameData.MatchType))
            {
                Logic.onPostTimeup += ShowTimeUpSequence;
            }
        }

        /// <summary>
        /// Mirrors ConnectToLogic with some conditions. onGameEnd is removed only in bot games, and
        /// onTurnEnd stays subscribed while the game waits for its end. Logic is then cleared, so
        /// Update stops at its first check.
        /// </summary>
        private void DisconnectFromLogic()
        {
            Logic.onPlayerSwappedValid -= OnPlayerSwappedValid;
            Logic.onPlayerSwappedInvalid -= OnPlayerSwappedInvalid;
            Logic.onPlayerClickedInvalid -= OnPlayerClickedInvalid;
            Logic.onAutoMatchPerformed -= OnAutoMatchPerformed;
            Logic.onTurnStart -= OnTurnStart;
            Logic.onAbilityPassive -= OnAbilityPassive;
            Logic.onDestroyed -= OnDestroyed;
            Logic.onConvertion -= OnConverted;
            Logic.onCellsConvertion -= OnCellsConverted;
            Logic.onShuffleBoard -= OnShuffleBoard;

            Logic.onPlayerMoveStart -= OnPlayerMoveStart;
            Logic.onPlayerMoveEnd -= OnPlayerMoveEnd;

            Logic.onPlayerAbilityActivate -= OnPlayerAbilityActivate;
            Logic.onPlayerBoardAbilityActivate -= OnPlayerBoardAbilityActivate;
            Logic.onPlayerAbilityDeactivate -= OnPlayerAbilityDeactivate;
            Logic.onPlayerAbilityUse -= OnPlayerAbilityUse;
            Logic.onPlayerBoardAbilityUse -= OnPlayerBoardAbilityUse;
            Logic.onBoardEvent -= OnBoardEvent;
            
            if (IsBots(RoomGameData.MatchType))
            {
                Logic.onGameEnd -= OnLocalGameEnd;
            }
            if (!IsBots(RoomGameData.MatchType))
            {
                Logic.onPostTimeup -= ShowTimeUpSequence;
            }
      
            if (State != GameClientState.WaitingEndGame)
            {
                Logic.onTurnEnd -= OnTurnEnd;
            }

            Logic = null;
        }

        /// <summary>
        /// Sent by the server once both sides are ready. The handler unsubscribes itself so the
        /// game starts only once, copies the coin balances into the room data, and updates the
        /// stored user state for the entry that matches this user. coinBalances is read by the same
        /// index as RoomGameData.Players.
        /// </summary>
        private void OnGameReady(int[] coinBalances, int[] maxBetOffers)
        {
			Debug.Log("onGameReady");

			if (LocalPlayer.ability != null && RemotePlayer.ability != null)
			{
			    Debug.LogFormat("Local player ability {0}, Remote player ability {1}", LocalPlayer.ability.Type, RemotePlayer.ability.Type);
			}

			PhotonNetworkManager.onGameReady -= OnGameReady;

            for (var i = 0; i < RoomGameData.Players.Count; i++)
            {
                Debug.LogFormat("[{2}] Updated coin balance to {0} was {1}", 
                    coinBalances[i],
                    RoomGameData.Players[i].UserState.coinBalance,
                    RoomGameData.Players[i].UserState.userName);
                RoomGameData.Players[i].UserState.coinBalance = coinBalances[i];
                
                var userState = MainUser.Instance.GetUserState();
                if (RoomGameData.Players[i].UserState.userId == userState.userId)
                {
                    userState.coinBalance = coinBalances[i];
                    MainUser.Instance.SetUserState(userState);
                }
            }
            StartNewGame();
		}

		/// <summary>
		/// Sets up the board and both player panels from the freshly created logic, subscribes to
		/// board input, and applies focus, move counters, timer side and saturation for a fresh
		/// start or a rebuild.
		/// </summary>
		private void InitView(bool isRebuild, ArenaItemConfig arenaConfig)
		{
		    view.GameBuilder.EmotesPopup.GetComponent<view.EmotesPanelController>().EmoteSelected += OnEmoteSelected;
            
		    // The board is turned toward the side of the player whose turn it is.
		    boardView.TogglePlayerSide(CurrentPlayer.View.isLeft);
			boardView.PopulateBoard(Logic.Board, arenaConfig, isRebuild);
			boardView.PopulatePlayerGui(localPlayer.View, remotePlayer.View);

			boardView.destroyedComplete += OnBoardDestroyedComplete;
			boardView.playerSwapped += OnBoardPlayerSwapped;
			boardView.playerClicked += OnBoardPlayerClicked;
			boardView.destroyedAndRefilled += OnBoardDestroyAndRefilled;
			boardView.displayedExtraMove += OnBoardDisplayedExtraMove;
            boardView.moveAttemptedOnOpponentTurn += OnMoveAttemptedOnOpponentTurn;

			// The "academy-room" arena hides the helper (board ability) buttons on both panels.
			if (arenaConfig.id == "academy-room")
			{
				localPlayer.View.HideHelperButtons();
				remotePlayer.View.HideHelperButtons();
			}

			UpdateUI();

		    if (Logic.IsActive)
		    {
		        foreach (PlayerClientControl player in players)
                {
                    // Only a rebuild restores focus on the current player; a fresh game starts
                    // with both panels unfocused.
                    bool focused = Logic.CurrentPlayer.Index == player.Index;
                    player.View.SetFocus(isRebuild ? focused : false);

                    if (isRebuild)
                    {
                        // On rebuild, the acting player shows the engine's remaining moves. The
                        // waiting player shows 2 when Logic.Turns is even and 0 when it is odd.
                        // Example: Turns 3 gives the waiting player 0.
                        int moves = focused ? Logic.Moves :
                            Logic.Turns % 2 == 0 ? 2 : 0;
                        player.View.SetMoves(moves);
                    }
                }

                GameUI.Elements.Timer.SetPlayer(CurrentPlayer.View.isLeft);
                boardView.SetBoardSaturation(isRebuild ? CurrentPlayer.View.isLeft : false);
            }
		    else
		    {
		        //NOTE: That means that its a tutorial where the game never starts.
		        foreach (PlayerClientControl player in players)
		        {
		            player.View.SetFocus(false);
		        }

                boardView.SetBoardSaturation(false);
		    }

		    GameUI.Controller.Init(Logic, RoomGameData);
		    if (isRebuild) GameUI.Controller.Rebuild();

		    // The overlay is hidden first, and then the stored connection state of both players is
		    // reapplied.
		    disconnectionOverlay.Hide();
		    UpdateDisconnectionSigns(RoomGameData);
		}

        /// <summary>
        /// Unlocking removes the handlers before adding them, so repeated unlock calls never
        /// subscribe a handler twice. Locking only removes them.
        /// </summary>
        private void SetBoardLocked(bool locked)
        {
            if (locked)
            {
                boardView.playerClicked -= OnBoardPlayerClicked;
                boardView.playerSwapped -= OnBoardPlayerSwapped;
            }
            else
            {
                boardView.playerClicked -= OnBoardPlayerClicked;
                boardView.playerSwapped -= OnBoardPlayerSwapped;

                boardView.playerClicked += OnBoardPlayerClicked;
                boardView.playerSwapped += OnBoardPlayerSwapped;
            }
        }
        
		/// <summary>
		/// index 0 starts as the left, local player. Online, the user id decides between a network
		/// and a local control. In bot games an aiLevel other than -1 makes a bot named after the
		/// practice user. The local control always gets the left view and the other control the
		/// right view.
		/// </summary>
		private PlayerClientControl MakePlayer(int index, string defaultName, SlotColor slotType, float aiLevel = -1, AnalyzerType aiType = AnalyzerType.Control, int spawnBonus = 0)
		{
			bool isLeft = index == 0;
		    bool isLocal = isLeft;
		    PlayerClientControl playerControl;

		    // The MakeMove ability passed here is a default; the next lines overwrite name,
		    // ability type and board abilities from the room data.
		    var playerModel = new PlayerModel(index, defaultName, SurfaceType.None, slotType, SpecialAbilityType.MakeMove, null, spawnBonus);
		    var playerData = RoomGameData.GetPlayer(index);
		    var userState = playerData.UserState;
		    
			playerModel.name = playerData.UserState.userName;
		    playerModel.specialAbilityType = playerData.AbilityType;
		    playerModel.BoardAbilities = playerData.BoardAbilities;

		    if (!IsBots(RoomGameData.MatchType))
		    {
		        if (userState.userId != MainUser.Instance.GetUserState().userId)
		        {
		            isLocal = false;
		            playerControl = new PlayerNetworkControl(playerModel, userState,Logic);
		        }
		        else
		        {
		            isLocal = true;
		            playerControl = new PlayerLocalControl(playerModel, MainUser.Instance.GetUserState(),Logic);

		        }
		    }
		    else if (aiLevel != -1)
		    {
		        playerModel.name = MainUser.Instance.practiceState.userName;
		        var bot = new PlayerAIControl(playerModel, aiLevel, Logic);
		        // The bot connects using the engine's random seed.
		        bot.ConnectToGame(aiType, Logic.Random.Seed);
		        playerControl = bot;
		    }
			else
		    {
		        playerControl = new PlayerLocalControl(playerModel, MainUser.Instance.GetUserState(),Logic);
		    }

            var playerView = isLocal ? leftPlayerView : rightPlayerView;

            if (isLocal)
            {
                localPlayer = playerControl;
            }
            else
            {
                remotePlayer = playerControl;
            }

            playerControl.SetView(playerView);

            return playerControl;
		}

        private void OnPlayerAbilityActivate(AbilityActivateResponse response)
        {
            Debug.LogFormat("OnPlayerAbilityActivate");
            // The response's ability is cast to SpecialAbility, and its completion is forwarded as
            // the overlay callback.
            SetSpecialAbilityOverlay((SpecialAbility)response.ability, response.onDoneCallback);
        }
        private void OnPlayerBoardAbilityActivate(AbilityActivateResponse response)
        {
            Debug.LogFormat("OnPlayerBoardAbilityActivate");
            SetBoardAbilityOverlay((BoardAbility)response.ability, response.onDoneCallback);
        }
        /// <summary>
        /// Processing is started but not ended here; the board stays blocked until a later response
        /// ends it.
        /// </summary>
        private void OnPlayerAbilityDeactivate()
        {
            Debug.LogFormat("OnPlayerabilityDeactivate");
            //NOTE: we start the processing to block user input, this method should only be called by the player.
            StartProcessing();
            DeactivateActiveAbility(); 
        }

        /// <summary>
        /// Removes the ability effect from the board and restores the current player's buttons. The
        /// booster button is re-enabled when the ability can be deactivated; otherwise the helper
        /// buttons of unused board abilities come back with their remaining counts. Click mode is
        /// turned off in both cases.
        /// </summary>
        private void DeactivateActiveAbility()
        {
            boardView.HideAbilityEffect();
            if (CurrentPlayer.ability.CanDeactivate())
            {
                CurrentPlayer.View.SetBoosterState(BoosterState.ActivateButtonEnabled);
            }
            else
            {
                foreach (var ability in CurrentPlayer.BoardAbilities)
                {
                    if (!CurrentPlayer.IsBoardAbilityUsed(ability.Type))
                    {
                        var count = CurrentPlayer.Model.BoardAbilities[ability.Type];
                        CurrentPlayer.View.SetHelperState(ability.Type, HelperButtonState.Available, count);
                    }
                }
            }

            boardView.ToggleClickMode(false);
        }

        /// <summary>
        /// Blocks input, records the view change time, disables the player's board interaction and
        /// plays the ability; the engine continues from the animation's end.
        /// </summary>
        private void OnPlayerAbilityUse(AbilityUseResponse response)
        {
            Debug.Log("OnPlayerAbilityUse " + response.ability.ToString());
            StartProcessing();

            lastViewChangingAction = Time.time;
            
            view.effects.OnScreenEffects.HideFlyingText();
            
            CurrentPlayer.DisableInteractionWithBoard();
            
            boardView.ShowAbilityUse(CurrentPlayer.View, (SpecialAbility)response.ability, delegate
            {
                response.onDoneCallback();
            });
        }

        /// <summary>
        /// Converted slots all start at time 0 and play together. Cell conversions are appended
        /// after them, then 0.1 s passes before the engine continues. With neither list, the
        /// callback simply fires after 0.1 s.
        /// </summary>
        private void OnBoardEvent(BoardEventResponse response)
        {
            Debug.Log("OnBoardEvent");

            var sequence = DOTween.Sequence();

            if (response.boardEventData.convertedSlots != null)
            {
                foreach (Point point in response.boardEventData.convertedSlots)
                {
                    sequence.Insert(0, boardView.ConvertSlot(point, Logic.Board[point], SlotConversionAnimationType.Spin));
                }
            }

            if (response.boardEventData.convertedCells != null)
            {
                sequence.Append(ConvertCells(response.boardEventData.convertedCells));
            }

            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() =>
            {
                response.onDoneCallback();
            });
        }

        /// <summary>
        /// Same flow as OnPlayerAbilityUse, but for board abilities. Board abilities also get the
        /// logic for their animation.
        /// </summary>
        private void OnPlayerBoardAbilityUse(AbilityUseResponse response)
        {
            Debug.LogFormat("OnPlayerBoardAbilityUse {0}", response.ability.ToString());
            StartProcessing();

            lastViewChangingAction = Time.time;

            view.effects.OnScreenEffects.HideFlyingText();
            
            CurrentPlayer.DisableInteractionWithBoard();
            
            boardView.ShowBoardAbilityUse(CurrentPlayer.View, Logic, (BoardAbility)response.ability, delegate
            {
                Debug.Log("Calling OnPlayerBoardAbilityUse callback");
                response.onDoneCallback();
            });
        }

        /// <summary>
        /// The move counter is updated before the animation, and processing stays on until the
        /// destroy and refill chain and OnPlayerMoveEnd end it.
        /// </summary>
        public void OnPlayerSwappedValid(ValidSwapResponse response)
        {
            ResetIdleTimer();
            CurrentPlayer.View.SetMoves(Logic.Moves);

            Debug.Log("OnPlayerSwappedValid");
            StartProcessing();

            lastViewChangingAction = Time.time;

            UnityAction<Point, Point> onSwapCallback = delegate
            {
                Debug.Log("Calling afterSwapCallback()");
                response.afterSwapCallback();
            };

            // The swipe hand is drawn only for a player who is not local, so opponent and bot
            // moves are visible.
            boardView.setHandVisibility = CurrentPlayer.Type != PlayerType.Local;

            isLeftPlayerPlayedSwap = CurrentPlayer.View.isLeft && Logic.Moves == 1;

            // A swap with a special result uses its own animation. Either way, afterSwapCallback
            // resumes the engine once the pieces land.
            if (response.specialResult != null)
            {
                boardView.SpecialSwap(response.position1, response.position2, response.specialResult.Value, IsFastHand, false, onSwapCallback);
            }
            else
            {
                boardView.Swap(response.position1, response.position2 ,IsFastHand, false, onSwapCallback);
            }
		
		}

		/// <summary>
		/// Plays each automatic move in turn with 0.2 s between them, waits 1 s more, then stops
		/// the wobble tweens, finishes the effect, clears the combo markers, straightens every
		/// marked piece and lets the engine continue.
		/// </summary>
		public void OnAutoMatchPerformed(AutoMatchResponse response)
		{
			StartProcessing();

			lastViewChangingAction = Time.time;

			var autoMatchAnimationSequence = DOTween.Sequence();
			foreach (var move in response.moves)
			{
				autoMatchAnimationSequence.Append(AutoMatchSwap(move));
				autoMatchAnimationSequence.AppendInterval(0.2f);
			}
			
			autoMatchAnimationSequence.AppendInterval(1);

			autoMatchAnimationSequence.AppendCallback(() =>
			{
				// Kills the endlessly restarting tweens started by StartAutoMatchSlotTween, which
				// all share this id.
				DOTween.Kill("AutoMatchSlotTween");
			    boardView.abilityEffect.GetComponent<view.abilities.AutoMatcherEffect>().Finish();
				foreach (var combo in response.combos)
				{
					foreach (var position in combo.positions)
					{
						boardView.GetSlotView(position).RemoveEffect(SlotEffects.AutoMatcherCombo);
						boardView.GetSlotView(position).Content.DOLocalRotate(Vector3.zero, 0.1f).SetEase(Ease.InOutSine);
					}
				}
				
                response.onDoneCallback();
			});
		}

		/// <summary>
		/// Builds one automatic move. If a is part of a resulting combo, b's piece is raised, and
		/// if b is, a's piece is raised. After 0.3 s a sound plays and the swap runs with the
		/// opponent hand hidden. After 0.1 s more both pieces drop back and every combo position is
		/// marked and starts wobbling.
		/// </summary>
		private Sequence AutoMatchSwap(PossibleMoveModel move)
		{
			lastViewChangingAction = Time.time;
			var sequence = DOTween.Sequence();
			sequence.AppendCallback(() =>
			{
				bool aPointExists = move.outcomes.Exists((combo) => combo.positions.Contains(move.a));
				bool bPointExists = move.outcomes.Exists((combo) => combo.positions.Contains(move.b));
				if (aPointExists)
				{
				    boardView.GetSlotView(move.b).Content.DOLocalMoveY(0.2f, 0.3f);
                }

				if (bPointExists)
				{
				    boardView.GetSlotView(move.a).Content.DOLocalMoveY(0.2f, 0.3f);
				}
				
			});
			sequence.AppendInterval(0.3f);
		    sequence.AppendCallback(() =>
		        {
                    SoundsManager.PlaySound(SFX.SFX_MASTERMIND_EFFECT, pitch: 0.9f);
                    
                });
			sequence.Append(boardView.Swap(move.a, move.b, false, false, null, forceHideOpponentHand: true));
			sequence.AppendInterval(0.1f);
			sequence.AppendCallback(() =>
			{
				boardView.GetSlotView(move.a).Content.DOLocalMoveY(0, 0.3f);
				boardView.GetSlotView(move.b).Content.DOLocalMoveY(0, 0.3f);

				foreach (var combo in move.outcomes)
				{
					foreach (var position in combo.positions)
					{
						var slotView = boardView.GetSlotView(position);
						slotView.AddEffect(SlotEffects.AutoMatcherCombo,-1);
						StartAutoMatchSlotTween(slotView);
					}
				}
			});
			return sequence;
		}

		/// <summary>
		/// Tilts the piece 2 to 4 degrees in a random direction over 0.3 to 0.5 s, springs it back
		/// in twice that time, then starts itself again. Example: 0.4 s out and 0.8 s back make a
		/// 1.2 s cycle. It only stops when killed by the "AutoMatchSlotTween" id.
		/// </summary>
		private void StartAutoMatchSlotTween(SlotView slotView)
		{
			lastViewChangingAction = Time.time;

			var autoMatchSlotTween = DOTween.Sequence();
			autoMatchSlotTween.SetTarget(slotView.Content).SetId("AutoMatchSlotTween");
			var rotationSign = Random.value < 0.5f ? -1 : 1;
			var targetRotation = rotationSign * Random.Range(2f, 4f);
			var time = Random.Range(0.3f, 0.5f);
			autoMatchSlotTween.Append(slotView.Content.DOLocalRotate(targetRotation * Vector3.forward, time).SetEase(Ease.OutSine));
			autoMatchSlotTween.Append(slotView.Content.DOLocalRotate(Vector3.zero, 2 * time).SetEase(Ease.OutElastic, 4, 0.2f));

			autoMatchSlotTween.AppendCallback(() => StartAutoMatchSlotTween(slotView));
		}

		public void OnPlayerSwappedInvalid(InvalidSwapResponse response)
        {
			Debug.Log("OnPlayerSwappedInvalid");
            ResetIdleTimer();

			StartProcessing();

            // Pieces that can move are animated back to their places before the player may try
            // again. When either piece is fixed, the first one just squeezes and the retry follows
            // immediately.
            if (boardView.GetSlotView(response.position1.x, response.position1.y).Slot.movable && boardView.GetSlotView(response.position2.x, response.position2.y).Slot.movable)
            {
                boardView.SwapRollback(response.position1, response.position2, IsFastHand, false, (a, b) =>
                {
                    TryAgainAfterInvalidMove(response.postRollbackCallback);
                });
            }
            else
            {
				boardView.Squeeze(response.position1);
                TryAgainAfterInvalidMove(response.postRollbackCallback);
            }
		}

	    /// <summary>
	    /// Shows the rejection text, then restores whatever text was shown before after 2 s. A
	    /// pending restore is killed first so only the latest one fires.
	    /// </summary>
	    public void OnPlayerClickedInvalid(InvalidClickResponse response)
	    {
			Debug.Log("OnPlayerClickedInvalid");
		    var textToShowAgain = view.effects.OnScreenEffects.GetCurrentFlyingText();
            view.effects.OnScreenEffects.ShowFlyingText("Can't pick this");
            
	        if (pickApieceDelayTween != null)
	        {
	            pickApieceDelayTween.Kill();
	        }
	        // The false argument means the 2 s delay follows the game's time scale.
	        pickApieceDelayTween = DOVirtual.DelayedCall(2, () =>
	        {
	            view.effects.OnScreenEffects.ShowFlyingText(textToShowAgain);
	            pickApieceDelayTween = null;
            }, false);
        }

        private void OnMoveAttemptedOnOpponentTurn()
        {
            GameUI.Elements.Timer.ShakeText();
        }

	    /// <summary>
	    /// Shows a reshuffle message, animates the board to the new layout in 0.6 s, then hides the
	    /// message and resumes the engine if a callback was given. A shuffle caused by no moves
	    /// left also shows that notice.
	    /// </summary>
	    private void OnShuffleBoard(ShuffleResponse response)
		{
			view.effects.OnScreenEffects.ShowFlyingText("Reshuffle", 1);

			Action shuffleResponseCallback = () =>
			{
                view.effects.OnScreenEffects.HideFlyingText();
				lastViewChangingAction = Time.time;
			
			    if (response.onDoneCallback != null)
			    {
			        response.onDoneCallback();
			    }
			};
			if (response.shuffleReason == Match3Engine.Match3Engine.Data.ShuffleReason.NoMoreMoves)
			{
				view.effects.OnScreenEffects.ShowNoMoreMoves();
			}
		    boardView.ShuffleBoard(response.board, shuffleResponseCallback, 0.6F, ease: Ease.InOutBack);
		}

        /// <summary>
        /// A passive ability has no animation here, so input is reopened and the engine continues
        /// immediately.
        /// </summary>
        private void OnAbilityPassive(Match3Engine.Responses.AbilityPassiveResponse response)
        {
            EndProcessing();
            response.onDoneCallback();
        }

        /// <summary>
        /// Plays one destroy and refill step of a cascade. The engine continues only when the board
        /// view raises destroyedAndRefilled, through destroyedDoneCallback. On the last step of a
        /// move, the accumulated score may queue a praise effect.
        /// </summary>
        private void OnDestroyed(DestructionResponse response)
		{
			lastViewChangingAction = Time.time;

			Debug.LogFormat("COMBOS TO DESTROY --- Length:{0}", response.combosToDestroy.Count);
			Debug.LogFormat("POSITIONS TO DESTROY --- Length:{0}", response.positionsToDestroy.Count);
			Debug.LogFormat("REFILL POSITIONS --- Length:{0}", response.refillPositions.Count);
			Debug.LogFormat("MOVE LIST --- Length:{0}", response.moveList.Count);
			Debug.LogFormat("ENERGY GIVEN POSITIONS --- Length: {0}, Energy gonna be: {1}", response.energyGivenPositions.Count, CurrentPlayer.Energy);
			Debug.LogFormat("Current player type: {0} name: {1}. Local player score: {2} ", CurrentPlayer.Type, CurrentPlayer.Name, CurrentPlayer.Score);

			var destroyViewModel = new view.DestroyViewModel
			{
				combosToDestroy = response.combosToDestroy,
				player = CurrentPlayer.View,
				playerColor = CurrentPlayer.SlotType,
				movesLeft = Logic.Moves,
				chainReaction = response.chainReaction,
				abilityType = CurrentPlayer.ability?.Type ?? 0,
				isChargeAbility = Logic.IsCanChargeAbility,
				deferFallPieces = response.deferFallPieces,
				energyGivenPositions = response.energyGivenPositions,
				chainIndex = ++destroyChainIndex
			};

			var refillViewModel = new view.RefillViewModel()
			{
				board = response.board, 
				moveList = response.moveList, 
				refillPositions = response.refillPositions
			};

			destroyedDoneCallback = delegate
			{
			    destroyedDoneCallback = null;
				response.onDoneCallback();
			};

			// Scores from board-clear combos are left out of the move total that picks the praise
			// effect.
			var bigCombo = response.combosToDestroy.Exists(combo => combo.type == ComboType.BoardClear);
			if (!bigCombo)
			{
				accumulatedMoveScore += response.score;
			}

			CurrentPlayer.View.AddExpectedScore(response.score, response.isMoreToDestroy, destroyChainIndex);

            // Records when the first step of a destroy chain started. OnBoardDestroyAndRefilled
            // sets it back to 0 after the final refill.
            if (timeStartDestroy == 0)
		    {
                timeStartDestroy = Time.time;
		    }

			var destroySequence = boardView.DestroyAndRefill(destroyViewModel, refillViewModel);

			if (!response.isMoreToDestroy)
			{
				isFinishedDestruction = true;
				Action onScreenEffectTween = null;
				// Thresholds are tested from highest to lowest, so only the best matching effect
				// is queued. A total equal to a threshold does not reach it.
				if (accumulatedMoveScore > Configurations.logic.masterfulMoveThreshold)
				{
					onScreenEffectTween = delegate
					{
                        view.effects.OnScreenEffects.ShowMoveEffect(PrefabTypes.Effects.MasterFulMoveEffect, SFX.VO_MASTERFUL);
					};
				}
				else if (accumulatedMoveScore > Configurations.logic.superMoveThreshold)
				{
					onScreenEffectTween = delegate
					{
                        view.effects.OnScreenEffects.ShowMoveEffect(PrefabTypes.Effects.SuperMoveEffect, SFX.VO_SUPER);
                    };
				}
				else if (accumulatedMoveScore > Configurations.logic.skillfulMoveThreshold)
				{
					onScreenEffectTween = delegate
					{
                        view.effects.OnScreenEffects.ShowMoveEffect(PrefabTypes.Effects.SkillfulMoveEffect, SFX.VO_SKILLFUL);
                    };
				}
				else if (accumulatedMoveScore > Configurations.logic.niceMoveThreshold)
				{
					onScreenEffectTween = delegate
					{
                        view.effects.OnScreenEffects.ShowMoveEffect(PrefabTypes.Effects.NiceMoveEffect, SFX.VO_NICE);
                    };
				}

				if (onScreenEffectTween != null)
				{
					var passedTime = 0.3f;
					// The effect starts 0.5 s before the destroy animation ends, but never earlier
					// than 0.3 s. Example: a 2 s animation gives 1.5 s, and a 0.6 s one gives 0.3
					// s.
					var timeToWaitBeforeEffect = Mathf.Max(passedTime, destroySequence.Duration() - 0.5f);
                    Debug.LogFormat("Duration  till effect {0} {1}",timeToWaitBeforeEffect,destroySequence.Duration());
					// Tagged so OnDestroy can kill it.
					DOVirtual.DelayedCall(timeToWaitBeforeEffect, () => onScreenEffectTween()).SetId("game_client_sequences");
					accumulatedMoveScore = int.MinValue;
					// On the last move of the turn, the sequence gets 1 s more so the praise can
					// play before the turn ends.
					if (Logic.Moves == 0)
					{
						destroySequence.AppendInterval(1);
					}
				}
			}
		}

		/// <summary>
		/// Animates the slots the engine converted. Each ability chooses a start time, a gap per
		/// point and an animation type, or schedules its points itself and sets
		/// skipPerPointConversion. A model-only or score-only origin updates slots without
		/// animation, and the engine continues after convertGapBeforeCallback.
		/// </summary>
		private void OnConverted(ConversionResponse response)
		{
			var conversionSequence = boardView.Convert(response.conversionModel);
			float lastConversionTime = 0;
			float conversionGapPerPoint = 0;
			float convertGapBeforeCallback = 0.1f;
			var convertAnimationType = SlotConversionAnimationType.Spin;
		    bool skipPerPointConversion = false;

			var convertedPoints = response.conversionModel.conversions.Select(convert => convert.position).ToList();
			switch (response.conversionModel.abilityType)
			{
				case SpecialAbilityType.CreateSpecials:
					// With the player's own choice the conversion starts at 2.5 s, otherwise at
					// 0.3 s. Points are then converted left to right by x, 0.2 s apart: three
					// points at 2.5, 2.7 and 2.9 s.
					lastConversionTime = response.conversionModel.origin == ConversionOrigin.SelfChoice ? 2.5f : 0.3f;
					if (response.conversionModel.origin == ConversionOrigin.OpponentsChoice)
					{
						services.SoundsManager.PlaySound(SFX.SFX_MAGIC_HAT_BACK_TO_NORMAL, pitch: 0.9f);
					}
					conversionGapPerPoint = 0.2f;
					convertedPoints.Sort((p1, p2) => p1.x - p2.x < 0 ? -1 : 1);
					break;
				case SpecialAbilityType.Painter:
					lastConversionTime = 1.7f;
					// The whole conversion is spread over 1.5 s. Example: 5 points are 0.3 s
					// apart, at 1.7, 2.0, 2.3, 2.6 and 2.9 s.
					conversionGapPerPoint = 1.5f / response.conversionModel.conversions.Count;
					break;
				case SpecialAbilityType.CrazyClovers:
				    skipPerPointConversion = true;
					var crazyClovers = (CrazyClovers)response.conversionModel.ability;
					var time = 2.8f;
					// Each source cell's colored group converts together. The first group starts
					// at 2.8 s and each next one 0.5 s later.
					foreach (var positions in crazyClovers.sourceCellToColored)
					{
						foreach (var coloredPos in positions.Value)
						{
							conversionSequence.Insert(time,
								boardView.ConvertSlot(coloredPos, Logic.Board[coloredPos],
									SlotConversionAnimationType.Spin));
						}

						time += 0.5f;
					}
					break;
				case SpecialAbilityType.TapTime:
				    skipPerPointConversion = true;
					// These slots convert at once, outside the sequence, with one tap sound each.
					// Only the glow is scheduled at 0.05 s.
					foreach (var point in convertedPoints)
					{
						boardView.ConvertSlot(point, Logic.Board[point], SlotConversionAnimationType.Spin);
						SoundsManager.PlaySound(SFX.SFX_DISCO_PIECE_TAP, pitch: 0.9f);

						conversionSequence.InsertCallback(0.05f, () =>
						{
							boardView.GetSlotView(point).AddColorGlow(scale: 1);
						});
					}
					break;
                case SpecialAbilityType.DoctorColor:
			        skipPerPointConversion = true;
					lastConversionTime = view.abilities.DoctorColorEffect.IsFirst? 1.5f : 0.3f;
					conversionGapPerPoint = 0.1f;
					// Each point glows at the start time, converts after a further 2.3 s (first
					// use) or 1.3 s, staggered by i × 0.04 s, and glows again with a sound 0.05 s
					// later. Example, first use, i = 2: glow at 1.5 s and conversion at 3.88 s.
					for (int i = 0; i < convertedPoints.Count; i++)
					{
						var point = convertedPoints[i];
						var time1 = lastConversionTime;
						conversionSequence.InsertCallback(time1,
							() => boardView.GetSlotView(point).AddColorGlow(scale: 0.8f));
						time1 += view.abilities.DoctorColorEffect.IsFirst ? 2.3f : 1.3f;

						conversionSequence.Insert(time1 + i * 0.4f * conversionGapPerPoint,
							boardView.ConvertSlot(point, Logic.Board[point], SlotConversionAnimationType.Spin));

						conversionSequence.InsertCallback(time1 + i * 0.4f * conversionGapPerPoint + 0.05f, () =>
						{
							boardView.GetSlotView(point).AddColorGlow(scale: 0.8f);
							SoundsManager.PlaySound(SFX.SFX_DOCTOR_COLOR_TILE_CHANGE, pitch: 0.9f);
						});

						// On the last use, glows are removed after a further 0.07 s per point plus
						// 0.5 s, staggered by i × 0.5 / count. Example: first use, 4 points, i =
						// 2: 3.8 + 0.28 + 0.5 + 0.25 = 4.83 s.
						if (view.abilities.DoctorColorEffect.IsLast)
						{
							time1 += 0.7f * conversionGapPerPoint * convertedPoints.Count + 0.5f;
							conversionSequence.InsertCallback(
								time1 + i * 0.5f / convertedPoints.Count,
								() => { boardView.GetSlotView(point).RemoveColorGlow(0.2f); });
						}
					}

					if (!view.abilities.DoctorColorEffect.IsLast)
					{
						conversionSequence.AppendInterval(0.3f);
					}

					break;
				case SpecialAbilityType.JeevesBot:
                    skipPerPointConversion = true;
                    
                    lastConversionTime = view.abilities.JeevesBotEffect.IsFirst ? 2f : 1f;
					convertAnimationType = SlotConversionAnimationType.Flip;
					conversionGapPerPoint = view.abilities.JeevesBotEffect.delayBetweenRotations;
					for (int i = 0; i < convertedPoints.Count; i++)
					{
					    var point = convertedPoints[i];
						var slot = boardView.GetSlotView(point);
						// i/4 is integer division, so points convert in groups of four: indexes 0
						// to 3 at the start time, 4 to 7 one delayBetweenRotations later, and so
						// on. Each slot is placed back on its board cell when its tween starts.
						conversionSequence.InsertCallback(lastConversionTime + i/4 * conversionGapPerPoint, () =>
						{
							var tween = boardView.ConvertSlot(point, Logic.Board[point], SlotConversionAnimationType.None);
							tween.OnStart(() => slot.transform.position = boardView.GetBoardCellWorldPosition(point));
						});
					}
					
				    Debug.LogWarning("On convert Jeeves " + convertedPoints.Count);
				    break;

				default:
					break;
			}

			// Freezes from the Teleport board ability add or remove a glow instead of converting.
			// On the opponent's freeze the glow takes this board side's color: blue when the board
			// is on the left. The player's own Teleport choice uses a scale animation and waits
			// 1.1 s before the callback.
			if (response.conversionModel.boardAbilityType == BoardAbilityType.Teleport)
			{
				if (response.conversionModel.origin == ConversionOrigin.OpponentFreeze)
				{
				    skipPerPointConversion = true;
					foreach (var point in convertedPoints)
					{
						conversionSequence.InsertCallback(0.05f, () => 
						{
							boardView.GetSlotView(point).AddColorGlow(boardView.isLeft ? SlotColor.Blue : SlotColor.Red, 1);
						});
					}
				}
				else if (response.conversionModel.origin == ConversionOrigin.SelfFreeze)
				{
				    skipPerPointConversion = true;
					foreach (var point in convertedPoints)
					{
						conversionSequence.InsertCallback(0, () => boardView.GetSlotView(point).RemoveColorGlow(0.2f));
					}
				}
				else if(response.conversionModel.origin == ConversionOrigin.SelfChoice)
				{
					convertAnimationType = SlotConversionAnimationType.Scale;
					convertGapBeforeCallback = 1.1f * 1;
				}
			}

			// Model-only conversions assign the engine's slot model directly, with no animation.
			if (response.conversionModel.origin == ConversionOrigin.ModelOnly)
			{
				for (int i = 0; i < convertedPoints.Count; i++)
				{
					Point point = convertedPoints[i];
					boardView.GetSlotView(point).Slot = Logic.Board[point];
				}
			}
			else if (response.conversionModel.origin == ConversionOrigin.ScoreOnly)
			{
				// Score-only conversions copy the slot already shown and take only the score from
				// the engine, so the piece's look stays unchanged.
				for (int i = 0; i < convertedPoints.Count; i++)
				{
					Point point = convertedPoints[i];
					SlotView que = boardView.GetSlotView(point);
					SlotModel slotModel = new SlotModel(boardView.GetSlotView(point).Slot);
					slotModel.score = Logic.Board[point].score;
					que.Slot =
						slotModel;
				}
			}
		    else if (!skipPerPointConversion)
			{
				// Default path: point i converts at lastConversionTime + i × conversionGapPerPoint
				// with the chosen animation.
				for (int i = 0; i < convertedPoints.Count; i++)
				{
					Point point = convertedPoints[i];
					conversionSequence.Insert(lastConversionTime + i * conversionGapPerPoint,
						boardView.ConvertSlot(point, Logic.Board[point], convertAnimationType));
				}
			}

			// Without a callback nothing is appended, and the engine is not waiting on this
			// sequence.
			if (response.onDoneCallback != null)
			{
				conversionSequence.AppendInterval(convertGapBeforeCallback);
				conversionSequence.AppendCallback(() => response.onDoneCallback());
			}
		}

		private void OnCellsConverted(CellsConversionResponse response)
		{
			var cellConversionSequence = ConvertCells(response.cellsConversionModel);
			if (response.onDoneCallback != null)
			{
				cellConversionSequence.AppendCallback(() => response.onDoneCallback());
			}
		}

		/// <summary>
		/// The start time and gap are both 0, so all cells convert together at time 0. The caller
		/// appends to the returned sequence.
		/// </summary>
		private Sequence ConvertCells(CellsConversionModel ccm)
		{
			var cellConversionSequence = DOTween.Sequence();
			var lastConversionTime = 0f;
			var conversionGapPerPoint = 0f;
			var convertedPoints = ccm.conversions.Select(convert => convert.position).ToList();
			for (var i = 0; i < convertedPoints.Count; i++)
			{
				cellConversionSequence.Insert(lastConversionTime + i * conversionGapPerPoint,
                    boardView.ConvertCell(convertedPoints[i], Logic.Board.GetCell(convertedPoints[i])));
			}

			return cellConversionSequence;
		}

		/// <summary>
		/// Reopens the board after an invalid move, hands control back to the engine, and, if an
		/// activated ability still needs more user actions, puts the client back into waiting for
		/// input.
		/// </summary>
		private void TryAgainAfterInvalidMove(Action postRollbackCallback)
		{
			EndProcessing();

			if (!IsProcessingBoard)
			{
				postRollbackCallback();
                if (CurrentPlayer.ability?.IsActivated == true
                    && !CurrentPlayer.ability.GotEnoughUserActions())
                {
					this.EndProcessing();
					this.WaitForPlayerInput();
				}
			}
			
		}

		/// <summary>
		/// Blocks input and notifies every player control only on the change from idle to
		/// processing. Processing is not counted, so a second call only logs, and one EndProcessing
		/// ends it no matter how many starts came before.
		/// </summary>
		private void StartProcessing()
		{
			State = GameClientState.ProcessingPlayerActions;

		    if (!IsProcessingBoard)
		    {
		        foreach (var modelControl in players)
		        {
		            modelControl.BoardStartedProcessing();
		        }
		        IsProcessingBoard = true;
		    }
		    else
		    {
                Debug.LogFormat("Started processing board while was already processing! IsProcessingBoard: {0}", IsProcessingBoard);
            }
		}

		/// <summary>
		/// Only to be used when IsProcessingBoard is <code>true</code>
		/// When board has stopped processing, and players` input can be handled.
		/// </summary>
		private void EndProcessing()
		{
			if (!IsProcessingBoard)
			{
                Debug.LogFormat("Ending process that does not exists! IsProcessingBoard: {0}", IsProcessingBoard);
            }
		    else
		    {
		        IsProcessingBoard = false;
                foreach (PlayerClientControl modelControl in players)
                {
                    modelControl.BoardEndedProcessing();
                }
            }
        }

		/// <summary>
		/// Stops the timer, unfocuses the finished player and clears effects. After every second
		/// turn in round-based rules, the round close-out runs before the engine's callback;
		/// otherwise the engine continues at once.
		/// </summary>
		public void OnTurnEnd(EndTurnResponse response)
		{
            isTimerActive = false;

            State = GameClientState.EndTurn;
			CurrentPlayer.View.SetMoves(Logic.Moves);
			CurrentPlayer.View.SetFocus(false);
			boardView.HideAbilityEffect();

			if (CurrentPlayer != localPlayer)
			{
				services.SoundsManager.PlaySound(SFX.SFX_TURN_END_SOUND, pitch: 0.9f);
			}

			view.effects.OnScreenEffects.HideFlyingText();

		    // An even turn count marks the end of a round.
		    if (Mathf.Abs(Logic.Turns) % 2 == 0 && Logic.gameRules.winByRounds)
		    {
			endRoundComplete = false;
                foreach (PlayerClientControl player in players)
                {
                    player.View.EndRound(() =>
                    {
                        playerViewEndRoundCompleteCount++;
                        // The close-out runs once both player views have finished EndRound, when
                        // the running count is a multiple of the player count.
                        if (playerViewEndRoundCompleteCount % players.Count == 0)
                        {
                            Sequence closeScoreTabSequence = null;
                            // The longest score-tab closing animation is chosen, and the engine
                            // continues 1 s after it completes. endRoundComplete keeps that from
                            // being attached twice.
                            foreach (PlayerClientControl playerControl in players)
			    {
				Sequence sequence = playerControl.View.CloseScoreTab();
                                if (closeScoreTabSequence == null
				    || closeScoreTabSequence.Duration() < sequence.Duration())
                                {
                                    closeScoreTabSequence = sequence;
                                }
                            }
			    if (!endRoundComplete)
			    {
                            endRoundComplete = true;
			        closeScoreTabSequence.AppendInterval(1);
                            closeScoreTabSequence.OnComplete(() =>
                            {
                                response.onDoneCallback();
                            });
			    }
                        }
                    });
                }

                // The round label compares raw model scores; equal scores leave winner null and
                // show a tie.
                PlayerClientControl winner = null;
                if (players[0].Model.score > players[1].Model.score)
                {
                    winner = players[0];
                }
                else if (players[0].Model.score < players[1].Model.score)
                {
                    winner = players[1];
                }

                if (winner == LocalPlayer)
                {
                    view.effects.OnScreenEffects.ShowFlyingSpriteLabel(Vector3.up * 2, "RoundWonBlue", 1f, false, 1.3f, 1.25f,new Color(0, 0, 0, 0.2f));
					services.SoundsManager.PlaySound(SFX.SFX_CRYSTAL_APPEARS, pitch: 0.9f);
					services.SoundsManager.PlaySound(SFX.SFX_ROUND_WON_VOICE, pitch: 0.9f);
				}
                else if (winner == RemotePlayer)
			    {
                    view.effects.OnScreenEffects.ShowFlyingSpriteLabel(Vector3.up * 2, "RoundWonRed", 1f, false, 1.3f, 1.25f,new Color(0, 0, 0, 0.2f));
					services.SoundsManager.PlaySound(SFX.SFX_ROUND_LOST, pitch: 0.9f);
					services.SoundsManager.PlaySound(SFX.SFX_ROUND_LOST_VOICE, pitch: 0.9f);
				}
			    else
			    {
                    view.effects.OnScreenEffects.ShowFlyingSpriteLabel(Vector3.up * 2, "RoundTie", 1f, false, 1.3f, 1.25f,new Color(0, 0, 0, 0.2f));
					services.SoundsManager.PlaySound(SFX.SFX_ROUND_TIE_VOICE, pitch: 0.9f);
				}

			}
		    else
		    {
				response.onDoneCallback();
			}


        }

        /// <summary>
        /// Sets the final state, stops network and player activity, then raises gameEnd for
        /// listeners.
        /// </summary>
        private void EndGame(GameResultModel endGame)
        {
            State = GameClientState.EndGame;
            
            FinalizeGame();
            if (gameEnd != null)
            {
                gameEnd.Invoke(endGame);
            }
        }

		/// <summary>
		/// Each flag refreshes one part of every player's panel. OnTurnReady, for example,
		/// refreshes helpers and energy but not score.
		/// </summary>
		private void UpdateUI(bool updateHelpers = true, bool updateScore = true, bool updateEnergy = true)
		{
		    foreach (var player in players)
		    {
		        if (updateHelpers) player.UpdateHelpers();
		        if (updateScore) player.UpdateScore();
		        if (updateEnergy) player.UpdateEnergy();
		    }
		}


		/// <summary>
		/// Starts a move: resets the praise total, runs the timer and opens input. Outside a
		/// rebuild, the board view is compared with the engine. A pause that is still on is applied
		/// again on the local player's turn.
		/// </summary>
		public void OnPlayerMoveStart(PlayerMoveStartResponse response)
		{
			accumulatedMoveScore = 0;

			isTimerActive = true;
            isLeftPlayerPlayedSwap = false;
			var isRemote = response.player as PlayerNetworkControl;
			listening = isRemote != null;
		    WaitForPlayerInput();

		    if (AppManager.Instance.activeGame != null && !AppManager.Instance.activeGame.isRebuilding)
		    {
		        boardView.CheckEngineVSView();
		    }

			if (isPaused && IsCurrentPlayerLocal)
			{
			    Logic.TogglePause(true);
			}
		}

		/// <summary>
		/// Reopens the board, moves the hint timer, and lets the engine continue once the view's
		/// end-of-move animation is done.
		/// </summary>
		private void OnPlayerMoveEnd(PlayerMoveEndResponse response)
		{
            RescheduleHint();
			EndProcessing();

			boardView.EndMove(CurrentPlayer.View, CurrentOpponent.View, delegate
			{
				response.onDoneCallback();
			});
		}

		/// <summary>
		/// If the local end sequence has already played (WaitingEndGame), the game ends at once.
		/// Otherwise the end sequence is played first.
		/// </summary>
		private void OnRemoteGameEnd(GameResultModel resultModel)
        {
            Debug.LogFormat("OnRemoteGameEnd {0}", State);
            CurrentPlayer.DisableInteractionWithBoard();

            if (State == GameClientState.WaitingEndGame)
            {
                EndGame(resultModel);
                return;
            }
            ShowGameEnd(resultModel.resultState, () =>
            {
                EndGame(resultModel);
            });
        }

        /// <summary>
        /// Bot games have no connection state. Otherwise both stored states are replayed through
        /// onConnectivityUpdate: this user as not the opponent, the other player as the opponent.
        /// </summary>
        private void UpdateDisconnectionSigns(Match3GameData gameData)
        {
            if (IsBots(gameData.MatchType))
            {
                return;
            }
            
            string userId = MainUser.Instance.GetUserState().userId;
            var player = gameData.GetPlayer(userId);
            var otherPlayer = gameData.GetOtherPlayer(userId);

            onConnectivityUpdate(false, player.IsConnected, player.TimeBank);
            onConnectivityUpdate(true, otherPlayer.IsConnected, otherPlayer.TimeBank);
        }
        
        /// <summary>
        /// Stores the player's connection and timebank in the room data and updates the overlay. If
        /// it concerns the player whose turn it is, the engine is paused or resumed.
        /// </summary>
        private void onConnectivityUpdate(bool isOpponent, bool isConnected, double? remainingTimebank)
	    {
	        Debug.LogFormat("onConnectivityUpdate - Is opponent: {0} connected: {1} timebank: {2} overlay is null: {3} Logic.IsActive: {4} IsCurrentPlayerLocal: {5}", isOpponent, isConnected, remainingTimebank, disconnectionOverlay == null, Logic.IsActive, IsCurrentPlayerLocal);

            string userId = MainUser.Instance.GetUserState().userId;
            var player = isOpponent ? RoomGameData.GetOtherPlayer(userId) : RoomGameData.GetPlayer(userId);
            
            player.IsConnected = isConnected;
            // A null timebank keeps the stored value.
            if (remainingTimebank != null)
            {
                player.TimeBank = remainingTimebank.Value;
            }

            if (disconnectionOverlay != null)
            {
                // NOTE: When the game ends one of the sign will appear, this is a failsafe so it won't appear
                if (isConnected || Logic.IsActive)
                {
                    disconnectionOverlay.UpdateConnectivity(isOpponent, isConnected, remainingTimebank);
                }
            }

            // NOTE: this if is here in case we want to notifiy only one player or the other, currently it does it for both
            if (isOpponent != IsCurrentPlayerLocal)
            {
                Logic.TogglePause(!player.IsConnected);
                SetGameClientLocked(!player.IsConnected && IsCurrentPlayerLocal);
            }
        }

        /// <summary>
        /// Ends a tutorial with the result handed in, after the end sequence.
        /// </summary>
        public void OnTutorialGameEnd(GameResultModel gameResult)
        {
            CurrentPlayer.DisableInteractionWithBoard();
            ShowGameEnd(gameResult.resultState, () =>
            {
                EndGame(gameResult);
            });
        }

        /// <summary>
        /// Reacts to the engine deciding the game. Bot games play the end sequence and then end
        /// with a fixed result. Online games play the end sequence and then wait in WaitingEndGame
        /// for the server's result, which OnRemoteGameEnd then applies without replaying.
        /// </summary>
        public void OnLocalGameEnd()
        {
            Debug.LogFormat("OnLocalGameEnd {0}", State);
            CurrentPlayer.DisableInteractionWithBoard();

            if (IsBots(RoomGameData.MatchType))
            {
                ShowGameEnd(Logic.CurrentGameState, () =>
                {
                    //NOTE: Added fake info here since there is no such info coming from the engine when playing against the bot.
                    // need to provide otherwise will crash later after game end
                    EndGame(new GameResultModel {coinsEarned = 500, trophiesEarned = 2, resultState = GameState.Player1Win});
                    State = GameClientState.WaitingEndGame;
                });
            }
            else
            {
                ShowGameEnd(Logic.CurrentGameState, () =>
                {
                    State = GameClientState.WaitingEndGame;
                });
            }
        }

        /// <summary>
        /// Plays the end-of-game timeline and calls doneCallback 4 s after it starts, plus 2.5 s
        /// after a technical win by the local player.
        /// </summary>
        private void ShowGameEnd(GameState state, Action doneCallback)
        {
            disconnectionOverlay.Hide();
            State = GameClientState.EndingGame;
            Debug.LogFormat("ShowGameEnd: {0} GameState: {1}", State.ToString(), state.ToString());
            Debug.LogFormat("Local player score: {0}. Remote player score: {1}", localPlayer.Score, remotePlayer.Score);

            isShownGameEnd = true;

            // Any state that is not a player 1 or player 2 win leaves player 0 as winner for the
            // presentation.
            var winner = players[0];
            var loser = players[1];

            if (state == GameState.Player1Win
                || state == GameState.Player1TechnicalWin
                || state == GameState.Player1ConcedeWin)
            {
                winner = players[0];
                loser = players[1];
            }
            else if (state == GameState.Player2Win
                     || state == GameState.Player2TechnicalWin
                     || state == GameState.Player2ConcedeWin)
            {
                winner = players[1];
                loser = players[0];
            }

            foreach (var player in players)
            {
                player.View.SetFocus(true, true);
            	player.View.HandleGameEnd();
            }

            
			boardView.SetBoardSaturation(true);
			GameUI.Elements.Timer.StopTimer();
			GameUI.Elements.RoundStart.gameObject.SetActive(false);
			GameUI.Elements.SwitchTurn.gameObject.SetActive(false);
			GameUI.Elements.Rounds.HideTieBreaker();
			// The final round is drawn on the winner's side. Example: 10 turns per game shows
			// round 10/2 + 1 = 6.
			GameUI.Elements.Rounds.SetRound(winner.View.isLeft, Logic.gameRules.turnsPerGame / 2 + 1);
			// Tagged so OnDestroy kills the timeline if the client goes away mid-sequence.
			var sequence = DOTween.Sequence().SetId("game_client_sequences");
			var waitTime = 0f;

			if (winner == localPlayer)
			{
				// A technical win for the local player first shows the canceled-game camera and
				// moves every later step back by 2.5 s.
				if (state == GameState.Player2TechnicalWin || state == GameState.Player1TechnicalWin)
				{
					sequence.Append(MainCameraController.Instance.ShowCanceledGame());
					waitTime = 2.5f;
				}
			}

			if (Logic.gameRules.winByRounds)
			{
				if (state == GameState.Player1Win || state == GameState.Player2Win)
				{
					// The rounds-gap label is shown only for a regular win after at least one
					// turn.
					if (Logic.Turns > 0)
					{
						if (winner == LocalPlayer)
						{
                            view.effects.OnScreenEffects.ShowFlyingSpriteLabel(Vector3.zero, "WonByRoundsGap", 0.5f, false, 1, 1.5f);
						}
						else
						{
                            view.effects.OnScreenEffects.ShowFlyingSpriteLabel(Vector3.zero, "LostByRoundsGap", 0.5f, false, 1, 1.5f);
                        }
					}
				}
			}

			// Timeline after the wait: the win or loss sound and the board turning into the
			// winner's color at 1.1 s, confetti above the winner at 1.9 s (destroyed 6 s later),
			// and emotes at 2 s.
			sequence.InsertCallback(waitTime + 1.1f, () =>
			{
				SFX sfx = (winner == localPlayer ? SFX.SFX_WIN_STINGER_VS_AI : SFX.SFX_MATCH_LOSS_CRYSTAL_MATCH);
				SoundsManager.PlaySound(sfx, pitch: 0.9f);
				boardView.ConvertAllToColor(winner, winner == localPlayer);
			});
			sequence.InsertCallback(waitTime + 1.9f, () =>
			{
				var ps = PrefabManager.InstantiatePrefab(PrefabTypes.Effects.ConfettiPS).GetComponent<ParticleSystem>();
				ps.transform.position = winner.View.ScoreTarget.position + Vector3.up * 4;
				ps.Play();
				Destroy(ps.gameObject, 6);
			});
			
			sequence.InsertCallback(waitTime + 2f, () =>
			{
				// Five emotes each. Only the first may carry the left-side flag. The loser looks
				// angry when the scores differ by less than 5, and sad otherwise.
				for (int i = 0; i < 5; i++)
				{
					winner.View.ShowEmote("Laugh", i == 0 && winner.View.isLeft, false);
					loser.View.ShowEmote(
						Math.Abs(winner.Score - loser.Score) < 5 ? "Angry" : "Sad",
						i == 0 && loser.View.isLeft,
						false);
				}
			});
            if (doneCallback != null)
            {
                sequence.InsertCallback(waitTime + 4f, () => doneCallback());
            }
        }

        /// <summary>
        /// Keeps the response, clears both timeup flags and starts the UI animation. The engine's
        /// callback waits for AnimationDoneHandler.
        /// </summary>
        public void OnTurnStart(Match3Engine.Responses.StartTurnResponse response)
        {
            SoundsManager.StopSound(SFX.SFX_TIME_RUNNING_OUT);

            startTurnResponse = response;
            isLocalTimeup = false;
            isRemoteTimeup = false;
            
            // Even turn counts open a new round; odd ones only switch the active player.
            if (Logic.Turns % 2 == 0)
            {
                GameUI.Controller.StartRound();
            }
            else
            {
                GameUI.Controller.SwitchTurn();
            }
            
            RescheduleHint();
        }

        /// <summary>
        /// Bot games move on to OnTurnReady after 0.4 s, a delay that ignores the time scale.
        /// Online games wait in WaitingStartMove, and a local starting player tells the server its
        /// state string; the server answers through onTurnReady.
        /// </summary>
        private void ReadyForTurnStartHandler()
        {
            State = GameClientState.StartTurn;

            if (IsBots(RoomGameData.MatchType))
            {
                DOVirtual.DelayedCall(0.4f, // start play when game display ready.
                    () => OnTurnReady(null), true);
            }
            else
            {
                State = GameClientState.WaitingStartMove;
                if (startTurnResponse.player as PlayerLocalControl != null
                    && Logic.IsActive
                    && startTurnResponse.player as PlayerLocalControl != null
                    && Logic.IsActive)
                {
                    PhotonNetworkManager.Instance.BroadcastTurnClientReady(GameData.GetGameStateString(Logic));
                }
            }
        }

        /// <summary>
        /// Online, the turn may begin only when the local engine's state string equals the
        /// server's. On a mismatch the details are logged and reported, errors while reporting are
        /// swallowed, and a full sync is requested instead of finishing the animation. Bot games
        /// pass null and skip the check.
        /// </summary>
        private void OnTurnReady(string gameStateHash)
        {
            State = GameClientState.StartTurnReady;

            //NOTE: Making sure we are in sync with the server

            if (!IsBots(RoomGameData.MatchType) && GameData.GetGameStateString(Logic) != gameStateHash)
            {
                try
                {
                    var localGameStateString = GameData.GetGameStateString(Logic);
                    Debug.LogError("Client requested sync due to state mismatch");
                    Debug.LogErrorFormat("Client state: {0}",localGameStateString);
                    Debug.LogErrorFormat("Server state: {0}",gameStateHash);
                    Crashlytics.RecordCustomException("Client requested sync due to state mismatch", String.Format("Client: {0} Server: {1}", localGameStateString, gameStateHash), Environment.StackTrace);
                    MetaGameServerManager.Instance.ReportEvent("client_resync_error", new Dictionary<string, object>() { { "client_state", localGameStateString }, { "server_state", gameStateHash } });
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.ToString());
                }
                PhotonNetworkManager.Instance.SyncGameState(true);
                return;
            }

            Debug.LogFormat("OnTurnReady TURN - {0}", Logic.Turns);
            Debug.LogFormat("Current player type: {0} name: {1}. Local player score: {2}. Remote player score: {3}", CurrentPlayer.View.isLeft ? "Local" : "Remote", CurrentPlayer.Name, localPlayer.Score, remotePlayer.Score);

            GameUI.Controller.FinishAnimation();
            UpdateUI(true, false);
        }

        /// <summary>
        /// The turn start animation is over, so the engine may start the move, the timer runs again
        /// and the hint is rescheduled.
        /// </summary>
        private void AnimationDoneHandler()
        {
            startTurnResponse.onDoneCallback();
            isTimerActive = true;
            RescheduleHint();
        }

        private void OnFastForward(bool ffstatus)
        {
            Debug.LogFormat("OnFastForward {0}", ffstatus);
        }

        /// <summary>
        /// Label for the turn indicator. Two turns left or fewer count as the last turn. Example:
        /// turnsLeft 2 on the left gives "Your last turn".
        /// </summary>
        private string GetCurrentPlayerIndicatorName(bool isLeft, int turnsLeft)
        {
            if (isLeft)
            {
                if (turnsLeft <= 2)
                    return "Your last turn";
                return "Your turn";
            }
            else
            {
                if (turnsLeft <= 2)
                    return "Opponent's last turn";
                return "Opponent's turn";
            }

        }

        private void OnRefill(RefillBoardResponse response)
        {
        }

        #region Board callbacks

        public void OnBoardPlayerSwapped(Point position1, Point position2)
        {
            // Swipes reach the engine only on a local or AI turn, with no disconnection overlay
            // and no popup open.
            if (IsCurrentPlayerLocal && !ui.notifications.DisconnectionHandler.IsShowingOverlay && !AppManager.Flow.IsPopupActive)
            {
                CurrentPlayer.TryToPerformSwap(position1, position2);
            }
        }

        public void OnBoardPlayerClicked(Point position)
        {
            if (IsCurrentPlayerLocal && !ui.notifications.DisconnectionHandler.IsShowingOverlay)
            {
                // A player who may play but may not click only gets a squeeze as feedback;
                // otherwise the click goes to the engine.
                if (CurrentPlayer.IsCanPlay && !CurrentPlayer.IsCanClick)
                {
                    boardView.Squeeze(position);
                }
                else
                {
                    CurrentPlayer.TryToPerformClickOnPosition(position);
                }
            }
        }

        /// <summary>
        /// After the last refill of a chain, the destroy state is reset and the board calms down.
        /// The stored completion then resumes the engine.
        /// </summary>
        public void OnBoardDestroyAndRefilled()
        {
            if (isFinishedDestruction)
            {
                isFinishedDestruction = false;
                timeStartDestroy = 0;
                boardView.CalmDown();
            }
            if (destroyedDoneCallback != null)
            {
                destroyedDoneCallback();
            }
        }

        public void OnBoardDisplayedExtraMove()
        {
            CurrentPlayer.View.SetMoves(Logic.Moves);
            // The refill shows how many moves the turn has given back, as movesPerTurn minus
            // Moves.
            CurrentPlayer.View.RefillMove(Logic.gameRules.movesPerTurn - Logic.Moves);
        }

        private void OnBoardDestroyedComplete()
        {
        }

        #endregion
        /// <summary>
        /// With no time left on a local turn (and timeups enabled), bot games return without
        /// changing state. Online, the state still becomes WaitingPlayerInput but board interaction
        /// is not reopened.
        /// </summary>
        private void WaitForPlayerInput()
        {
            if (Logic.RemainingTime == 0 && IsCurrentPlayerLocal && !services.Onboarding.DisabledTimeup)
            {
                if (IsBots(RoomGameData.MatchType))
                {
                    //If player has no moves - do nothing, opponent will shuffle or move on its own.
                    return;
                }
            }
            else
            {
                CurrentPlayer.InteractWithBoard();
            }
            State = GameClientState.WaitingPlayerInput;
        }

        /// <summary>
        /// Runs at most once per turn, as isLocalTimeup is cleared in OnTurnStart. On a local turn
        /// the active ability is cancelled, the board is locked and the time-up buzz and banner
        /// play.
        /// </summary>
        private void LocalTimeup()
        {
            Debug.LogFormat("[{0}] LocalTimeup", DateTime.Now);
            
            if (isLocalTimeup)
                return;

            isLocalTimeup = true;
            isTimerActive = false;

            if (IsCurrentPlayerLocal)
            {
                DeactivateActiveAbility();

				CurrentPlayer.DisableInteractionWithBoard();

				SoundsManager.PlaySound(SFX.SFX_TIME_BUZZ, pitch: 0.9f);
				view.effects.OnScreenEffects.ShowTimeUp(CurrentPlayer.View.isLeft);
			}

			SoundsManager.StopSound(SFX.SFX_TIME_RUNNING_OUT);

			if (IsBots(RoomGameData.MatchType))
            {
				if (!IsCurrentPlayerLocal) // For remote player need also to call for timeup after simulated turn.
					OnTimeUp(false,Logic.Turns);
            }
            else if (isRemoteTimeup && IsCurrentPlayerLocal)
            {
                OnTimeUp(true, Logic.Turns);
            }
        }

        /// <summary>
        /// The engine continues 1 s after the shared timeup, which leaves room for the banner.
        /// </summary>
        private void ShowTimeUpSequence(TimeupResponse response)
        {
            DOVirtual.DelayedCall(1, () =>
            {
                response.onDoneCallback();
            });
        }
        
        private void OnRemoteTimeup(NetworkActionTimeup actionModel)
        {
            // The message's shouldAck is passed inverted.
            OnTimeUp(!actionModel.shouldAck, actionModel.turnsLeft);
        }

        /// <summary>
        /// Accepts the server's periodic verification or asks for a full sync. Nothing is checked
        /// while the game is inactive.
        /// </summary>
        private void OnVerify(NetworkActionVerifyModel actionModel)
        {
            if (!Logic.IsActive)
                return;
            
            var matchData = actionModel.matchData;
            var engineState = actionModel.matchData.CrashRecoveryGameModel;
            
            // Don't verify if current player processing, since board might be out of sync yet !
            // also if, user is the one that needs to act - don't bother verifying, since anyway he will act.
            if (engineState.currentGameState == Logic.CurrentGameState
                && actionModel.gameStateHash == GameData.GetGameStateString(Logic) 
                || (IsCurrentPlayerLocal && State == GameClientState.WaitingPlayerInput))
            {
                //NOTE: Game is in sync! 
                RoomGameData.Players = matchData.Players;
                UpdateDisconnectionSigns(RoomGameData);
                
                // Calculate timeDelta Hack
                Debug.LogFormat("engineState timeDelta {0} Logic remainingTime (current={1})", engineState.timeDelta, Logic.RemainingTime);
                // Moves the local turn timer by the difference to the server value. Example: a
                // server timeDelta of 12 and 10 s remaining locally add 2.
                var timeDelta = engineState.timeDelta - Logic.RemainingTime;
                Logic.turnTimer.Add(timeDelta);
                Debug.LogFormat("Sync Verification success - timer updated with delta {0}", timeDelta);
                // A client still waiting at the start of its own move repeats the ready broadcast.
                if (State == GameClientState.WaitingStartMove
                        && startTurnResponse.player as PlayerLocalControl != null
                        && Logic.IsActive
                        && startTurnResponse.player as PlayerLocalControl != null
                        && Logic.IsActive)
                {
                    PhotonNetworkManager.Instance.BroadcastTurnClientReady(GameData.GetGameStateString(Logic));
                }
            }
            else 
            {
                PhotonNetworkManager.Instance.SyncGameState(true);
            }
        }

        private void OnOpponentStatus(bool status)
        {
            Debug.LogFormat("OnOpponentStatus: {0}", status);
        }

        /// <summary>
        /// Ignored when it belongs to another turn count or timeups are disabled. When an
        /// acknowledgment is required but the local clock has not run out, only isRemoteTimeup is
        /// set. The local timeout later calls back in with shouldAck true, and the acknowledgment
        /// is sent then.
        /// </summary>
        private void OnTimeUp(bool shouldAck, int turnsLeft)
        {
            Debug.LogWarningFormat("[{4}] - (shouldAck:{0} isShownTimeup:{1} Turns:{2}, timeupTurn:{3}", shouldAck, isLocalTimeup, Logic.Turns, turnsLeft, DateTime.Now);

            if (Logic.Turns != turnsLeft || services.Onboarding.DisabledTimeup)
                return;

            isRemoteTimeup = true;
            
            if (!isLocalTimeup  && shouldAck)
                return;

            if (shouldAck)
                PhotonNetworkManager.Instance.SendTimeupAck();

            State = GameClientState.Timeup;
            Debug.LogFormat("********* time up!!!!!!!!****** (while processing: {0}", IsProcessingBoard);
            CurrentPlayer.DisableInteractionWithBoard();
            
            // LocalTimeup is skipped only in bot games that already ran it; its own guard also
            // prevents a second run.
            if (!isLocalTimeup
                || !IsBots(RoomGameData.MatchType))
            {
                LocalTimeup();
            }
			
			// For the opponent's turn the buzz and banner play here, since LocalTimeup shows them
			// only on a local turn.
			if(!IsCurrentPlayerLocal)
			{
				SoundsManager.PlaySound(SFX.SFX_TIME_BUZZ, pitch: 0.9f);
				view.effects.OnScreenEffects.ShowTimeUp(CurrentPlayer.View.isLeft);
			}

            SoundsManager.StopSound(SFX.SFX_TIME_RUNNING_OUT);
            // Called last, after input is locked and the state is Timeup, so the engine's timeup
            // runs with the client already stopped.
            Logic.TimeUp();
        }

        private void OnEmoteSelected(string selectedEmoteId)
        {
            PhotonNetworkManager.Instance.BroadcastEmote(selectedEmoteId);
        }

        /// <summary>
        /// Plays the match start sound, shows the spotlights for 5 s and, after 0.5 s, brings in
        /// the characters and drops all gems. When that sequence completes the board leaves opening
        /// mode, and onOpeningSequenceComplete fires 2.5 s later.
        /// </summary>
        public Tween ShowOpeningSequence()
        {
            try
            {
                services.SoundsManager.PlayMatchStartSequence();
            }
            catch (System.Exception e)
            {
                // A failing start sound is reported and logged, and the opening sequence goes on
                // without it.
                Crashlytics.RecordCustomException("PlayMatchStartSequence error!",
                    $"Message {e.Message},Onboardgin {Onboarding.Phase}", e.StackTrace);
                Debug.LogError("PlayMatchStartSequence error! " + e.Message);
            }
            var spotlightEffect = PrefabManager.InstantiatePrefab(PrefabTypes.Composition.OpeningSequenceSpotlights);
            // The animator is disabled while the prefab is reparented and reset under this object,
            // then enabled to play from the new place.
            spotlightEffect.GetComponent<Animator>().enabled = false;
            spotlightEffect.transform.SetParent(this.transform);
            spotlightEffect.transform.localPosition = Vector3.zero;
            spotlightEffect.transform.localScale = Vector3.one;
            spotlightEffect.GetComponent<Animator>().enabled = true;
            Destroy(spotlightEffect, 5);
            var sequence = DOTween.Sequence();
            sequence.AppendInterval(0.5f);
            sequence.AppendCallback(boardView.EnterCharacters);
            sequence.AppendCallback(boardView.DropAllGems);
            sequence.OnComplete(() => //Need to prevent touches while the animations are still in progress
            {
                boardView.OpeningScene = false;
                DOVirtual.DelayedCall(2.5f, () =>
                {
                    if (onOpeningSequenceComplete != null)
                    {
                        onOpeningSequenceComplete();
                    }
                });
            });
            return sequence;
        }

        private void ResetIdleTimer()
        {
            lastActionTime = DateTime.Now;
        }

        /// <summary>
        /// Whole seconds and fractions since the last reset. Example: 2500 ms gives 2.5.
        /// </summary>
        private float GetIdleTimerPassedSeconds()
        {
            return (float)(DateTime.Now.Subtract(lastActionTime).TotalMilliseconds / 1000);
        }

        /// <summary>
        /// Stops the timer and the board and puts the client into ConcedeGame, a state that keeps
        /// RelayEvents on.
        /// </summary>
        public void LeaveGame()
        {
            GameUI.Elements.Timer.StopTimer();
            CurrentPlayer.View.SetBoosterState(BoosterState.EnergyBar);
            isTimerActive = false;
            boardView.HaltBoard();
            requestLeave = false;
            State = GameClientState.ConcedeGame;
        }

        /// <summary>
        /// Only sets a flag; Update performs the leave once relaying is on.
        /// </summary>
        public void RequestLeaveGame()
        {
            requestLeave = true;
        }

        /// <summary>
        /// Locking removes the board's click and swipe handlers and disables the left panel's
        /// ability buttons; unlocking restores both.
        /// </summary>
        public void SetGameClientLocked(bool locked)
        {
            Debug.LogWarning("Locking game client " + locked);
            SetBoardLocked(locked);
            leftPlayerView.SetAbilityButtonsInteractable(!locked);
        }

		/// <summary>
		/// Builds a test arena from the "spotlight-stars" config with 10 turns per game. It also
		/// changes the shared configuration in place: every special ability costs 0, and cell (2,
		/// 4) of the 7 by 7 control board becomes a board special. Those edits stay in the config
		/// objects.
		/// </summary>
		private ArenaItemConfig CreateMockArenaConfig()
		{
			foreach (SpecialAbilityModel ability in Configurations.logic.specialAbilities.abilities)
			{
				ability.cost = 0;
			}

			LogicModel.Row[] rows = Configurations.logic.boardControl;
			for (int r = 0; r < 7; r++)
			{
				for (int c = 0; c < 7; c++)
				{
					if (r == 2 && c == 4)
						rows[r].row[c] = SlotValueType.BoardSpecial.ToString();
				}
			}

			var mockArena = Configurations.general.GetArenaConfigById("spotlight-stars");

			var arena = new ArenaItemConfig()
			{
				id = mockArena.id,
				name = mockArena.name,
				prize = mockArena.prize,
				starsGained = mockArena.starsGained,
				starsThreshold = mockArena.starsThreshold,
				betAmount = mockArena.betAmount,
				minPlayerLevel = mockArena.minPlayerLevel,
				minVipLevel = mockArena.minVipLevel,
				tokensPerMatch = mockArena.tokensPerMatch,
				xpMultiplier = mockArena.xpMultiplier,
				infoTextPreUnlock = mockArena.infoTextPreUnlock,
				infoTextPostUnlock = mockArena.infoTextPostUnlock,

				matchRules = new MatchRulesModel()
				{
				    movesPerTurn = mockArena.matchRules.movesPerTurn,
                    turnsPerGame = 10,
					timePerTurn = mockArena.matchRules.timePerTurn,
					abilityLocked = mockArena.matchRules.abilityLocked,
					isTimer = mockArena.matchRules.isTimer
				}
			};
			return arena;
		}
	}
}
