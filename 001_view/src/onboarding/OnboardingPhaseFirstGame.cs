/*
 * Drives the first tutorial game phase through the base class's step runner with the
 * steps_firstGame configuration, adding the step methods specific to that phase. Construction
 * hides the top bar and starts the first step at once. The welcome step waits for a tap before
 * releasing the AI override and unpausing the game.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using controls;
// using controls.serverevent;
using services;
using ui;
using ui.screens;
using utils;
using view;
using view.effects;

namespace onboarding
{
	public class OnboardingPhaseFirstGame : OnboardingPhaseBase
	{
		public OnboardingPhaseFirstGame(Action proceedCallback) : base(proceedCallback, Configurations.onboarding.steps_firstGame)
		{
			AppManager.Instance.flow.topBar.SetEnable(false);
			ProceedToNextStep();
		}

		public void BeforeFirstGameStart(OnboardingStep step)
		{
			step.onComplete();
		}

		/// <summary>
		/// Completes only when Play is pressed. The override clears itself and stops the
		/// "PlayButton" pulse before optionally running the normal Play action.
		/// </summary>
		public void WaitForMainMenuPlayClick(OnboardingStep step)
		{
			var arenaSelector = AppManager.Flow.GetSection(AppPlace.Home).GetComponent<ArenaSelectView>();
			arenaSelector.overridePlayButtonClick = delegate()
			{
				arenaSelector.overridePlayButtonClick = null;
				DOTween.Kill("PlayButton");
				if (step.functionParams["supressPlayClick"] == null || !(bool)step.functionParams["supressPlayClick"])
				{
					arenaSelector.OnPlayClicked();
				}
				currentStep.onComplete();
			};
		}

		/// <summary>
		/// Needs game, which OnGameReady sets. With isBadPlay, aiLevel is truncated to an int for
		/// SetBadPlay, so 2.7 becomes 2, and the AI level is fixed at 1; otherwise aiLevel drives
		/// an MCTS analyzer.
		/// </summary>
		public void InitializeGame(OnboardingStep step)
		{
			PlayerAIControl aiControl = game.RemotePlayer as PlayerAIControl;
			float aiLevel = (float)step.functionParams["aiLevel"];
			if ((bool)step.functionParams["isBadPlay"])
			{
				Log("Setting bad play");
				aiControl.analyzer.SetBadPlay((int)aiLevel);
				aiControl.analyzer.SetAILevel(1f);
			}
			else
			{
				aiControl.analyzer.SetAILevel(aiLevel);
				aiControl.analyzer.SetAnalyzerType(AnalyzerType.MCTS);
			}
			step.onComplete();
		}

		/// <summary>
		/// Sets the delay before the first hint to 0, stops the host reacting to taps, and greets
		/// the player after 5.5 s. The step completes from OnPlayerClicked, not here.
		/// </summary>
		public void ShowWelcomeMessage(OnboardingStep step)
		{
			game.Logic.gameRules.hintIntervalToFirstHint = 0;
			host.reactToClicks = false;
			DOVirtual.DelayedCall(5.5f, delegate ()
			{
				host.Enter(true, true).OnComplete(delegate ()
				{
					host.ParseAndPlayText(step, false);
					host.PlayAnimation("hello");
					MasterAudio.PlaySound("character_koala_hi");
					GlobalClickListener.Instance.OnClick += OnPlayerClicked;
				});
			});
		}

		private void OnPlayerClicked()
		{
			// Assigning null drops every listener on the global click event, so this handler runs
			// once.
			GlobalClickListener.Instance.OnClick = null;
			host.reactToClicks = true;
			host.ShowNextSentence();
			host.HideTapToContinue();
			DOVirtual.DelayedCall(1.3f, delegate ()
			{
				host.CloseBubble();
				this.onboardingDarkOverlay.boardHighlight.HideBoardHighlight();
				host.Exit();
			});
			// After 2 s the AI override set by DisableAI is lifted, the AI moves, the game
			// unpauses and the step completes.
			DOVirtual.DelayedCall(2f, delegate ()
			{
				PlayerAIControl aiControl = this.game.RemotePlayer as PlayerAIControl;
				aiControl.Override = false;
				aiControl.InteractWithBoard();
				game.TogglePause(false);
				currentStep.onComplete();
			});
		}

		public void SecondPlayerTurn(OnboardingStep step)
		{
			// Sets a 5 s delay before the first hint, replacing the 0 that ShowWelcomeMessage set.
			game.Logic.gameRules.hintIntervalToFirstHint = 5;
			step.onComplete();
		}
	}
}
