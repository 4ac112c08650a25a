/*
 * Drives the match's round-start and turn-switch UI animations with DOTween sequences and keeps
 * the round counter, timer, moves and player focus in step with the game logic. Init subscribes to
 * the RoundStart and SwitchTurn effects. StartRound or SwitchTurn builds the sequence and stores
 * it in currSequence. The effects' WaitingForTurnStart event can pause that sequence until
 * FinishAnimation resumes it. Their Done events then switch the board to the active player and
 * raise AnimationDone. Booster use temporarily lifts the top panel's canvas sorting while the
 * boosted player's score tab is open.
 */
using System;

using DG.Tweening;

using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;

using UnityEngine;

using view.effects;


public class DefaultUIController : UIController
{
    /// <summary>
    /// Looked up in Init from the "View" child of the game board; both done handlers get their
    /// board switch sequence from it.
    /// </summary>
    private view.BoardView boardView;

    private GameLogic logic;

    private Match3GameData gameData;

    private bool boosterUsed;
    private PlayerUI boosterUsedCurrPlayer;

    /// <summary>
    /// The player whose turn is being animated, set by StartRound and SwitchTurn and read later by
    /// the done and refill handlers, so one of those two must run before its effect finishes.
    /// </summary>
    private controls.PlayerClientControl startRoundCurrPlayer;

    private bool isFirstRound;

    /// <summary>
    /// Handshake flag shared by ReadyForTurnStartHandler, WaitingForTurnStartHandler and
    /// FinishAnimation that decides whether the running sequence must stop and wait for the turn to
    /// start.
    /// </summary>
    private bool canFinishAnimation;
    public event Action ReadyForTurnStart;

    /// <summary>
    /// Sequence that WaitingForTurnStartHandler pauses and FinishAnimation resumes; StartRound and
    /// SwitchTurn replace it.
    /// </summary>
    private Sequence currSequence;
    public event Action AnimationDone;


    public void Init(GameLogic logic, Match3GameData gameData)
    {
        this.logic = logic;
        this.gameData = gameData;

        boardView = view.GameBuilder.GameBoard.Find("View").GetComponent<view.BoardView>();

        // Each round covers two turns, one per player, so 10 turns per game gives 5 rounds.
        GameUI.Elements.Rounds.Init(logic.gameRules.turnsPerGame / 2);

        GameUI.Elements.TournamentRules.Init(gameData);

        GameUI.Elements.BottomRules.Init(gameData);

        // animations init
        GameUI.Elements.RoundStart.ReadyForTurnStart += ReadyForTurnStartHandler;
        GameUI.Elements.RoundStart.WaitingForTurnStart += WaitingForTurnStartHandler;
        GameUI.Elements.RoundStart.Done += StartRoundDoneHandler;

        GameUI.Elements.SwitchTurn.ReadyForTurnStart += ReadyForTurnStartHandler;
        GameUI.Elements.SwitchTurn.WaitingForTurnStart += WaitingForTurnStartHandler;
        GameUI.Elements.SwitchTurn.Done += SwitchTurnDoneHandler;
    }

    /// <summary>
    /// Recomputes the round from the turns left, e.g. turnsPerGame 10 with Turns 6 gives (10 - 6) /
    /// 2 = round 2.
    /// </summary>
    public void Rebuild()
    {
        foreach (PlayerUI player in GameUI.Players)
        {
            player.Rebuild();
        }

        // rebuild other elements
        var isLeft = logic.CurrentPlayer.Index == GameUI.PlayerLeft.Control.Index;
        GameUI.Elements.Timer.Rebuild(isLeft);

        var round = (logic.gameRules.turnsPerGame - logic.Turns) / 2;
        GameUI.Elements.Rounds.SetRound(isLeft, round);
    }

    /// <summary>
    /// With no subscriber the animation may run straight through. With a subscriber the flag is
    /// cleared before the call, so the sequence pauses at the waiting point unless FinishAnimation
    /// runs first.
    /// </summary>
    private void ReadyForTurnStartHandler()
    {
        canFinishAnimation = true;

        if (ReadyForTurnStart != null)
        {
            canFinishAnimation = false;

            ReadyForTurnStart();
        }
    }

    /// <summary>
    /// Currently pauses only when a ReadyForTurnStart listener has not yet answered with
    /// FinishAnimation.
    /// </summary>
    private void WaitingForTurnStartHandler()
    {
        Debug.LogFormat(
            "WaitingForTurnStartHandler (pausing here) canFinishAnimation={0} elapsed sequence: {1} duration: {2}",
            canFinishAnimation,
            currSequence.Elapsed(true),
            currSequence.Duration(true));

        if (!canFinishAnimation)
        {
            currSequence.Pause();
        }
    }

    /// <summary>
    /// Works in either order: called before the waiting point it sets the flag so no pause happens,
    /// and called after it resumes the paused sequence.
    /// </summary>
    public void FinishAnimation()
    {
        Debug.LogFormat(
            "FinishAnimation canFinishAnimation={0} elapsed sequence: {1} duration: {2}",
            canFinishAnimation,
            currSequence.Elapsed(true),
            currSequence.Duration(true));

        if (!canFinishAnimation)
        {
            canFinishAnimation = true;

            currSequence.Play();
        }
    }

    /// <summary>
    /// The score tab handlers remain subscribed until ScoreTabClosedHandler removes them, so the
    /// sorting override covers one open and close of the tab.
    /// </summary>
    public void BoosterUseStart(PlayerUI player)
    {
        boosterUsed = true;
        boosterUsedCurrPlayer = player;
        boosterUsedCurrPlayer.Booster.BoosterUseStart();

        // adjust top panel to show above boosted player's table for just his score update
        boosterUsedCurrPlayer.Score.ScoreTabOpened += ScoreTabOpenedHandler;
        boosterUsedCurrPlayer.Score.ScoreTabClosed += ScoreTabClosedHandler;
    }

    /// <summary>
    /// Does nothing unless BoosterUseStart ran since the last end, so repeated calls are harmless.
    /// </summary>
    public void BoosterUseEnd(int maxEnergy)
    {
        if (boosterUsed)
        {
            boosterUsed = false;
            boosterUsedCurrPlayer.Booster.BoosterUseEnd(maxEnergy);
        }
    }

    private void ScoreTabOpenedHandler()
    {
        Canvas topCanvas = GameUI.Elements.TopPanel;

        topCanvas.overrideSorting = true;
        topCanvas.sortingLayerName = "AbilityEffect";
        topCanvas.sortingOrder = 1;
    }

    private void ScoreTabClosedHandler()
    {
        Canvas topCanvas = GameUI.Elements.TopPanel;

        topCanvas.overrideSorting = false;

        boosterUsedCurrPlayer.Score.ScoreTabOpened -= ScoreTabOpenedHandler;
        boosterUsedCurrPlayer.Score.ScoreTabClosed -= ScoreTabClosedHandler;
    }

    /// <summary>
    /// Builds the round intro timeline. The delay before the RoundStart effect grows for booster
    /// reveals and for a recent win or lose announcement. The round counter updates 0.5 s (short
    /// variant) or 1.5 s after the effect starts.
    /// </summary>
    public Sequence StartRound()
    {
        startRoundCurrPlayer = logic.CurrentPlayer as controls.PlayerClientControl;

        bool isLeft = startRoundCurrPlayer.View.isLeft;

        int round = (logic.gameRules.turnsPerGame - logic.Turns) / 2;

        // With turnsPerGame 10: Turns 10 is the first round, Turns 2 or less is the last round,
        // and Turns 0 or less is a tie breaker.
        var isEndOfGame = logic.Turns <= 2;

        var isTieBreaker = logic.Turns <= 0;

        isFirstRound = logic.gameRules.turnsPerGame == logic.Turns;

        var roundStartVariant = UIEffectRoundStart.Variant.TwoLinesShort;

        var isLastMove = true;

        switch (GameUI.Onboarding.Progression)
        {
            case UIOnboardingProgression.FirstGame:
                roundStartVariant = UIEffectRoundStart.Variant.TwoLinesLongParticles;
                break;

            case UIOnboardingProgression.NoBooster:
                roundStartVariant = isFirstRound
                    ? UIEffectRoundStart.Variant.TwoLinesLongParticles
                    : UIEffectRoundStart.Variant.TwoLinesLong;
                break;

            case UIOnboardingProgression.FirstBooster:
                roundStartVariant = isFirstRound
                    ? UIEffectRoundStart.Variant.TwoLinesLongParticles
                    : UIEffectRoundStart.Variant.TwoLinesLong;
                isLastMove = false;
                break;

            case UIOnboardingProgression.EarlyBoosters:
                roundStartVariant = isFirstRound
                    ? UIEffectRoundStart.Variant.TwoLinesShort
                    : UIEffectRoundStart.Variant.TwoLinesLong;
                isLastMove = false;
                break;

            case UIOnboardingProgression.Done:
                roundStartVariant = isFirstRound
                    ? UIEffectRoundStart.Variant.TwoLinesShort
                    : UIEffectRoundStart.Variant.TwoLinesLong;
                isLastMove = true;
                break;

            default:
                break;
        }

        // The development flag overrides the onboarding choice, and the end-of-game rule below
        // overrides both.
        if (controls.Configurations.ENABLED(DEVELOPMENT_FLAG.FORCE_SHORT_ROUND_START))
        {
            roundStartVariant = UIEffectRoundStart.Variant.TwoLinesShort;
        }

        if (isEndOfGame)
        {
            roundStartVariant = GameUI.Onboarding.Progression == UIOnboardingProgression.FirstGame
                ? UIEffectRoundStart.Variant.TwoLinesLongParticles
                : UIEffectRoundStart.Variant.TwoLinesShort;
        }

        Sequence sequence = DOTween.Sequence();

        var showPlayerIntro = 0f;

        // Relies on enum ordering: booster reveals happen on the first round for progression
        // values from NoBooster on. For FirstBooster the intro delay is 2 + 1.5 = 3.5 s. For Done
        // it is 1.5 s.
        if (isFirstRound && GameUI.Onboarding.Progression >= UIOnboardingProgression.NoBooster)
        {
            var firstBooster = GameUI.Onboarding.Progression == UIOnboardingProgression.FirstBooster;

            GameUI.PlayerLeft.RevealBooster(isLastMove, firstBooster);
            GameUI.PlayerRight.RevealBooster(isLastMove, firstBooster);

            showPlayerIntro += isLastMove ? 1.5f : 2f;

            if (firstBooster)
            {
                showPlayerIntro += 1.5f;
            }
        }

        // must wait for seconds if someone is announced win/lose
        if (Time.time - OnScreenEffects.LastTimeUp < 1.7f)
        {
            showPlayerIntro += 1.7f - Time.time + OnScreenEffects.LastTimeUp;
        }

        sequence.Insert(showPlayerIntro,
            GameUI.Elements.RoundStart.Show(isLeft, round, isEndOfGame, isTieBreaker, roundStartVariant));

        float showUpdatedRoundDuration = roundStartVariant == UIEffectRoundStart.Variant.TwoLinesShort
            ? 0.5f
            : 1.5f;

        showPlayerIntro += showUpdatedRoundDuration;

        sequence.InsertCallback(showPlayerIntro,
            () =>
            {
                if (isTieBreaker)
                {
                    GameUI.Elements.Rounds.ShowTieBreaker();
                }
                else
                {
                    GameUI.Elements.Rounds.SetRound(isLeft, round);
                }
            });

        // Removing before adding keeps exactly one subscription however many times StartRound
        // runs.
        GameUI.Elements.RoundStart.MoveRefilled -= StartRoundMoveRefilledHandler;
        GameUI.Elements.RoundStart.MoveRefilled += StartRoundMoveRefilledHandler;

        currSequence = sequence;

        return sequence;
    }

    /// <summary>
    /// The helper overlay, when the onboarding returns one, is appended only when the left side
    /// gets the turn.
    /// </summary>
    private Sequence SwitchPlayers(bool isLeft)
    {
        GameUI.Elements.Timer.StartTimer(isLeft);

        Sequence sequence = boardView.SwitchPlayers(isLeft);

        // Focus is set only after the board switch animation finishes.
        sequence.AppendCallback(() =>
        {
            foreach (PlayerUI player in GameUI.Players)
            {
                player.SetFocus(player.Control.Index == startRoundCurrPlayer.Index);
            }
        });

        if (isLeft)
        {
            var tween = GameUI.Onboarding.ShowHelperOverlay();

            if (tween != null)
            {
                sequence.Append(tween);
            }
        }

        return sequence;
    }

    /// <summary>
    /// The first half of the refills goes to the starting player and the second half to the
    /// opponent. With refillsCount 6, indices 0 to 2 fill the starter's slots 0 to 2 and indices 3
    /// to 5 fill the opponent's slots 0 to 2. refillsCount must be at least 2, or the modulo
    /// divides by zero.
    /// </summary>
    private void StartRoundMoveRefilledHandler(int refillIndex, int refillsCount)
    {
        controls.PlayerClientControl startRoundPlayer = refillIndex < refillsCount / 2
            ? startRoundCurrPlayer
            : logic.Players.Find(player => player.Index != startRoundCurrPlayer.Index) as controls.PlayerClientControl;

        startRoundPlayer.View.RefillMove(refillIndex % (refillsCount / 2));
    }

    private void StartRoundDoneHandler()
    {
        GameUI.PlayerLeft.SetMoves(logic.gameRules.movesPerTurn);
        GameUI.PlayerRight.SetMoves(logic.gameRules.movesPerTurn);

        boardView.ToggleClickMode(false);

        // The emotes button is offered on the first round except in the "academy-room" setting.
        if (isFirstRound && gameData.ShowSettings.id != "academy-room")
        {
            GameUI.PlayerLeft.ShowOpenEmotesButton();
        }

        // Local guard so this callback raises AnimationDone at most once per round start.
        bool isDoneCallbackCalled = false;
        Sequence sequence = SwitchPlayers(startRoundCurrPlayer.View.isLeft);
        sequence.AppendCallback(() =>
        {
            if (AnimationDone != null && !isDoneCallbackCalled)
            {
                isDoneCallbackCalled = true;
                AnimationDone();
            }
        });
    }

    /// <summary>
    /// Only records the player and the sequence; the board switch itself happens in
    /// SwitchTurnDoneHandler when the effect signals Done.
    /// </summary>
    public Sequence SwitchTurn()
    {
        startRoundCurrPlayer = logic.CurrentPlayer as controls.PlayerClientControl;

        bool isLeft = startRoundCurrPlayer.View.isLeft;

        currSequence = GameUI.Elements.SwitchTurn.Show(isLeft);

        return currSequence;
    }

    private void SwitchTurnDoneHandler()
    {
        bool isLeft = startRoundCurrPlayer.View.isLeft;

        Sequence sequence = SwitchPlayers(isLeft);

        sequence.AppendCallback(() =>
        {
            GameUI.Elements.Rounds.SwitchPlayer(isLeft);
        });

        sequence.AppendCallback(() =>
        {
            boardView.ToggleClickMode(false);

            if (AnimationDone != null)
            {
                AnimationDone();
            }
        });
    }
}
