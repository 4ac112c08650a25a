/*
 * Runs the booster part of the onboarding tutorial: each public step method takes an
 * OnboardingStep, plays its part (dialogue, highlights, tweens), and calls step.onComplete when
 * done. The steps share state through fields. PresentBoosterBar captures the ability transform and
 * its resting position, and creates the glow particles that HighlightBlueMatch later flies back,
 * stops and destroys. Two steps subscribe handlers to game.Logic.onPlayerMoveStart.
 * CheckBlueMatches schedules board hints, and CheckIfAbilityIsFull waits for the energy threshold
 * before prompting for the ability. The prompt's button click then leads to a delayed closing
 * message that unpauses the game.
 */
namespace onboarding
{
    #region Dependencies

    using controls;
    using DG.Tweening;
    using Match3Engine;
    using Match3Engine.Data;
    using Match3Engine.Models;
    using network;
    using services;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using utils;
    using view.effects;

    #endregion

    public class OnboardingPhaseBoosters : OnboardingPhaseBase
    {
        #region Fields

        private Transform arenaItemOriginalParent;

        /// <summary>
        /// Glow attached to the ability when its lock breaks; stopped and destroyed in the
        /// OnBoardingCalmDown sequence of HighlightBlueMatch, so that step must run after
        /// PresentBoosterBar's close-bubble callback.
        /// </summary>
        private GameObject boosterGlowParticles;

        /// <summary>
        /// Local player's ability view, captured in PresentBoosterBar and reused by later steps for
        /// punches and the return flight.
        /// </summary>
        private Transform abilityTransform;

        /// <summary>
        /// World position the ability returns to once the showcase ends.
        /// </summary>
        private Vector3 originalAbilityPosition;

        /// <summary>
        /// Stored so CheckIfAbilityIsFull, which fires on a later move, can still play this step's
        /// text.
        /// </summary>
        private OnboardingStep specialAbilityStep;

        /// <summary>
        /// Played by ShowAfterAbilityActivatedMessage, five seconds after the ability button is
        /// clicked.
        /// </summary>
        private OnboardingStep afterSpecialAbilityStep;

        #endregion

        #region Methods: Public

        public OnboardingPhaseBoosters(Action proceedCallback) : base(proceedCallback, controls.Configurations.onboarding.steps_boosters)
        {
            // Top bar stays disabled for the whole phase; the first step starts immediately.
            AppManager.Instance.flow.topBar.SetEnable(false);

            ProceedToNextStep();
        }

        public void BeforeBoosterGameStart(OnboardingStep step)
        {
            // Keeps the player GUI start locked until PresentBoosterBar clears it.
            view.PlayerGUI.StartLocked = true;

            step.onComplete();
        }

        public void PresentBoosterBar(OnboardingStep step)
        {
            PlayerAIControl enemy = game.RemotePlayer as PlayerAIControl;

            // The parameter must hold a boxed float, since unboxing any other numeric type throws
            // InvalidCastException.
            float aiLevel = (float)step.functionParams["aiLevel"];

            // Bad play truncates aiLevel to an int for SetBadPlay and pins the AI level at 1.
            // Otherwise aiLevel is used directly, with the Null analyzer type.
            if ((bool)step.functionParams["isBadPlay"])
            {
                enemy.analyzer.SetBadPlay((int)aiLevel);
                enemy.analyzer.SetAILevel(1f);
            }
            else
            {
                enemy.analyzer.SetAILevel(aiLevel);
                enemy.analyzer.SetAnalyzerType(AnalyzerType.Null);
            }

            game.TogglePause(true);

            ToggleSlotDragsLock(true);

            view.PlayerGUI.StartLocked = false;

            onboardingDarkOverlay.Show(true);

            abilityTransform = game.LocalPlayer.View.abilityTransform;

            // The ability's Activation/Button rect becomes the left score mask's separate mask.
            onboardingDarkOverlay.leftScoreMask.separateMask = abilityTransform.Find("Activation/Button").GetComponent<RectTransform>();

            onboardingDarkOverlay.leftScoreMask.enabled = true;

            originalAbilityPosition = abilityTransform.position;

            // Negative x scales used below mirror the ability horizontally, e.g. (-1.6, 1.6, 1.6).
            Vector3 abilitShowoffPosition = new Vector3(-2.3f, 0f, 0f);

            // About pi/2, so the first hover point is cos≈0, sin≈1 times 0.3: roughly (-2.3, 0.3,
            // 0), directly above the showoff centre.
            float hoverStartAngle = 1.57f;

            // The final true argument makes these tweens ignore Time.timeScale, so they keep
            // running while the game is paused.
            DOVirtual.DelayedCall(1.4f, () => 
            {
                SoundsManager.PlaySound(SFX.SFX_EXPLAIN_BOOSTER_FLY_TO_POSITION, 0, 0.9f);

                abilityTransform.DOMove(abilitShowoffPosition + new Vector3(Mathf.Cos(hoverStartAngle) * 0.3f, Mathf.Sin(hoverStartAngle) * 0.3f), 0.6f).SetEase(Ease.OutBack);

                abilityTransform.DOScale(new Vector3(-1.6f, 1.6f, 1.6f), 0.3f).SetEase(Ease.OutBack);
            }, true);

            DOVirtual.DelayedCall(1.9f, () => 
            {
                host.Enter().OnComplete(() =>
                {
                    host.ParseAndPlayText(step);

                    // Sweeps the angle through about 2*pi every 3 seconds, circling the showoff
                    // centre at radius 0.3. Incremental loops keep the angle growing, so the
                    // motion stays continuous.
                    DOVirtual.Float(hoverStartAngle, hoverStartAngle + 6.28f, 3f, (val) => 
                    {
                        abilityTransform.transform.position = abilitShowoffPosition +
                            new Vector3(Mathf.Cos(val) * 0.3f, Mathf.Sin(val) * 0.3f);

                    }).SetLoops(-1, LoopType.Incremental).SetId("LoopAbility").SetEase(Ease.Linear).SetDelay(1f);
             
                    // Rotation
                    Sequence sequence = DOTween.Sequence();

                    sequence.Append(abilityTransform.DOShakeRotation(1f, 6f, 10, 90f));

                    sequence.AppendInterval(0.5f);

                    // Both the hover float and this shake loop share the "LoopAbility" id, so one
                    // Kill stops both.
                    sequence.SetId("LoopAbility").SetLoops(-1);
                });

                host.OnCloseBubbleStart = () =>
                {
                    // Completes and kills both looping tweens, then clears any leftover shake
                    // rotation.
                    DOTween.Kill("LoopAbility", true);

                    abilityTransform.localEulerAngles = Vector3.zero;

                    boosterGlowParticles = PrefabManager.InstantiatePrefab(PrefabTypes.OnBoardingPrefabs.BoosterPanelGlowPS);

                    boosterGlowParticles.transform.SetParent(abilityTransform);

                    boosterGlowParticles.transform.position = abilityTransform.position;

                    Sequence localOnComplete = DOTween.Sequence();

                    SoundsManager.PlaySound(SFX.SFX_EXPLAIN_BOOSTER_UNLOCK_ANIMATION, 0.3f, 0.9f);

                    // Timeline: punch at 0.3s, lock break at 0.5s, shake at 0.8s, name reveal at
                    // 1.1s, step completes at 2.5s.
                    localOnComplete.Insert(0.3f, abilityTransform.DOPunchScale(Vector3.one * 0.5f, 0.8f, 10, 1f));

                    localOnComplete.Insert(0.5f, game.localPlayer.View.AnimateLockBreak());

                    localOnComplete.Insert(0.8f, abilityTransform.DOShakePosition(1f, 30f, 10, 90f));

                    localOnComplete.InsertCallback(1.1f, () => 
                    {
                        Transform tr = abilityTransform.Find("AbilityName");

                        tr.gameObject.SetActive(true);

                        tr.localScale = Vector3.zero;

                        Transform abilityNameTxt = abilityTransform.Find("AbilityName");

                        TMPro.TMP_Text txt = abilityNameTxt.GetComponentInChildren<TMPro.TMP_Text>();

                        txt.text = game.localPlayer.ability.Config.title;

                        // The negative x scale cancels the parent's mirrored x scale, since the
                        // two negatives multiply to a positive.
                        tr.DOScale(new Vector3(-0.7f, 0.7f, 1f), 0.3f).SetEase(Ease.OutBack);
                    });

                    localOnComplete.InsertCallback(2.5f, () => 
                    {
                        step.onComplete();
                    });
                };
            }, true);
        }
                
        public void ExplainMatchStarsToFillBooster(OnboardingStep step)
        {
            host.ParseAndPlayText(step);

            host.OnCloseBubbleStart = () =>
            {
                DOVirtual.DelayedCall(0.5f, () => 
                {
                    host.Exit();

                    step.onComplete();
                }, true);
            };
        }

        public void HighlightBlueMatch(OnboardingStep step)
        {
            BaseSlotEffects.supressScoreEffect = true;

            ToggleSlotDragsLock(true);

            game.TogglePause(true);

            // Four cells: a row at y=5 (x 2 to 4) plus (3,4). The hand points at (3,4).
            Match3Engine.Data.Point[] points = new Match3Engine.Data.Point[]
            {
                new Match3Engine.Data.Point(2, 5),
                new Match3Engine.Data.Point(3, 5),
                new Match3Engine.Data.Point(4, 5),
                new Match3Engine.Data.Point(3, 4)
            };

            List<Match3Engine.Data.Point> pointsList = new List<Match3Engine.Data.Point>(points);

            onboardingDarkOverlay.Show(true, pointsList);

            onboardingDarkOverlay.leftScoreMask.enabled = true;

            onboardingDarkOverlay.boardHighlight.Point(points[3], view.effects.BoardHighlight.HandDirection.Down);

            // Only (3,5) and (3,4) are unlocked, given the opposite offsets (0,-1) and (0,1).
            UnlockCellAndRestrictMotion(points[1], new Match3Engine.Data.Point(0, -1));

            UnlockCellAndRestrictMotion(points[3], new Match3Engine.Data.Point(0, 1));

            // After the first move starts, the hand hides and drags lock again so no second move
            // can be made.
            board.OnMoveStart = () => 
            {
                onboardingDarkOverlay.boardHighlight.hand.OnDisable();

                onboardingDarkOverlay.boardHighlight.hand.Hide(0.2f);

                ToggleSlotDragsLock(true);
            };

            board.OnCellExplode = () =>
            {
                onboardingDarkOverlay.boardHighlight.Highlight(null);

                SoundsManager.PlaySound(SFX.SFX_EXPLAIN_BOOSTER_COLLECT_BLUE_STARS, 0.5f, 0.9f);

                float delay = 1.2f;

                // The punch waits 1.2 seconds after the explosion.
                abilityTransform.DOPunchScale(Vector3.one * 0.2f, 0.6f, 10, 1f).SetDelay(delay);
            };

            // Once the board settles, the ability flies back. Move and rescale back to (-1,1,1)
            // run from 0 to 0.4s, and the name shrinks from 0.2s. The impact particle fires at
            // 0.35s. The appended punch runs from 0.4 to 0.9s. At 0.7s the glow stops and the step
            // completes. The whole sequence starts 1s late.
            board.OnBoardCalmDown = () =>
            {
                ToggleSlotDragsLock(true);

                BaseSlotEffects.supressScoreEffect = false;

                Sequence sequence = DOTween.Sequence();

                SoundsManager.PlaySound(SFX.SFX_EXPLAIN_BOOSTER_RETURN_TO_POSITION, 0, 0.9f);

                sequence.Insert(0f, abilityTransform.DOMove(originalAbilityPosition, 0.4f).SetEase(Ease.InBack));

                sequence.Insert(0.2f, abilityTransform.Find("AbilityName").DOScale(Vector3.zero, 0.2f).SetEase(Ease.InBack));

                sequence.Insert(0f, abilityTransform.DOScale(new Vector3(-1f, 1f, 1f), 0.4f).SetEase(Ease.InBack));

                sequence.InsertCallback(0.35f, () => 
                {
                    ParticleSystem particle = PrefabManager.InstantiatePrefab<ParticleSystem>(PrefabTypes.Effects.ImpactPS);

                    particle.transform.position = originalAbilityPosition;

                    particle.Play();

                    GameObject.Destroy(particle.gameObject, 4f);
                });

                sequence.Append(abilityTransform.DOPunchScale(Vector3.one * 0.2f, 0.5f, 10, 1f));

                sequence.InsertCallback(0.7f, () => 
                {
                    boosterGlowParticles.GetComponent<ParticleSystem>().Stop();

                    GameObject.Destroy(boosterGlowParticles, 3f);

                    step.onComplete();
                });

                sequence.SetDelay(1f);
            };
        }

        public void CollectMoreStarsMessage(OnboardingStep step)
        {
            host.Enter().OnComplete(() =>
            {
                host.ParseAndPlayText(step);
            });

            host.OnCloseBubbleStart = () =>
            {
                // Passing null is allowed because CheckBlueMatches never reads its argument. It
                // schedules the first hint before the player can move.
                CheckBlueMatches(null);

                DOVirtual.DelayedCall(0.5f, () =>
                {
                    host.Exit();

                    host.CloseBubble();

                    step.onComplete();

                    // Drags are unlocked only after the step completes and the bubble is closed.
                    ToggleSlotDragsLock(false);

                    onboardingDarkOverlay.Hide();
                }, true);
            };
        }

        public void ShowBlueHints(OnboardingStep step)
        {
            // From here on, every move start re-runs the hint search.
            game.Logic.onPlayerMoveStart += CheckBlueMatches;

            step.onComplete();
        }

        public void UseSpecialAbility(OnboardingStep step)
        {
            specialAbilityStep = step;

            // The step completes at once; the actual prompt waits until CheckIfAbilityIsFull sees
            // enough energy on a local turn.
            game.Logic.onPlayerMoveStart += CheckIfAbilityIsFull;

            step.onComplete();
        }

		void CheckIfAbilityIsFull(PlayerMoveStartResponse obj)
		{
			// Energy must equal the floored cost exactly, e.g. a cost of 7.9 requires Energy == 7.
			// Players[0] is the one checked.
			if (game.CurrentPlayer == game.LocalPlayer && game.Logic.Players[0].Energy == Mathf.FloorToInt((float)game.Logic.Players[0].ability.Config.cost))
			{
				// Unsubscribing first makes the prompt fire only once.
				game.Logic.onPlayerMoveStart -= CheckIfAbilityIsFull;

                game.TogglePause(true);

                ToggleSlotDragsLock(true);

                // The button stays disabled until the bubble has entered, then is re-enabled and
                // wired to UseSpecialAbility_End.
                game.CurrentPlayer.View.specialAbilityButton.button.interactable = false;

                onboardingDarkOverlay.Show(true);

                onboardingDarkOverlay.leftScoreMask.enabled = true;

                DOVirtual.DelayedCall(1f, () =>
                {
                    host.Enter().OnComplete(() =>
                    {
                        host.ParseAndPlayText(specialAbilityStep, false);

                        game.CurrentPlayer.View.TogglePowerupState(true, true);

                        game.CurrentPlayer.View.specialAbilityButton.button.interactable = true;

                        game.CurrentPlayer.View.specialAbilityButton.clicked += UseSpecialAbility_End;
                    });
                },
                true);
			}
		}

        public void AfterUseSpecialAbility(OnboardingStep step)
        {
            afterSpecialAbilityStep = step;

            step.onComplete();
        }

        public void UseSpecialAbility_End()
        {
            // Unhooks itself, so further clicks don't repeat the tutorial flow.
            game.CurrentPlayer.View.specialAbilityButton.clicked -= UseSpecialAbility_End;

            gameEventStats["used_ability"] = true;

            if (MainUser.Instance.ShouldSendTutorialStepEvents())
            {
                Dictionary<string, object> stepEventStats = new Dictionary<string, object>();

                stepEventStats.Add("step_name", "use_ability");

                MetaGameServerManager.Instance.ReportEvent("optional_onboarding_step", stepEventStats);
            }

            host.Exit();

            host.CloseBubble();

            onboardingDarkOverlay.Hide();

            ToggleSlotDragsLock(true);

            // The game stays paused, and drags stay locked, until
            // ShowAfterAbilityActivatedMessage's bubble closes.
            DOVirtual.DelayedCall(5f, ShowAfterAbilityActivatedMessage, true);
        }

        private void ShowAfterAbilityActivatedMessage()
        {
            host.Enter(true, true).OnComplete(() =>
            {
                host.ParseAndPlayText(afterSpecialAbilityStep);
            });

            host.OnCloseBubbleStart = () =>
            {
                host.Exit();

                ToggleSlotDragsLock(false);

                game.TogglePause(false);
            };
        }

        #endregion

        #region Logic

        void CheckBlueMatches(PlayerMoveStartResponse obj)
        {
            // Cancels any hint still pending from the previous move and clears the shown hint, so
            // at most one hint is ever scheduled.
            if (delayedCallTween != null)
            {
                delayedCallTween.Kill(false);
            }

            board.ClearHintTween();

            if (game.localPlayer != game.CurrentPlayer)
            {
                return;
            }

            // Picks the first possible move whose first outcome starts on an Extra-coloured slot,
            // and shows it after 3.5 seconds if no newer move cancels it.
            foreach (PossibleMoveModel move in game.Logic.currentPossibleMoves)
            {
                ComboModel outcome = move.outcomes[0];

                if (board.GetSlotView(outcome.positions[0]).Slot.color == SlotColor.Extra)
                {
                    delayedCallTween = DOVirtual.DelayedCall(3.5f, () =>
                    {
                        board.ShowHint(move);
                    },
                    true);

                    break;
                }
            }
        }

        public void ShowcaseBottomButtons(OnboardingStep step)
        {
            AppManager.Flow.navigationBar.Show(false);

            (AppManager.Flow.Section as ui.ArenaSelectView).ShowcaseBottomButtons();

            step.onComplete();
        }

        #endregion
    }
}
