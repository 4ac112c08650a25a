/*
 * Runs an onboarding phase as a queue of configured steps. Each step names a public method on the
 * runtime type; that method is found by reflection and invoked with the step itself. A step ends
 * when its method, or a handler it installed on game, board, place or server events, calls the
 * step's onComplete. Every step's onComplete is wired to ProceedToNextStep, so the next step
 * starts synchronously inside that call. Fields such as opponent, game, board and endTurnResponse
 * carry data between steps, so the configured order matters: SetOpponent must come before the
 * match steps, and in-game steps need OnGameReady to have set game and board.
 */
using services;
using network;
using controls;
using utils;
using Match3Engine.Responses;
using System.Reflection;
using Match3Engine.Models;
using Match3Engine;
// using network.api;
using ui;
using ui.screens;
using view;
using view.effects;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Match3Engine.Data;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
// using network.api.calls;
// using controls.serverevent;
// using controls.serverevent.models;
// using network.api.profile;
using UnityEngine;

namespace onboarding
{
    // This class handles game events and popups, and the interactive tutorials.
    // For each step, the first parameter is the function name and the second is the function parameters.
    public class OnboardingPhaseBase
    {
        /// <summary>
        /// Wires each queued step's onComplete to ProceedToNextStep and creates the text bubble,
        /// menus host and spot highlight prefabs, leaving the host and highlight hidden. It does
        /// not start the first step; OnboardingPhaseFirstGame's constructor does that by calling
        /// ProceedToNextStep.
        /// </summary>
        protected OnboardingPhaseBase(Action proceedCallback, OnboardingStep[] configSteps)
        {
            onDoneCallback = proceedCallback;
            steps = new Queue<OnboardingStep>(configSteps);
            foreach (var step in steps)
            {
                // Each invocation of a step's onComplete advances exactly one step, so a step
                // whose completion fires twice also consumes the step after it.
                step.onComplete += () =>
                {
                    ProceedToNextStep();
                };
            }
            gameTextBubble = PrefabManager.InstantiatePrefab<OnboardingTextBubbleController>(PrefabTypes.OnBoardingPrefabs.OnboardingTextBubble);
            host = PrefabManager.InstantiatePrefab<OnBoardingMenusHost>(PrefabTypes.OnBoardingPrefabs.MenusHost);
            spotHighlight = PrefabManager.InstantiatePrefab<SpotHighlightFocus>(PrefabTypes.OnBoardingPrefabs.SpotHighlight);
            spotHighlight.gameObject.SetActive(false);
            spotHighlight.transform.position = Vector3.zero;
            host.gameObject.SetActive(false);
            gameEventStats = new Dictionary<string, object>();
        }

        protected const bool LOG = true;

        protected string highlightHostText;

        /// <summary>
        /// Set by OnTurnEnd while HoldTurnEnd is diverting turn-end events; ContinueTurnEnd later
        /// hands it to the game.
        /// </summary>
        protected EndTurnResponse endTurnResponse;

        protected StartTurnResponse startTurnResponse;


        /// <summary>
        /// Filled by SetOpponent; ShowMatchMaking and HideMenuOpenTutorialGame dereference it, so
        /// they fail if SetOpponent has not run first.
        /// </summary>
        protected OnboardingOpponentInfo opponent;

        protected Action onDoneCallback;

        protected Queue<OnboardingStep> steps;


        protected OnboardingStep currentStep;

        /// <summary>
        /// Index sent with each tutorial_step event; only steps whose method is actually looked up
        /// and run increment it, skipped steps do not.
        /// </summary>
        protected int stepCounter = 0;

        protected OnboardingTextBubbleController gameTextBubble;

        protected OnBoardingMenusHost host;

        /// <summary>
        /// Stays null until OnGameReady fires, as does board, so steps that touch the game or board
        /// must come after the tutorial game has started.
        /// </summary>
        protected GameClientSide game;

        protected BoardView board;

        protected SpotHighlightFocus spotHighlight;

        /// <summary>
        /// Pending delayed hint scheduled by CheckHintsOnMoveStart, kept so the next move start can
        /// kill it.
        /// </summary>
        protected Tween delayedCallTween;
        protected Tween highlightSpecialGemTween;

        /// <summary>
        /// Taken when the tutorial game is opened and subtracted in MatchEndPopup_Phase to report
        /// game_duration.
        /// </summary>
        private System.DateTime gameStartedTimestamp;

        protected Dictionary<string, object> gameEventStats;

        /// <summary>
        /// A value of -1 means the spawn settings were never saved; OnGameReady stores the three
        /// original values only when createMoreCombos is set, and Cleanup restores them only in
        /// that case.
        /// </summary>
        private int chainReactionChance = -1;
        private int wantedPossibleMatchesMax;
        private int wantedPossibleSpecialMatchesMax;

        /// <summary>
        /// One less than the configured turn param; CheckIfReachedTargetTurn compares it with
        /// turnsPerGame minus Logic.Turns.
        /// </summary>
        protected int targetTurn = -1;

        /// <summary>
        /// Current player's score when move watching starts; a move counts once the score rises
        /// above it.
        /// </summary>
        protected int scoreBeforeMove = -1;

        /// <summary>
        /// When set, ProceedToNextStep discards queued steps until it reaches one with this
        /// function name, which then runs and clears it.
        /// </summary>
        public string jumpToStepName;

        /// <summary>
        /// Makes MatchEndPopup end the phase at once instead of waiting for the game-end event.
        /// </summary>
        public bool IsForceQuit;

        protected OnboardingDarkOverlay onboardingDarkOverlay;

        /// <summary>
        /// Dequeues the next step and skips it if its skipStep flag is set or a jump target is
        /// pending. Otherwise it resets board callbacks and per-step UI, reports the step, then
        /// invokes the method named by the step. With the queue empty it runs Cleanup and then the
        /// done callback. Skipping recurses, adding one stack frame per skipped step.
        /// </summary>
        public void ProceedToNextStep()
        {
            if (currentStep != null)
            {
                Debug.LogWarning("Completed " + currentStep.functionName);
            }
            if (steps.Count > 0)
            {
                OnboardingStep currentStep = steps.Dequeue();

                bool force = IsForceSkip(currentStep.functionName);
                // Skip steps that should be skipped
                if (force)
                {
                    Debug.LogFormat("Force Skipping {0}", currentStep.functionName);
                }
                // Skipped steps are removed without running their method or counting towards
                // stepCounter.
                if (currentStep.skipStep || force)
                {
                    ProceedToNextStep();
                    return;
                }

                // Reaching here means the jump target, if any, was matched, so clearing it lets
                // the following steps run normally.
                this.jumpToStepName = null;

                this.currentStep = currentStep;
                // Stop intantly, we don't want anything from the old step to fire up during callbacks
                if (this.board != null)
                {
                    // Callbacks from the previous step are dropped before the new method runs, so
                    // a late explosion, calm-down or move start cannot complete the wrong step.
                    this.board.OnCellExplode = null;
                    this.board.OnBoardCalmDown = null;
                    this.board.OnMoveStart = null;
                }
                // Setup the next step text bubble to point correct
                if (this.gameTextBubble != null)
                {
                    this.gameTextBubble.InitForStep(currentStep);
                }
                // The JObject indexer yields null for a missing key, so steps without these params
                // keep the current highlight size. spotHighlightSizeX, read together with
                // spotHighlightSizeY, is used only when spotHighlightSize is absent.
                if (currentStep.functionParams != null && currentStep.functionParams["spotHighlightSize"] != null)
                {
                    this.spotHighlight.SetSize((float)currentStep.functionParams["spotHighlightSize"]);
                }
                else if (currentStep.functionParams != null && currentStep.functionParams["spotHighlightSizeX"] != null)
                {
                    this.spotHighlight.SetSize((float)currentStep.functionParams["spotHighlightSizeX"], (float)currentStep.functionParams["spotHighlightSizeY"]);
                }
                if (this.spotHighlight != null)
                {
                    this.spotHighlight.KillTween();
                }
                // We will call the method with the name (and context)
                Type type = this.GetType();
                // Type.GetMethod(string) searches the public methods of the runtime type, so a
                // subclass adds steps by declaring public methods that take one OnboardingStep. A
                // name with several overloads raises AmbiguousMatchException here, outside the try
                // block.
                MethodInfo method = type.GetMethod(currentStep.functionName);
                object[] parameters = new object[] { currentStep };
                // Actual proceeding call:
                Log(currentStep.functionName);
                // The analytics event is sent before the method runs, so a step is reported even
                // if its method then throws.
                if (MainUser.Instance.ShouldSendTutorialStepEvents())
                {
                    Dictionary<string, object> parameters2 = new Dictionary<string, object>
                        {
                            { "phase", (int)Onboarding.Phase },
                            { "step", this.stepCounter },
                            { "step_name", currentStep.functionName }
                        };
                    Singleton<MetaGameServerManager>.Instance.ReportEvent("tutorial_step", parameters2);
                }
                this.stepCounter++;
                Debug.Log("OnBoarding: Calling method " + currentStep.functionName);
                if (method != null)
                {
                    // An exception is only logged. Unless the method completed the step before
                    // throwing, nothing advances the queue and the phase waits at this step.
                    try
                    {
                        method.Invoke(this, parameters);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogErrorFormat("OnBoarding: Method exception {0} ({1})", new object[] { currentStep.functionName, ex });
                    }
                }
                else
                {
                    // A missing method likewise leaves the sequence halted at this step, with the
                    // step already reported and counted.
                    Debug.LogError("OnBoarding: Method not found " + currentStep.functionName);
                    return;
                }
            }
            else
            {
                // Cleanup runs before the done callback, so spawn settings are restored and the
                // onboarding prefabs destroyed first.
                Cleanup();
                this.onDoneCallback.Invoke();
            }
        }


        #region Timing

        /// <summary>
        /// Block the end turn until we are ready - then continue it 
        /// </summary>
        /// <param name="step"></param>
        public void HoldTurnEnd(OnboardingStep step)
        {
            // Swaps the game's turn-end handler for OnTurnEnd. The step does not complete here but
            // when the next turn ends, and the game does not see that turn end until
            // ContinueTurnEnd forwards it.
            game.Logic.onTurnEnd -= game.OnTurnEnd;
            game.Logic.onTurnEnd += OnTurnEnd;
        }

        /// <summary>
        /// Puts the game's handler back, so only one turn end is intercepted. It keeps the response
        /// for ContinueTurnEnd and completes whichever step is current at that moment.
        /// </summary>
        protected void OnTurnEnd(EndTurnResponse response)
        {
            game.Logic.onTurnEnd -= OnTurnEnd;
            game.Logic.onTurnEnd += game.OnTurnEnd;
            this.endTurnResponse = response;
            currentStep.onComplete();
        }


        /// <summary>
        /// Pairs with HoldTurnEnd: hands the stored response to the game's own handler, then
        /// completes at once.
        /// </summary>
        public void ContinueTurnEnd(OnboardingStep step)
        {
            game.OnTurnEnd(this.endTurnResponse);
            step.onComplete();
        }

        public void SetOpponent(OnboardingStep step)
        {
            // Opponent data comes from the "oppponent" param; the skin is applied to the host only
            // when skinId is given.
            JToken opponent = step.functionParams["oppponent"];
            this.opponent = new OnboardingOpponentInfo { name = (string)opponent["name"], skinId = (string)opponent["skinId"], trophies = (int)opponent["trophies"], showId = (string)opponent["showId"] };
            if (this.opponent.skinId != null)
            {
                this.host.SetSkin(this.opponent.skinId);
            }
            step.onComplete();
        }

        public void DisableAI(OnboardingStep step)
        {
            // The remote player must be a PlayerAIControl for the cast to yield an object.
            // OnPlayerClicked in the first-game phase clears this override again.
            PlayerAIControl player = game.RemotePlayer as PlayerAIControl;
            player.Override = true;
            step.onComplete();
        }

        /// <summary>
        /// Presents the host over the home screen and completes only when the player presses Play.
        /// Arena clicks are disabled once the host has entered, and the text plays after
        /// hostAppearDelay seconds. Closing the bubble lifts the studio item and both cameras under
        /// the host and pulses the Play button. The Play override then restores everything and
        /// completes the step.
        /// </summary>
        public void HomeScreenStudioHighlight(OnboardingStep step)
        {
            AppManager.Instance.flow.topBar.SetEnable(false);
            var arenaSelector = AppManager.Flow.GetSection(AppPlace.Home).GetComponent<ArenaSelectView>();
            Transform studioItem = arenaSelector.transform.Find("StudioItem");
            Transform camera1 = arenaSelector.transform.Find("CameraLeft");
            Transform camera2 = arenaSelector.transform.Find("CameraRight");
            host.Enter(false, true).OnComplete(delegate ()
            {
                arenaSelector.EnableClicks(false);
            });
            // The progress element is lifted under the host here and returned in the Play handler
            // under the same condition.
            if (step.functionParams["highlightOnboardingProgress"] != null && (bool)step.functionParams["highlightOnboardingProgress"])
            {
                SetParent(arenaSelector.onboardingProgress.transform, host.transform);
            }
            DOVirtual.DelayedCall((float)step.functionParams["hostAppearDelay"], delegate ()
            {
                host.ShowHost().OnComplete(delegate ()
                {
                    host.ParseAndPlayText(step, true);
                });
            });
            host.OnCloseBubbleStart = delegate ()
            {
                SetParent(studioItem, host.transform);
                SetParent(camera1, host.transform);
                SetParent(camera2, host.transform);
                host.HideHost();
                // Tagged "PlayButton" so the Play handler, or WaitForMainMenuPlayClick, can stop
                // this endless scale loop with DOTween.Kill.
                studioItem.Find("ButtonPlay").transform.DOScale(Vector3.one * 1.1f, 1).SetLoops(-1, LoopType.Yoyo).SetId("PlayButton").SetEase(Ease.InOutSine);
            };
            arenaSelector.overridePlayButtonClick = delegate
            {
                // Replaced with a no-op at once, so further Play taps during the 0.2 s delay do
                // nothing; the override is cleared when the delay ends.
                arenaSelector.overridePlayButtonClick = delegate
                {
                };
                host.Exit();
                DOVirtual.DelayedCall(0.2f, delegate ()
                {
                    arenaSelector.overridePlayButtonClick = null;
                    AppManager.Flow.topBar.ToggleInteractivity(true);

                    // Sibling indices 1 to 3 put the moved items back in order under the arena
                    // selector, and SetParent also resets their scale and z.
                    SetParent(studioItem, arenaSelector.transform, 1);
                    SetParent(camera1, arenaSelector.transform, 2);
                    SetParent(camera2, arenaSelector.transform, 3);
                    if (step.functionParams["highlightOnboardingProgress"] != null && (bool)step.functionParams["highlightOnboardingProgress"])
                    {
                        SetParent(arenaSelector.onboardingProgress.transform, arenaSelector.transform);
                    }
                    DOTween.Kill("PlayButton");
                    // Unless supressPlayClick is true, the normal Play action runs after the
                    // override has been removed.
                    if (step.functionParams["supressPlayClick"] == null || !(bool)step.functionParams["supressPlayClick"])
                    {
                        arenaSelector.OnPlayClicked();
                    }
                    this.currentStep.onComplete();
                });
            };
        }

        /// <summary>
        /// Shows the matchmaking popup with an opponent built from a copy of the local user state
        /// overwritten with the SetOpponent data. After a one-second delay it starts the popup's
        /// end sequence and completes when that sequence reports done. The match data built here is
        /// handed only to the popup.
        /// </summary>
        public void ShowMatchMaking(OnboardingStep step)
        {
            MatchmakingInProgressPopup popup = AppManager.Flow.GoToPlace(AppPlace.PopupMatchMakingWaiting).GetComponent<MatchmakingInProgressPopup>();
            ArenaItemConfig arena = Configurations.GetArenaById(this.opponent.showId);
            UserState myUserState = MainUser.Instance.GetUserState();
            UserState newUser = myUserState.Clone();
            newUser.userName = this.opponent.name;
            newUser.country = "US";
            newUser.trophies = this.opponent.trophies;
            newUser.skinId = this.opponent.skinId;
            newUser.userId = "TUTORIAL";
            newUser.fbUserId = null;
            newUser.picUrl = null;
            popup.StartTrainingState();
            // Seed keeps the low 31 bits of DateTime.Now.Ticks, so it is always a non-negative
            // int; ticks of 0x180000005 give 5.
            Match3GameData match3GameData = new Match3GameData
            {
                Seed = (int)(2147483647L & DateTime.Now.Ticks),
                MatchType = MatchType.Training,
                ShowSettings = arena
            };
            Dictionary<BoardAbilityType, int> boardAbilities = new Dictionary<BoardAbilityType, int>();
            match3GameData.AddPlayer(MainUser.Instance.GetUserState(), SpecialAbilityType.None, boardAbilities);
            match3GameData.AddPlayer(newUser, SpecialAbilityType.None, boardAbilities);
            popup.SetOpponentView(newUser);
            DOVirtual.DelayedCall(1.0f, () => popup.ShowEndSequenceAfterMatchFound(match3GameData, () => step.onComplete()));
        }

        /// <summary>
        /// Starts the tutorial match on the academy-room rules and waits. The step completes only
        /// after OnGameReady hooks the game's opening sequence. The start time recorded here feeds
        /// the duration reported at game end.
        /// </summary>
        public void HideMenuOpenTutorialGame(OnboardingStep step)
        {
            gameStartedTimestamp = DateTime.UtcNow;
            ArenaItemConfig arena = Configurations.general.GetArenaConfigById(this.opponent.showId);
            // The match rules on the returned arena config are replaced, and turnsPerGame is
            // optionally overridden by the step's turns param.
            arena.matchRules = Configurations.general.GetMatchRulesById("academy-room");
            if (step.functionParams["turns"] != null)
            {
                arena.matchRules.turnsPerGame = (int)step.functionParams["turns"];
            }
            Match3GameData match3GameData = new Match3GameData
            {
                Seed = (int)(2147483647L & DateTime.Now.Ticks),
                MatchType = MatchType.Training,
                IsTutorial = true,
                ShowSettings = arena
            };
            UserState myUserState = MainUser.Instance.GetUserState();
            UserState newUser = myUserState.Clone();
            newUser.playerLevel = 1;
            newUser.userName = this.opponent.name;
            newUser.country = "US";
            newUser.skinId = this.opponent.skinId;
            newUser.trophies = this.opponent.trophies;
            newUser.userId = "TUTORIAL";
            newUser.fbUserId = null;
            newUser.picUrl = null;
            // The opponent profile, with player level forced to 1, is also stored as MainUser's
            // practiceState.
            MainUser.Instance.practiceState = newUser;
            Dictionary<BoardAbilityType, int> boardAbilities = Configurations.general.GetArenaConfigById(this.opponent.showId).matchRules.boardAbilities;
            // Only the local player gets a special ability, and only while Onboarding.IsInAcademy
            // is true.
            match3GameData.AddPlayer(MainUser.Instance.GetUserState(), Onboarding.IsInAcademy ? Onboarding.trainingSpecialAbility : SpecialAbilityType.None, boardAbilities);
            match3GameData.AddPlayer(newUser, SpecialAbilityType.None, boardAbilities);
            AppManager.Instance.StartGame(match3GameData);
            Match3Game.gameReady += OnGameReady;
        }

        /// <summary>
        /// Runs once when the tutorial game is ready. It caches game and board for later steps,
        /// makes player 0 current and detaches the game's own local game-end handler, leaving game
        /// end to handlers such as MatchEndPopup's. It also creates the dark overlay, hidden.
        /// </summary>
        private void OnGameReady()
        {
            Match3Game.gameReady -= OnGameReady;
            bool createMoreCombos = false;
            if (currentStep.functionParams["createMoreCombos"] != null)
            {
                createMoreCombos = (bool)currentStep.functionParams["createMoreCombos"];
            }
            this.game = AppManager.Instance.activeGame.game;
            this.game.Logic.SetCurrentPlayerIndex(0);
            this.game.Logic.onGameEnd -= this.game.OnLocalGameEnd;
            this.board = this.game.boardView;
            this.gameTextBubble.transform.SetParent(this.game.transform);
            // The lambda reads currentStep when the opening sequence finishes, so it completes
            // whichever step is current then.
            game.onOpeningSequenceComplete += () => currentStep.onComplete();
            if (createMoreCombos)
            {
                // The original spawn settings are saved before BoostLocalSpawning starts
                // overwriting them each turn; a chainReactionChance other than -1 tells Cleanup to
                // restore them.
                this.wantedPossibleMatchesMax = Match3Engine.GameLogic.configData.spawnEngine.wantedPossibleMatchesMax;
                this.wantedPossibleSpecialMatchesMax = Match3Engine.GameLogic.configData.spawnEngine.wantedPossibleSpecialMatchesMax;
                this.chainReactionChance = Match3Engine.GameLogic.configData.chainReactionChance;
                this.game.Logic.onTurnStart += BoostLocalSpawning;
            }
            foreach (PlayerUI player in GameUI.Players)
            {
                player.HideHelperButtons();
            }

            onboardingDarkOverlay = PrefabManager.InstantiatePrefab<OnboardingDarkOverlay>(PrefabTypes.OnBoardingPrefabs.OnboardingDarkOverlay);
            onboardingDarkOverlay.Init();

            onboardingDarkOverlay.gameObject.SetActive(false);
        }

        protected void Log(string text)
        {
            Debug.LogWarningFormat("ONBOARDING {0} : {1} , at {2}", Onboarding.Phase, text, AppManager.Flow.CurrentPlace);
        }

        /// <summary>
        /// Sets the lock on every slot's drag under the board; UnlockArea and
        /// UnlockCellAndRestrictMotion can then reopen selected slots.
        /// </summary>
        protected void ToggleSlotDragsLock(bool locked)
        {
            SlotDrag[] slotDrags = board.GetComponentsInChildren<SlotDrag>();
            foreach (SlotDrag slotDrag in slotDrags)
            {
                slotDrag.locked = locked;
            }
        }

        /// <summary>
        /// Unlocks an inclusive rectangle with x as the first slot index. For example, topLeft
        /// (1,2) and bottomRight (2,3) open (1,2), (1,3), (2,2) and (2,3). If topLeft exceeds
        /// bottomRight on either axis, nothing is unlocked.
        /// </summary>
        protected void UnlockArea(Point topLeft, Point bottomRight)
        {
            for (int i = topLeft.x; i <= bottomRight.x; i++)
            {
                for (int j = topLeft.y; j <= bottomRight.y; j++)
                {
                    board.GetSlotView(i, j).GetComponent<SlotDrag>().locked = false;
                }
            }
        }

        /// <summary>
        /// Applied 0.2 s later, so it overrides a full lock issued during that delay. The cell may
        /// then only be dragged in the single given direction.
        /// </summary>
        protected void UnlockCellAndRestrictMotion(Point cellPosition, Point restrictDirection)
        {
            DOVirtual.DelayedCall(0.2f, delegate
            {
                board.GetSlotView(cellPosition).GetComponent<SlotDrag>().locked = false;
                board.GetSlotView(cellPosition).GetComponent<SlotDrag>().SetRestrictions(new List<Point> { restrictDirection });
            });
        }

        /// <summary>
        /// Records the score and diverts move-start events to OnMoveStart. The step completes on
        /// the first move that raises the current player's score; moves that score nothing leave
        /// the diversion in place.
        /// </summary>
        protected void ContinueOnPlayerMadeMoveStart(OnboardingStep step, bool onlySuccessful = true)
        {
            Debug.LogWarning("ContinueOnPlayerMadeMoveStart");
            scoreBeforeMove = game.CurrentPlayer.Score;

            game.Logic.onPlayerMoveStart -= game.OnPlayerMoveStart;
            game.Logic.onPlayerMoveStart += OnMoveStart;
        }

        /// <summary>
        /// The game always receives the move first. Only a score increase restores its direct
        /// handler, unpauses the game and completes the current step.
        /// </summary>
        protected void OnMoveStart(PlayerMoveStartResponse response)
        {
            Debug.LogWarning("OnMoveStart");
            game.OnPlayerMoveStart(response);
            if (game.CurrentPlayer.Score > scoreBeforeMove)
            {
                game.Logic.onPlayerMoveStart += game.OnPlayerMoveStart;
                game.Logic.onPlayerMoveStart -= OnMoveStart;
                game.TogglePause(false);
                currentStep.onComplete();
            }
        }

        /// <summary>
        /// Waits until turnsPerGame minus Logic.Turns equals turn minus one. With 10 turns per game
        /// and turn 3, targetTurn is 2, and the step completes when Turns is 8. The check also runs
        /// once immediately, so a turn already reached completes at once.
        /// </summary>
        public void WaitTillTurn(OnboardingStep step)
        {
            targetTurn = (int)step.functionParams["turn"];
            targetTurn--;
            game.Logic.onTurnStart += CheckIfReachedTargetTurn;
            bool reachedAtStart = game.Logic.gameRules.turnsPerGame - game.Logic.Turns == targetTurn;
            CheckIfReachedTargetTurn(default(StartTurnResponse));
            // With postponedWait, the step completes right away when the turn is not yet reached.
            // The turn-start subscription stays, so reaching the turn later completes whatever
            // step is current then.
            if (!reachedAtStart && step.functionParams["postponedWait"] != null && (bool)step.functionParams["postponedWait"])
            {
                step.onComplete();
            }
        }

        /// <summary>
        /// Listens only for future unlock events. OnShowUnlocked completes the step when an index
        /// at or above showIndex is unlocked, so a show unlocked earlier does not end the wait.
        /// </summary>
        public void WaitTillShowUnlocked(OnboardingStep step)
        {
            ArenaSelectView arenaSelector = AppManager.Flow.GetSection(AppPlace.Home).GetComponent<ArenaSelectView>();

            arenaSelector.onShowUnlocked += OnShowUnlocked;
        }

        public void OnShowUnlocked(int showIndex)
        {
            if (showIndex >= (int)currentStep.functionParams["showIndex"])
            {
                ArenaSelectView arenaSelector = AppManager.Flow.GetSection(AppPlace.Home).GetComponent<ArenaSelectView>();
                arenaSelector.onShowUnlocked -= OnShowUnlocked;
                currentStep.onComplete();
            }
        }

        /// <summary>
        /// Reparents with a unit local scale and zero local z. The default sibling index of -1
        /// leaves the object where Unity places it on reparenting, as the last child.
        /// </summary>
        private void SetParent(Transform objectToMove, Transform newParent, int siblingIndex = -1)
        {
            objectToMove.SetParent(newParent);
            objectToMove.localScale = Vector3.one;
            objectToMove.localPosition = new Vector3(objectToMove.localPosition.x, objectToMove.localPosition.y, 0);
            if (siblingIndex > -1)
            {
                objectToMove.SetSiblingIndex(siblingIndex);
            }
        }

        /// <summary>
        /// Tells the server the phase is finished without a callback and completes immediately,
        /// without waiting for the reply.
        /// </summary>
        public void FinishPhase(OnboardingStep step)
        {
            Singleton<MetaGameServerManager>.Instance.FinishOnboardingPhase(null);
            step.onComplete();
        }

        /// <summary>
        /// Completes at once if the current place already matches the place param. If the current
        /// place equals autoEnterIfInPlace, it navigates there and completes without waiting for
        /// the change. Otherwise WhenPlaceChange completes it on arrival. In those two branches the
        /// place must name an AppPlace member, or Enum.Parse throws.
        /// </summary>
        public void WaitTillPlaceEntered(OnboardingStep step)
        {
            string currentWaitingPlace = (string)currentStep.functionParams["place"];
            string currentPlace = AppManager.Flow.CurrentPlace.ToString();
            if (currentWaitingPlace == currentPlace)
            {
                currentStep.onComplete();
                return;
            }
            else if (step.functionParams["autoEnterIfInPlace"] != null && currentPlace == (string)step.functionParams["autoEnterIfInPlace"])
            {
                AppPlace place_ = (AppPlace)Enum.Parse(typeof(AppPlace), currentWaitingPlace);
                AppManager.Flow.GoToPlace(place_);
                currentStep.onComplete();
            }
            else
            {
                AppPlace place = (AppPlace)Enum.Parse(typeof(AppPlace), currentWaitingPlace);
                AppManager.Flow.PlaceChanged += WhenPlaceChange;
            }
        }

        /// <summary>
        /// Navigates to the place param and completes through WhenPlaceChange. The handler is
        /// attached before GoToPlace, so a change raised during that call is still caught.
        /// </summary>
        public void GoToPlace(OnboardingStep step)
        {
            string currentWaitingPlace = (string)currentStep.functionParams["place"];
            AppPlace place = (AppPlace)Enum.Parse(typeof(AppPlace), currentWaitingPlace);
            if (AppManager.Flow.CurrentPlace != place)
            {
                AppManager.Flow.PlaceChanged += WhenPlaceChange;
                AppManager.Flow.GoToPlace(place);
            }
            else
            {
                currentStep.onComplete();
            }
        }

        /// <summary>
        /// Ignores changes to other places. On the awaited place it detaches itself and completes
        /// 0.1 s later.
        /// </summary>
        public void WhenPlaceChange(AppPlace current, AppPlace old)
        {
            string currentWaitingPlace = (string)currentStep.functionParams["place"];
            Debug.Log("WhenPlaceChange " + current.ToString() + " / " + currentWaitingPlace);
            if (current.ToString().Equals(currentWaitingPlace))
            {
                AppManager.Flow.PlaceChanged -= WhenPlaceChange;
                DOVirtual.DelayedCall(0.1f, delegate ()
                {
                    currentStep.onComplete();
                });
            }
        }

        #endregion


        /// <summary>
        /// Show the end match popup and finish the game with the correct amount of currency + stars
        /// </summary>
        /// <param name="step"></param>
        public void MatchEndPopup(OnboardingStep step)
        {
            // With IsForceQuit, the phase end runs now and Cleanup follows; the step itself is
            // completed later by OnServerResponse.
            if (IsForceQuit)
            {
                MatchEndPopup_Phase();
                Cleanup();
                IsForceQuit = false;
                return;
            }

            // Otherwise it waits for the game end, whose local handler OnGameReady removed. This
            // subscription is not removed here.
            game.Logic.onGameEnd += MatchEndPopup_Phase;
        }



        /// <summary>
        /// Requests phase completion from the server with OnServerResponse as callback. It then
        /// reports both scores, a win flag that is false on a tie, the phase number and the seconds
        /// since HideMenuOpenTutorialGame.
        /// </summary>
        public void MatchEndPopup_Phase()
        {
            Singleton<MetaGameServerManager>.Instance.FinishOnboardingPhase(OnServerResponse);
            TimeSpan timeSpan = DateTime.UtcNow.Subtract(gameStartedTimestamp);
            gameEventStats["player_score"] = game.localPlayer.Score;
            gameEventStats["ai_score"] = game.RemotePlayer.Score;
            gameEventStats["won"] = game.localPlayer.Score > game.RemotePlayer.Score;
            gameEventStats["game_number"] = (int)Onboarding.Phase;
            gameEventStats["game_duration"] = timeSpan.TotalSeconds;
            if (MainUser.Instance.ShouldSendTutorialStepEvents())
            {
                Singleton<MetaGameServerManager>.Instance.ReportEvent("tutorial_game_end", gameEventStats);
            }
        }

        /// <summary>
        /// On success, the current step is completed before the result is shown, so the following
        /// steps start first. The result counts a tie as Player2Win. A failed response completes
        /// nothing and the sequence waits.
        /// </summary>
        private void OnServerResponse(MetaGameNetworkResponse response)
        {
            if (response.isSuccessful)
            {
                currentStep.onComplete();
                GameResultModel model = new GameResultModel
                {
                    coinsEarned = (int)response.responseData["coinsEarned"],
                    trophiesEarned = (int)response.responseData["trophiesEarned"],
                    starsCollected = (int)response.responseData["starsCollected"],
                    resultState = (game.localPlayer.Score > game.RemotePlayer.Score ? GameState.Player1Win : GameState.Player2Win)
                };
                this.game.OnTutorialGameEnd(model);
            }
        }

        /// <summary>
        /// Uses the same expression WaitTillTurn evaluated. Once it matches, the handler
        /// unsubscribes itself, so it completes a step only once.
        /// </summary>
        protected void CheckIfReachedTargetTurn(StartTurnResponse obj)
        {
            if (game.Logic.gameRules.turnsPerGame - game.Logic.Turns == targetTurn)
            {
                game.Logic.onTurnStart -= CheckIfReachedTargetTurn;
                currentStep.onComplete();
            }
        }

        /// <summary>
        /// Kills any pending hint and clears the shown one on every move start. On the local
        /// player's turn, it schedules a 3.5 s hint for the first possible move with a high-rank
        /// outcome, and shows none if no move has one.
        /// </summary>
        protected void CheckHintsOnMoveStart(PlayerMoveStartResponse obj)
        {
            if (delayedCallTween != null)
            {
                delayedCallTween.Kill();
            }
            board.ClearHintTween();

            if (game.localPlayer != game.CurrentPlayer)
            {
                return;
            }

            foreach (PossibleMoveModel move in game.Logic.currentPossibleMoves)
            {
                foreach (ComboModel combo in move.outcomes)
                {
                    if (!combo.isHighRank)
                    {
                        continue;
                    }

                    delayedCallTween = DOVirtual.DelayedCall(3.5f, delegate ()
                    {
                        board.ShowHint(move);
                    });
                    return;
                }
            }
        }


        // Reset Spawning configuration
        protected void Cleanup()
        {
            // Restores only what OnGameReady saved. DestroyImmediate then removes the onboarding
            // objects at once, and the booster lock is lifted.
            if (chainReactionChance != -1)
            {
                Match3Engine.GameLogic.configData.spawnEngine.wantedPossibleMatchesMax = wantedPossibleMatchesMax;
                Match3Engine.GameLogic.configData.spawnEngine.wantedPossibleSpecialMatchesMax = wantedPossibleSpecialMatchesMax;
                Match3Engine.GameLogic.configData.chainReactionChance = chainReactionChance;
            }
            if (gameTextBubble != null)
            {
                GameObject.DestroyImmediate(gameTextBubble.gameObject);
            }
            if (host != null)
            {
                GameObject.DestroyImmediate(host.gameObject);
            }
            if (onboardingDarkOverlay != null)
            {
                GameObject.DestroyImmediate(onboardingDarkOverlay.gameObject);
            }
            Onboarding.IsBoosterLocked = false;
        }

        // We force the second turn to be good for the player, same for combo engine
        private void BoostLocalSpawning(StartTurnResponse obj)
        {
            Debug.LogWarning("Bootst Local Spawnning " + game.CurrentPlayer + "," + game.Logic.CurrentTurn + "," + (game.LocalPlayer == game.CurrentPlayer));
            // Runs at every turn start once createMoreCombos has hooked it. On the local turn it
            // forces the next combo with about 75% chance, or always when the local player trails,
            // and sets chain reactions to 100. On the opponent's turn it turns forced combos off
            // and sets chains to 0.
            if (game.LocalPlayer == game.CurrentPlayer)
            {
                if (UnityEngine.Random.value < 0.75f || game.CurrentPlayer.Score < game.CurrentOpponent.Score)
                {
                    Debug.Log("set force combo to true");
                    game.Logic.spawningEngine.ForceNextCombo = true;
                }
                Match3Engine.GameLogic.configData.chainReactionChance = 100;
            }
            else
            {
                game.Logic.spawningEngine.ForceNextCombo = false;
                Match3Engine.GameLogic.configData.chainReactionChance = 0;
            }
        }

        /// <summary>
        /// True while a jump target is set and this step is not it. For example, with
        /// jumpToStepName ShowWelcomeMessage, every earlier step is dropped. If no queued step has
        /// that name, all remaining steps are dropped and the phase ends.
        /// </summary>
        bool IsForceSkip(string functionName)
        {
            return !string.IsNullOrEmpty(this.jumpToStepName) && functionName != jumpToStepName;
        }

        public void SkipTutorial(GameResultModel gameResult)
        {
        }

        private static bool movedSchool = false;
    }
}
