using System;
using DG.Tweening;
using Match3Engine;
using Match3Engine.Data;

/// <summary>
/// Drives the in-game UI through the turns: round start, turn switch, and when the next turn may start
/// </summary>
public interface UIController
{
    event Action ReadyForTurnStart;
    event Action AnimationDone;

    void Init(GameLogic logic, Match3GameData gameData);
    void Rebuild();
    Sequence StartRound();
    Sequence SwitchTurn();
    void FinishAnimation();
}
