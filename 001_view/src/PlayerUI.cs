using System;
using controls;
using DG.Tweening;
using Match3Engine.Data;
using UnityEngine;
using view;

/// <summary>
/// In-game UI of one player: booster, helpers, moves, score and character
/// </summary>
public class PlayerUI : MonoBehaviour
{
    public event Action SpecialAbilityActivated;
    public event Action<BoardAbilityType> BoardAbilityActivated;

    public bool isLeft;
    public SpecialAbilityButton specialAbilityButton;

    public PlayerClientControl Control { get; private set; }
    public UIPlayerBooster Booster { get; private set; }
    public UIPlayerCharacter Character { get; private set; }
    public UIPlayerHelpers Helpers { get; private set; }
    public UIPlayerMoves Moves { get; private set; }
    public UIPlayerScore Score { get; private set; }

    public string Name => Control.Name;
    public Transform ScoreTarget => Score.transform;
    public Transform EnergyTarget => Booster.EnergyTarget;
    public Transform ExtraMoveTarget => Moves.ExtraMoveTarget;
    public Transform abilityTransform => Booster.transform;
    public Transform scoreTransform => Score.transform;

    private void Awake()
    {
        Booster = transform.Find("Booster").GetComponent<UIPlayerBooster>();
        Character = transform.Find("Character").GetComponent<UIPlayerCharacter>();
        Helpers = transform.Find("Helpers").GetComponent<UIPlayerHelpers>();
        Moves = transform.Find("Moves").GetComponent<UIPlayerMoves>();
        Score = transform.Find("Score").GetComponent<UIPlayerScore>();
        specialAbilityButton = Booster.transform.Find("ActivateButton").GetComponent<SpecialAbilityButton>();
    }

    public void Init(PlayerClientControl control)
    {
        Control = control;

        Booster.Init(isLeft, control);
        Helpers.Init(isLeft, control.Model.BoardAbilities);
        Character.Init(Configurations.GetPlayerSkin(control.UserState.skinId), isLeft, control);
        Moves.SetMovesOrder(isLeft);
        Score.SetScore(control.Score);

        Booster.ActivateButtonClicked += () =>
        {
            if (SpecialAbilityActivated != null) SpecialAbilityActivated();
            // the activate button is the booster's special ability button
            if (specialAbilityButton.clicked != null) specialAbilityButton.clicked();
        };
        Helpers.HelperClicked += type =>
        {
            if (BoardAbilityActivated != null) BoardAbilityActivated(type);
        };
    }

    public void Rebuild()
    {
        Booster.Rebuild();
        Character.Rebuild();
        Score.SetScore(Control.Score);
        Booster.SetEnergy(Control.Energy, Control.EnergyToAbility);
    }

    public void SetFocus(bool focus)
    {
        SetFocus(focus, false);
    }

    public void SetFocus(bool focus, bool isGameEnd)
    {
        Booster.SetFocus(focus && !isGameEnd);
        Helpers.SetFocus(focus && !isGameEnd);
        Moves.SetFocus(focus);
        Character.SetFocus(focus);
    }

    public void HandleGameEnd()
    {
        SetAbilityButtonsInteractable(false);
        Score.CloseTab();
    }

    public void SetAbilityButtonsInteractable(bool interactable)
    {
        Booster.SetInteractable(interactable);
        Helpers.SetInteractable(interactable);
    }

    public void SetMoves(int moves)
    {
        Moves.SetMoves(moves);
    }

    public void RefillMove(int moveIndex)
    {
        Moves.RefillMove(moveIndex);
    }

    public void SetScore(int score)
    {
        Score.SetScore(score);
    }

    public void SetEnergy(int energy, int maxEnergy)
    {
        Booster.SetEnergy(energy, maxEnergy);
    }

    public void IncrementEnergy(int amount)
    {
        Booster.IncrementEnergy(amount);
    }

    public void SetBoosterState(BoosterState state)
    {
        Booster.SetState(state);
    }

    /// <summary>
    /// Button state of the booster: activate button (enabled or not) or the energy bar
    /// </summary>
    public void TogglePowerupState(bool isButtonActivateState, bool isAvailable)
    {
        Booster.SetState(!isButtonActivateState ? BoosterState.EnergyBar
            : isAvailable ? BoosterState.ActivateButtonEnabled : BoosterState.ActivateButtonDisabled);
    }

    public void RevealBooster(bool playShort, bool playUnlock)
    {
        Booster.RevealBoosterCard(playShort, playUnlock);
    }

    public Sequence AnimateLockBreak()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.AppendCallback(() => Booster.RevealBoosterCard(false, true));
        return sequence;
    }

    public void SetHelperState(BoardAbilityType type, HelperButtonState state, int usesLeft)
    {
        Helpers.SetHelperState(type, state, usesLeft);
    }

    public Transform GetBoardAbilityTransform(BoardAbilityType type)
    {
        return Helpers.GetHelperTransform(type);
    }

    public void HideHelperButtons()
    {
        Helpers.gameObject.SetActive(false);
    }

    public void AddExpectedScore(int score, bool isMoreToDestroy, int chainIndex)
    {
        Score.AddExpectedScore(score, isMoreToDestroy, chainIndex);
    }

    public void ShowScoreIncrease(int chainIndex)
    {
        Score.ShowScoreIncrease(chainIndex);
    }

    public void SetScoreTabCloseDelayLong()
    {
        Score.SetCloseDelayLong();
    }

    public void SetScoreTabManualClose()
    {
        Score.SetManualClose();
    }

    public void SetScoreTabAutoClose()
    {
        Score.SetAutoClose();
    }

    public Sequence CloseScoreTab()
    {
        return Score.CloseTab();
    }

    public void EndRound(Action done)
    {
        Score.EndRound(done);
    }

    public void ShowEmote(string emoteId, bool isSound = true, bool useMainStack = true)
    {
        Character.ShowEmote(emoteId, isSound, useMainStack);
    }

    public void ShowOpenEmotesButton()
    {
        Character.ShowOpenEmotesButton();
    }

    public void EnterScreen(float delay)
    {
        Character.EnterScreen(delay);
    }
}
