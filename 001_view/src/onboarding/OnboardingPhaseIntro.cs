/*
 * Runs the opening onboarding phase, with each public method acting as a handler for one
 * configured step of the tutorial match. The constructor hands the base the step list from
 * `Configurations.onboarding.steps_opening` and starts the first step at once. Each handler locks
 * or unlocks slot dragging, pauses or resumes the game, drives the host character, the dark
 * overlay and DOTween animations, and then finishes through `step.onComplete` or
 * `currentStep.onComplete`. The finish is often deferred into board callbacks (`OnMoveStart`,
 * `OnCellExplode`, `OnBoardCalmDown`) or host callbacks (`OnCloseBubbleStart`,
 * `OnSentenceSwitch`). These callbacks are shared fields, so each step overwrites what an earlier
 * step assigned.
 */
using System;
using System.Collections.Generic;
using controls;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Match3Engine.Data;
using services;
using UnityEngine;
using utils;
using Match3Engine;
using Match3Engine.Models;
using view;
// using view.core;
using view.effects;

namespace onboarding
{
    public class OnboardingPhaseIntro : OnboardingPhaseBase
    {
        /// <summary>
        /// Hides the top bar before the first step runs, so the tutorial board is shown without it.
        /// `ProceedToNextStep` is called from the constructor itself, so creating the phase is
        /// enough to start the tutorial.
        /// </summary>
        public OnboardingPhaseIntro(Action proceedCallback) : base(proceedCallback, Configurations.onboarding.steps_opening)
        {
            AppManager.Instance.flow.topBar.SetEnable(false);
            ProceedToNextStep();
            // The shared stats entry is set only after `ProceedToNextStep` has been called.
            gameEventStats["used_ability"] = false;
        }


        /// <summary>
        /// Finishes at once with no setup, so a configured step naming this method passes straight
        /// through.
        /// </summary>
        public void BeforeFirstGameStart(OnboardingStep step)
        {
            step.onComplete();
        }

        public void InitializeGame(OnboardingStep step)
        {
            // The remote player must be a `PlayerAIControl`. Otherwise `as` yields null and the
            // first analyzer access throws.
            PlayerAIControl player = game.RemotePlayer as PlayerAIControl;
            // Values in `functionParams` are unboxed with direct casts, so "aiLevel" must be
            // stored as a boxed float and "isBadPlay" as a boxed bool. A boxed double or int would
            // throw `InvalidCastException`.
            float aiLevel = (float)step.functionParams["aiLevel"];

            // In bad-play mode the configured level is reused, truncated to int, as the argument
            // to `SetBadPlay`, while the AI level is pinned to 1. For example, aiLevel 2.7 gives
            // `SetBadPlay(2)`.
            if ((bool)step.functionParams["isBadPlay"])
            {
                Log("Setting bad play");
                player.analyzer.SetBadPlay((int)aiLevel);
                player.analyzer.SetAILevel(1);
            }
            else
            {
                // Otherwise the configured level is applied as-is and the analyzer is switched to
                // the Ranked type.
                player.analyzer.SetAILevel(aiLevel);
                player.analyzer.SetAnalyzerType(AnalyzerType.Ranked);
            }

            // Extra moves stay off during the early steps. `ExplainSpecialMatch` switches them
            // back on.
            game.Logic.gameRules.extraMoveEnabled = false;

            step.onComplete();
        }

        #region Welcome

        /// <summary>
        /// Pauses the game, loads the fixed onboarding board into the logic, then rebuilds the
        /// board view from that logic so the view and the logic show the same cells. The host's
        /// greeting starts only after its entrance tween completes.
        /// </summary>
        public void ShowWelcomeMessage(OnboardingStep step)
        {
            game.TogglePause(true);
            LogicModel logicModel = Configurations.onboarding.logic;
            game.Logic.UpdateBoard(logicModel.slotControl, logicModel.boardControl);
            board.PopulateBoard(game.Logic.Board, null, false);

            ToggleSlotDragsLock(true);
            host.Enter(true, true).OnComplete(() =>
            {
                host.ParseAndPlayText(step, false);
                host.PlayAnimation("hello");
                MasterAudio.PlaySound("character_koala_hi");
                // The click listener is attached only once the entrance has finished, so a tap
                // during the entrance cannot end the step early.
                GlobalClickListener.Instance.OnClick += FinishWelcomeMessage;
            });
        }

        /// <summary>
        /// Unsubscribes before completing, so a second click cannot complete the step twice and the
        /// handler does not leak into later steps. There is no step parameter here, so it completes
        /// through `currentStep`.
        /// </summary>
        private void FinishWelcomeMessage()
        {
            GlobalClickListener.Instance.OnClick -= FinishWelcomeMessage;
            currentStep.onComplete();
        }

        #endregion


        #region Start game and explain basic

        /// <summary>
        /// Teaches the first swap. It brightens both scores, dims the board except for four cells,
        /// and allows exactly one swap. The step finishes half a second after the board settles.
        /// </summary>
        public void StartGameAndHighlightBasicCombo(OnboardingStep step)
        {
            // Highlight score

            Transform left = game.LocalPlayer.View.scoreTransform;
            Transform right = game.RemotePlayer.View.scoreTransform;
            List<Transform> scores = new List<Transform> { left, right };

            foreach (Transform tf in scores)
            {
                // Adds a brightness effect component to each score transform. `ExplainScore` adds
                // another one to the same transforms.
                _2dxFX_HSV hsv = tf.gameObject.AddComponent<_2dxFX_HSV>();
                hsv._ValueBrightness = 2f;
                hsv._HueShift = 0;
            }

            // Init game

            BaseSlotEffects.supressScoreEffect = true;                  // Do not show worm text "10 POINTS!"

            ToggleSlotDragsLock(true);                                  // Prevent player from making the first move

            // Host text

            host.ParseAndPlayText(step, false);
            host.HideShade(0.3f);

            game.TogglePause(true);                                     // Stop any ongoing combos or animation

            // The row (2,1), (3,1), (4,1) plus the cell above it at (3,2). These are the cells the
            // guided swap involves.
            List<Point> cellsHighlighted = new List<Point>
            {
                new Point(2, 1), new Point(3, 1), new Point(4, 1), new Point(3, 2)
            };
            onboardingDarkOverlay.Show(true, cellsHighlighted);
            onboardingDarkOverlay.leftScoreMask.enabled = true;                                 // Show dark overlay and move left score above it

            onboardingDarkOverlay.boardHighlight.Point(new Point(3, 2), BoardHighlight.HandDirection.Up);       // Highlight cell and guide player

            // The two calls let (3,2) move only down and (3,1) move only up. The only drag that
            // works is therefore swapping these two cells with each other.
            UnlockCellAndRestrictMotion(new Point(3, 2), new Point(0, -1));
            UnlockCellAndRestrictMotion(new Point(3, 1), new Point(0, 1));


            // Drags are locked again the moment a swap starts, so the player cannot make a second
            // move while the resulting combo plays out.
            board.OnMoveStart = () =>
            {
                onboardingDarkOverlay.boardHighlight.hand.OnDisable();
                onboardingDarkOverlay.boardHighlight.hand.Hide(0.2f);
                ToggleSlotDragsLock(true);                                                      // Revoke player's ability to make any move
            };

            // Shows the score popup manually, anchored 130 units above the world position of cell
            // (3,0), and clears the cell highlight, the host and the bubble.
            board.OnCellExplode = () =>
            {
                SlotScoreEffect score = PrefabManager.GetPrefab<SlotScoreEffect>(PrefabTypes.Effects.SlotScoreEffect);
                score.transform.SetParent(GameBuilder.Effects);
                score.transform.localScale = Vector3.one;
                score.Show("3 POINTS!", SlotColor.None);
                (score.transform as RectTransform).anchoredPosition = board.GetBoardCellWorldPosition(3, 0) + Vector3.up * 130f;

                onboardingDarkOverlay.boardHighlight.Highlight(null);                           // Remove highlight on cell
                host.Exit();
                host.CloseBubble();
            };


            // Restores the default score popup once the board has settled. It waits a further 0.5
            // seconds before hiding the highlight and completing the step.
            board.OnBoardCalmDown = () =>
            {
                BaseSlotEffects.supressScoreEffect = false;
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    onboardingDarkOverlay.boardHighlight.HideBoardHighlight();
                    currentStep.onComplete();
                });
            };
        }

        #endregion


        #region Explain free movement combo (makes 4 points without extra turn)


        /// <summary>
        /// Lets the player make a free move while a hint for the swap (3,2)↔(3,3) repeats. The
        /// combo list is empty because the move is only used for the hint display.
        /// </summary>
        public void MakeSecondMove(OnboardingStep step)
        {
            PossibleMoveModel move = new PossibleMoveModel(new Point(3, 2), new Point(3, 3), new List<ComboModel>());
            onboardingDarkOverlay.leftMovesPanelMask.enabled = true;

            // Each loop is 1 s idle, then the hint, then 1.5 s idle, so the hint reappears every
            // 2.5 s. `SetLoops(-1)` repeats it until it is killed in `OnCellExplode`.
            Sequence hintSequence = DOTween.Sequence();
            hintSequence.AppendInterval(1f);
            hintSequence.AppendCallback(() =>
            {
                board.ShowHint(move);
            });
            hintSequence.AppendInterval(1.5f);
            hintSequence.SetLoops(-1);
            hintSequence.Play();

            // Drags are unlocked and the text appears only after 0.5 s. The text is read from
            // `currentStep.hostText` and shown in the in-game bubble rather than through the host.
            Tween delayedText = DOVirtual.DelayedCall(0.5f, () =>
            {
                ToggleSlotDragsLock(false);
                gameTextBubble.ParseAndPlayText(currentStep.hostText);
            });

            // On the first explosion both tweens are killed without completing them. As a result,
            // a player who moves within the first 0.5 s does not get a late unlock or text
            // afterwards.
            board.OnCellExplode = () =>
            {
                gameTextBubble.Hide();
                delayedText.Kill(false);
                hintSequence.Kill(false);
            };

            board.OnBoardCalmDown = () =>
            {
                onboardingDarkOverlay.leftMovesPanelMask.enabled = false;
                currentStep.onComplete();
            };
        }
        #endregion

        #region Explain opponent (host) free movement combo (gives him extra move)
        /// <summary>
        /// Gives the AI opponent its turn. After a 2.5 s delay it pauses, brings the right-side
        /// score and moves panel above the overlay, lets the host talk for 1.6 s, then releases the
        /// AI and unpauses.
        /// </summary>
        public void FirstHostTurn(OnboardingStep step)
        {
            DOVirtual.DelayedCall(2.5f, () =>
            {
                game.TogglePause(true);

                onboardingDarkOverlay.Show(true);                                               // Show dark overlay and move right score above it
                onboardingDarkOverlay.rightMovesPanelMask.enabled = true;
                onboardingDarkOverlay.rightScoreMask.enabled = true;

                host.Enter().OnComplete(() =>
                {
                    host.ParseAndPlayText(step, false);

                    PlayerAIControl ai = game.RemotePlayer as PlayerAIControl;
                    DOVirtual.DelayedCall(1.6f, () =>
                    {
                        host.CloseBubble();
                        host.Exit();

                        // Clearing `Override` before `InteractWithBoard` hands control back to the
                        // AI for its move. The game is unpaused right after, so the move can play
                        // out.
                        ai.Override = false;
                        ai.InteractWithBoard();
                        game.TogglePause(false);

                        onboardingDarkOverlay.boardHighlight.HideBoardHighlight();
                    });
                });

                // The calm-down handler is assigned inside the delayed call, so it takes effect
                // only after the 2.5 s wait.
                board.OnBoardCalmDown = () =>
                {
                    // The step ends only when the logic reports zero `Moves`. A calm-down with
                    // moves still remaining leaves the step running.
                    if (game.Logic.Moves == 0)
                    {
                        step.onComplete();
                        onboardingDarkOverlay.Hide();
                    }
                };
            });
        }

        #endregion


        #region Explain score

        /// <summary>
        /// Explains scoring. After 2 s both scores are brightened, labelled, and flown out and
        /// scaled up. Closing the host bubble flies them back and finishes the step.
        /// </summary>
        public void ExplainScore(OnboardingStep step)
        {
            ToggleSlotDragsLock(true);                                                          // Revoke player's ability to make any move
            game.TogglePause(true);

            DOVirtual.DelayedCall(2f, () =>
            {
                // Forces the left moves panel to show 0 before the scores are presented.
                game.turnsView.leftMovesPanel.SetMoves(0);

                Transform leftScore = game.LocalPlayer.View.scoreTransform;
                Transform rightScore = game.RemotePlayer.View.scoreTransform;
                List<Transform> scoreItems = new List<Transform> { leftScore, rightScore };

                List<Vector3> originalPosition = new List<Vector3>();
                // The parents are stored before the masks are enabled. The close sequence puts
                // both scores back under these parents at 0.7 s.
                List<Transform> originalParents = new List<Transform> { leftScore.parent, rightScore.parent };

                onboardingDarkOverlay.Show(true);                                               // Show dark overlay and move both scores above it
                onboardingDarkOverlay.leftScoreMask.enabled = true;
                onboardingDarkOverlay.rightScoreMask.enabled = true;

                // The moves panel must have a child named "Back" with a `RectTransform`. Otherwise
                // `Find` returns null and `GetComponent` throws.
                onboardingDarkOverlay.leftMovesPanelMask.separateMask = game.turnsView.leftMovesPanel.innerPanel.Find("Back").GetComponent<RectTransform>();

                foreach (Transform tf in scoreItems)
                {
                    _2dxFX_HSV hsv = tf.gameObject.AddComponent<_2dxFX_HSV>();
                    hsv._ValueBrightness = 2f;
                    hsv._HueShift = 0;

                    // World positions are stored in the same order as `scoreItems`. The close
                    // handler pairs them by index to send each score back home.
                    originalPosition.Add(tf.position);
                    tf.Find("YourScoreLabel").gameObject.SetActive(true);
                }

                Sequence s = DOTween.Sequence();
                // Both scores start moving at 0.8 s to fixed world positions (-4,0,0) and (1,0,0)
                // while scaling to 1.6.
                s.Insert(0.8f, leftScore.DOMove(new Vector3(-4f, 0f, 0f), 0.6f).SetEase(Ease.OutBack));                                                 // Move score left/right
                s.Insert(0.8f, leftScore.DOScale(Vector3.one * 1.6f, 0.5f).SetEase(Ease.OutBack));                                                      // and scale it up
                s.Insert(0.8f, rightScore.DOMove(new Vector3(1f, 0f, 0f), 0.6f).SetEase(Ease.OutBack));
                s.Insert(0.8f, rightScore.DOScale(Vector3.one * 1.6f, 0.5f).SetEase(Ease.OutBack));
                s.InsertCallback(1f, () =>                                                          // Once host takes mind, show message
                {
                    host.Enter().OnComplete(() =>
                    {
                        host.ParseAndPlayText(step, false);
                        // After the text starts, the left score pulses between its current scale
                        // and 1.8 forever, following a 0.5 s delay. Only the kill by target in the
                        // close handler stops it.
                        leftScore.DOScale(Vector3.one * 1.8f, 0.6f).SetLoops(-1, LoopType.Yoyo).SetDelay(0.5f);
                    });
                });
                s.InsertCallback(2f, () =>
                {
                    // At 2 s the bubble is allowed to close by itself, which later fires
                    // `OnCloseBubbleStart`.
                    host.autoCloseBubble = true;
                });


                host.OnCloseBubbleStart = () =>
                {
                    // Stops the endless pulse on the left score first, so it does not fight the
                    // scale-back tween below.
                    DOTween.Kill(leftScore, true);
                    s = DOTween.Sequence();

                    // Each score moves back and scales to one over 0.4 s while its label shrinks
                    // from 0.2 s. The appended punches run one after another: the first at 0.4–0.9
                    // s and the second at 0.9–1.4 s.
                    for (int i = 0; i < scoreItems.Count; i++)
                    {
                        s.Insert(0f, scoreItems[i].DOMove(originalPosition[i], 0.4f).SetEase(Ease.InBack));
                        s.Insert(0f, scoreItems[i].DOScale(Vector3.one, 0.4f).SetEase(Ease.InBack));
                        s.Insert(0.2f, scoreItems[i].Find("YourScoreLabel").DOScale(0f, 0.2f));
                        // The particle system is declared inside the loop body, so each callback
                        // plays its own instance. It appears 1 unit right of the score's original
                        // position and is destroyed 4 s after playing.
                        ParticleSystem ps = PrefabManager.InstantiatePrefab<ParticleSystem>(PrefabTypes.Effects.ImpactPS);
                        ps.transform.position = originalPosition[i] + Vector3.right;
                        s.InsertCallback(0.35f, () =>
                        {
                            onboardingDarkOverlay.rightScoreMask.enabled = false;
                            ps.Play();
                            GameObject.Destroy(ps.gameObject, 4);
                        });
                        s.Append(scoreItems[i].DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1));
                    }

                    // Parents are restored and the step completes at 0.7 s, before the appended
                    // punch animations have finished.
                    s.InsertCallback(0.7f, () =>
                    {
                        leftScore.SetParent(originalParents[0]);
                        rightScore.SetParent(originalParents[1]);

                        step.onComplete();
                    });
                };
            });
        }

        #endregion


        #region Explain moves

        /// <summary>
        /// Explains the moves panel. It blows the inner panel up to 2× scale, fills its bars one at
        /// a time, then flies it back and hands the board to the player.
        /// </summary>
        public void ExplainMoves(OnboardingStep step)
        {
            ToggleSlotDragsLock(true);                                                          // Prevent player from making the first move
            game.TogglePause(true);

            Transform leftMovesPanel = game.turnsView.leftMovesPanel.innerPanel;
            // Parent, position and scale are captured before anything moves, so the close handler
            // can restore exactly these values.
            Transform originalMovesPanelParent = leftMovesPanel.parent;
            Vector3 originalMovesPanelPosition = leftMovesPanel.position;
            Vector3 originalMovesPanelScale = leftMovesPanel.localScale;

            // In manual mode the panel shows only what `SetMoves` sets, so it stays at 0 until the
            // scripted fill below.
            game.turnsView.leftMovesPanel.manualMode = true;
            game.turnsView.leftMovesPanel.SetMoves(0);

            DOVirtual.DelayedCall(1f, () =>
            {
                game.turnsView.leftMovesPanel.SetMoves(0);
            });
            SoundsManager.PlaySound(SFX.SFX_EXPLAIN_MOVES, 2.1f, 0.9f);

            DOVirtual.DelayedCall(2f, () =>
            {
                onboardingDarkOverlay.Show(true);                                               // Show dark overlay and move left moves panel above it
                onboardingDarkOverlay.leftMovesPanelMask.enabled = true;

                // The arrow is hidden by scaling it to zero. Nothing in this method scales it
                // back.
                game.turnsView.leftMovesPanel.arrow.localScale = Vector3.zero;

                Sequence s = DOTween.Sequence();
                s.Insert(0.3f, leftMovesPanel.DOScale(Vector3.one * 2f, 0.4f).SetEase(Ease.OutBack));   // Scale panel up
                s.Insert(0.3f, leftMovesPanel.DOMove(new Vector3(-1f, 1f, 0f), 0.4f).SetEase(Ease.OutBack));    // And move it
                s.InsertCallback(1f, () =>                                                              // Once host takes mind, show message
                {
                    host.Enter().OnComplete(() =>
                    {
                        host.ParseAndPlayText(step, false);

                        // Reassigning `s` only changes which sequence the closure refers to. The
                        // earlier sequence keeps running to its end.
                        s = DOTween.Sequence();

                        game.turnsView.leftMovesPanel.manualMode = false;

                        s.InsertCallback(0.5f, () =>
                        {

                            // At 0.5 s the panel shows 1 move with a burst at the "Bar1" child. At
                            // 0.9 s it shows 2 moves with a burst at "Bar2".
                            game.turnsView.leftMovesPanel.SetMoves(1);

                            ParticleSystem psRed = view.effects.OnScreenEffects.SmallExplosionParticles();
                            psRed.transform.position = leftMovesPanel.Find("Bar1").position;
                            psRed.Play();

                            leftMovesPanel.DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1);
                        });
                        s.InsertCallback(0.9f, () =>
                        {
                            game.turnsView.leftMovesPanel.SetMoves(2);

                            ParticleSystem psRed = view.effects.OnScreenEffects.SmallExplosionParticles();
                            psRed.transform.position = leftMovesPanel.Find("Bar2").position;
                            psRed.Play();

                            host.autoCloseBubble = true;
                            // Setting auto-close and the tap prompt lets the player dismiss the
                            // bubble, which fires the close handler below.
                            host.ShowTapToContinue();
                        });
                    });
                });
            });

            // Assigned immediately rather than inside the delay, so it is already in place when
            // the bubble appears.
            host.OnCloseBubbleStart = () =>
            {
                SoundsManager.PlaySound(SFX.SFX_TUTORIAL_PANEL_FLY_BACK, 0, 0.9f);

                Sequence s = DOTween.Sequence();
                // Moves the panel back to its captured world position and scale over 0.4 s. An
                // impact burst plays 1 unit left of that position at 0.35 s, and a punch is
                // appended after the return.
                s.Insert(0f, leftMovesPanel.DOMove(originalMovesPanelPosition, 0.4f).SetEase(Ease.InBack));
                s.Insert(0f, leftMovesPanel.DOScale(originalMovesPanelScale, 0.4f).SetEase(Ease.InBack));

                s.InsertCallback(0.35f, () =>
                {
                    ParticleSystem ps = PrefabManager.InstantiatePrefab<ParticleSystem>(PrefabTypes.Effects.ImpactPS);
                    ps.transform.position = originalMovesPanelPosition + Vector3.left;
                    ps.Play();
                    GameObject.Destroy(ps.gameObject, 4);
                });

                s.Append(leftMovesPanel.DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1));

                // At 0.7 s the host leaves and the panel is reparented. Drags and the game are
                // then resumed for the player's turn.
                s.InsertCallback(0.7f, () =>
                {
                    host.Exit();
                    leftMovesPanel.SetParent(originalMovesPanelParent);
                    ToggleSlotDragsLock(false);
                    game.TogglePause(false);
                    onboardingDarkOverlay.boardHighlight.HideBoardHighlight();
                });
            };

            board.OnBoardCalmDown = () =>
            {
                // Completes only once the logic reports zero `Moves`, so the player can use every
                // move before the step ends.
                if (game.Logic.Moves == 0)
                {
                    step.onComplete();
                    onboardingDarkOverlay.Hide();
                }
            };
        }

        #endregion


        #region Explain extra move

        /// <summary>
        /// Scripts a four-in-a-row match that grants an extra move. The board's own extra-move
        /// effect is suppressed so a custom projectile animation can show the move flying into the
        /// panel.
        /// </summary>
        public void ExplainSpecialMatch(OnboardingStep step)
        {
            ToggleSlotDragsLock(true);
            game.Logic.gameRules.extraMoveEnabled = true;
            board.supressExtraMoveEffect = true;

            // Cells (1,1), (3,1), (4,1) and (2,2) are made blue by `SpawnSpecialMatch`. Swapping
            // (2,2) down into (2,1) lines up (1,1)–(4,1) as four blue cells in a row.
            List<Point> cellsHighlighted = new List<Point>
            {
                new Point(1, 1), new Point(2, 2), new Point(3, 1), new Point(4, 1), new Point(2, 1)
            };

            game.TogglePause(true);

            DOVirtual.DelayedCall(1.8f, () =>
            {
                // The logic board is recoloured first and the view is repopulated from it
                // afterwards. Reversing these two calls would show stale colors.
                SpawnSpecialMatch();

                board.PopulateBoard(game.Logic.Board, null, false);
                ToggleSlotDragsLock(true);

                onboardingDarkOverlay.Show(true, cellsHighlighted);                                
                onboardingDarkOverlay.leftMovesPanelMask.enabled = true;

                onboardingDarkOverlay.boardHighlight.Point(new Point(2, 2), BoardHighlight.HandDirection.Up);
                // These calls allow (2,2) to move only down and (2,1) only up, so the guided swap
                // is the only possible drag.
                UnlockCellAndRestrictMotion(new Point(2, 2), new Point(0, -1));
                UnlockCellAndRestrictMotion(new Point(2, 1), new Point(0, 1));

                // The projectile is created ahead of time but kept inactive until the explosion.
                ParticleSystem projectilePS = PrefabManager.InstantiatePrefab<ParticleSystem>(PrefabTypes.Effects.LargeProjectilePS);
                projectilePS.gameObject.SetActive(false);

                host.Enter().OnComplete(() =>
                {
                    host.ParseAndPlayText(step, false);
                });


                board.OnMoveStart = () =>
                {
                    onboardingDarkOverlay.boardHighlight.hand.OnDisable();
                    onboardingDarkOverlay.boardHighlight.hand.Hide(0.2f);
                    ToggleSlotDragsLock(true);                                                      // Revoke player's ability to make any move
                    host.CloseBubble();
                    host.Exit();
                };


                // Completion is driven by this handler's sequence, not by the calm-down.
                board.OnCellExplode = () =>
                {
                    onboardingDarkOverlay.boardHighlight.Highlight(null);                           // Remove highlight on cell

                    Sequence s = DOTween.Sequence();
                    projectilePS.gameObject.SetActive(true);

                    Vector3 projectileOrigin = board.GetBoardCellWorldPosition(3, 3);

                    // The projectile starts on a circle of radius 3.7 around cell (3,3), at angle
                    // 11 radians, with zero scale.
                    projectilePS.transform.position = projectileOrigin + new Vector3(Mathf.Cos(11) * 3.7f, Mathf.Sin(11) * 3.7f);
                    projectilePS.transform.localScale = Vector3.zero;
                    projectilePS.Play();
                    // The 4 s destroy delay outlasts the 3.7 s the projectile animation takes (0.3
                    // s offset plus 3.4 s for `s1`).
                    GameObject.Destroy(projectilePS.gameObject, 4);

                    // Show extra turn effect

                    SoundsManager.PlaySound(SFX.SFX_EXPLAIN_EXTRA_MOVES, 0f, 0.9f);

                    s.InsertCallback(0.2f, () =>
                    {
                        Vector3 extraMovePosition = board.GetBoardCellWorldPosition(3, 3);
                        OldExtraMoveEffect olTurnsEffect = PrefabManager.GetPrefab<OldExtraMoveEffect>(PrefabTypes.Effects.OldExtraMoveEffect);
                        olTurnsEffect.transform.SetParent(GameBuilder.Effects);
                        olTurnsEffect.transform.localScale = Vector3.one;
                        olTurnsEffect.AnimationBig(extraMovePosition, SlotColor.None);
                        SoundsManager.PlaySound(SFX.SFX_SHORT_CROWD_CHEER, 0f, 0.9f);

                        // Manual mode freezes the moves panel so the count does not change before
                        // the projectile reaches it.
                        game.turnsView.leftMovesPanel.manualMode = true;
                    });

                    Sequence s1 = DOTween.Sequence();
                    s1.Insert(0f, projectilePS.transform.DOScale(5, 0.4f).SetEase(Ease.OutBack));

                    // From 0.1 s the angle runs from 11 down to 2 radians over 3 s, sweeping 9
                    // radians, about 1.4 turns, around the cell.
                    s1.Insert(0.1f, DOVirtual.Float(11, 2, 3, (float val) =>
                    {
                        projectilePS.transform.position = projectileOrigin + new Vector3(Mathf.Cos(val) * 3.7f, Mathf.Sin(val) * 3.7f);
                    }));
                    // At 2.6 s the projectile flies to the "Bar2" child of the panel over 0.6 s.
                    // It shrinks to zero between 3.1 and 3.4 s.
                    s1.Insert(2.6f, projectilePS.transform.DOMove(game.turnsView.leftMovesPanel.innerPanel.Find("Bar2").position, 0.6f).SetEase(Ease.InBack));
                    s1.Insert(3.1f, projectilePS.transform.DOScale(0, 0.3f));

                    // At 3.2 s (3.5 s in the outer sequence) the panel leaves manual mode and
                    // shows 2 moves, with a burst and a punch.
                    s1.InsertCallback(3.2f, () =>
                    {
                        game.turnsView.leftMovesPanel.manualMode = false;
                        game.turnsView.leftMovesPanel.SetMoves(2);

                        ParticleSystem psRed = view.effects.OnScreenEffects.SmallExplosionParticles();
                        psRed.transform.position = game.turnsView.leftMovesPanel.innerPanel.Find("Bar2").position;   
                        psRed.Play();

                        game.turnsView.leftMovesPanel.transform.DOPunchScale(0.2f * Vector3.one, 0.8f, 10, 1);
                    });

                    // `s1` is nested at 0.3 s, so the outer sequence lasts 0.3 + 3.4 = 3.7 s. With
                    // the 1.1 s tail appended, the step completes about 4.8 s after the explosion.
                    s.Insert(0.3f, s1);

                    s.AppendInterval(1.1f);

                    s.OnComplete(() =>
                    {
                        currentStep.onComplete();
                    });
                };

                // The calm-down only relocks drags and re-enables the board's extra-move effect.
                // It does not complete the step.
                board.OnBoardCalmDown = () =>
                {
                    ToggleSlotDragsLock(true);
                    board.supressExtraMoveEffect = false;
                };
            });
        }
        #endregion


        #region After extra "turn" made
        /// <summary>
        /// Keeps the player locked while the host talks. Both score masks are enabled when the host
        /// reaches sentence index 1, and the step finishes when the bubble starts closing.
        /// </summary>
        public void AfterExtraMoveMade(OnboardingStep step)
        {
            ToggleSlotDragsLock(true);
            game.TogglePause(true);

            host.Enter().OnComplete(() =>
            {
                host.ParseAndPlayText(step, true);
            });

            host.OnSentenceSwitch = () =>
            {
                if (host.sentenceIndex == 1)
                {
                    onboardingDarkOverlay.leftScoreMask.enabled = onboardingDarkOverlay.rightScoreMask.enabled = true;
                    // The handler clears itself, so the masks are switched on only once.
                    host.OnSentenceSwitch = null;
                }
            };
            host.OnCloseBubbleStart = () =>
            {
                step.onComplete();
            };
        }

        #endregion


        #region Explain turns

        /// <summary>
        /// Explains the turns panel. After 0.5 s it lifts the panel above the overlay, scales it to
        /// 2× and moves it to (-3.8,-1,0), pops a label, and pulses the three turn markers.
        /// </summary>
        public void ExplainTurns(OnboardingStep step)
        {
            ToggleSlotDragsLock(true);
            game.TogglePause(true);
            SoundsManager.PlaySound(SFX.SFX_EXPLAIN_TURNS, 0.6f, 0.9f);

            DOVirtual.DelayedCall(0.5f, () =>
            {
                Transform leftTurnsPanel = game.turnsView.leftTurnsPanel;
                // Only parent and position are captured here. The close handler restores the scale
                // to `Vector3.one` rather than to a stored value.
                Transform originalTurnsPanelParent = leftTurnsPanel.parent;
                Vector3 originalTurnsPanelPosition = leftTurnsPanel.position;

                onboardingDarkOverlay.leftMovesPanelMask.enabled = true;                                               // Move left turns panel above the overlay
                // The mask reuses `leftMovesPanelMask`, retargeted to the panel's "TurnsBg" child,
                // which must exist or `GetComponent` throws.
                onboardingDarkOverlay.leftMovesPanelMask.separateMask = leftTurnsPanel.Find("TurnsBg").GetComponent<RectTransform>();

                Sequence s = DOTween.Sequence();
                s.Insert(0.3f, leftTurnsPanel.DOScale(Vector3.one * 2f, 0.4f).SetEase(Ease.OutBack));   // Scale panel up
                s.Insert(0.3f, leftTurnsPanel.DOMove(new Vector3(-3.8f, -1f, 0f), 0.4f).SetEase(Ease.OutBack));    // And move it
                s.InsertCallback(0.5f, () =>
                {
                    Transform turnsLabel = leftTurnsPanel.Find("TurnsLabel");
                    turnsLabel.gameObject.SetActive(true);
                    turnsLabel.localScale = Vector3.zero;
                    turnsLabel.DOScale(new Vector3(1f, 1f, 1f), 0.3f).SetEase(Ease.OutBack);
                });

                s.InsertCallback(0.7f, () =>
                {
                    host.ParseAndPlayText(step, true);
                    // Children "Normal/t1" to "Normal/t3" are punched with delays of (i+1)×0.3 s:
                    // 0.6, 0.9 and 1.2 s after the text starts.
                    for (int i = 1; i <= 3; i++)
                    {
                        leftTurnsPanel.Find("Normal/t" + i).DOPunchScale(Vector3.one * 0.25f, 0.6f, 10, 1).SetDelay((i + 1) * 0.3f);
                    }
                });

                // Assigned inside the delayed call, so it takes effect 0.5 s after the step
                // starts, before the text appears at 0.7 s.
                host.OnCloseBubbleStart = () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_TUTORIAL_PANEL_FLY_BACK, 0, 0.9f);
                    s = DOTween.Sequence();

                    s.Insert(0f, leftTurnsPanel.DOMove(originalTurnsPanelPosition, 0.4f).SetEase(Ease.InBack));
                    s.Insert(0f, leftTurnsPanel.DOScale(Vector3.one, 0.4f).SetEase(Ease.InBack));

                    Transform turnsLabel = leftTurnsPanel.Find("TurnsLabel");
                    // The label shrinks from 0.2 s while the panel returns. The impact burst plays
                    // at the original position at 0.35 s.
                    s.Insert(0.2f, turnsLabel.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack));

                    s.InsertCallback(0.35f, () =>
                    {
                        ParticleSystem ps = PrefabManager.InstantiatePrefab<ParticleSystem>(PrefabTypes.Effects.ImpactPS);
                        ps.transform.position = originalTurnsPanelPosition;
                        ps.Play();
                        GameObject.Destroy(ps.gameObject, 4);
                    });

                    s.Append(leftTurnsPanel.DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1));

                    // At 0.7 s the player is released and the overlay removed. The step then
                    // completes without waiting for a calm-down.
                    s.InsertCallback(0.7f, () =>
                    {
                        ToggleSlotDragsLock(false);
                        game.TogglePause(false);

                        host.Exit();
                        onboardingDarkOverlay.boardHighlight.HideBoardHighlight();
                        onboardingDarkOverlay.Hide();
                        step.onComplete();
                    });
                };
            });
        }

        #endregion


        #region Undo tweaked game config for tutorial
        /// <summary>
        /// Completes at once without changing any setting.
        /// </summary>
        public void UndoConfigChanges(OnboardingStep step)
        {
            step.onComplete();
        }

        #endregion


        #region Internal

        /// <summary>
        /// Paints four fixed cells blue in the logic board, then breaks up any combo already
        /// present. Each pass recolours the first blue neighbour found outside the list, then asks
        /// `BoardAnalyzer` again.
        /// </summary>
        private void SpawnSpecialMatch()
        {
            List<Point> cells = new List<Point>() {
                new Point(1, 1), new Point(2, 2), new Point(3, 1), new Point(4, 1)
            };

            // Nothing is added to this list in the body below.
            List<SlotColor> createdColors = new List<SlotColor>();

            foreach (Point p in cells)
            {
                game.Logic.Board.slots[p.x, p.y].color = SlotColor.Blue;
            }

            int tries = 0;
            // The loop ends when no combos remain or after 1000 passes. If no listed cell has a
            // qualifying neighbour, a pass changes nothing and only the cap ends the loop.
            while (tries < 1000 && BoardAnalyzer.GetAllCombos(game.Logic, null).Count > 0)
            {
                tries++;

                // Neighbours are checked in the order right, left, y+1, y−1. The `break` limits
                // each pass to one recolour, so the combo check runs after every change.
                foreach (Point p in cells)
                {
                    if (game.Logic.Board.slots[p.x + 1, p.y].color == SlotColor.Blue && !cells.Contains(new Point(p.x + 1, p.y)))
                    {
                        // The new byte is 2 + (old + 1) % 7, which always falls between 2 and 8.
                        // For a stored byte of 3 the result is 2 + 4 % 7 = 6. Because the
                        // neighbour is blue when recoloured, every such recolour writes the same
                        // value.
                        game.Logic.Board.slots[p.x + 1, p.y].color = (SlotColor)((byte)2 + ((byte)game.Logic.Board.slots[p.x + 1, p.y].color + 1) % 7);
                        break;
                    }
                    else if (game.Logic.Board.slots[p.x - 1, p.y].color == SlotColor.Blue && !cells.Contains(new Point(p.x - 1, p.y)))
                    {
                        game.Logic.Board.slots[p.x - 1, p.y].color = (SlotColor)((byte)2 + ((byte)game.Logic.Board.slots[p.x - 1, p.y].color + 1) % 7);
                        break;
                    }
                    else if (game.Logic.Board.slots[p.x, p.y + 1].color == SlotColor.Blue && !cells.Contains(new Point(p.x, p.y + 1)))
                    {
                        game.Logic.Board.slots[p.x, p.y + 1].color = (SlotColor)((byte)2 + ((byte)game.Logic.Board.slots[p.x, p.y + 1].color + 1) % 7);
                        break;
                    }
                    else if (game.Logic.Board.slots[p.x, p.y - 1].color == SlotColor.Blue && !cells.Contains(new Point(p.x, p.y - 1)))
                    {
                        game.Logic.Board.slots[p.x, p.y - 1].color = (SlotColor)((byte)2 + ((byte)game.Logic.Board.slots[p.x, p.y - 1].color + 1) % 7);
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
