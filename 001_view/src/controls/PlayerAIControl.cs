using DG.Tweening;
using Match3Engine;
using Match3Engine.AI;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Utils;

namespace controls
{
    /// <summary>
    /// The bot: its analyzer picks each action when the board waits for it
    /// </summary>
    public class PlayerAIControl : PlayerClientControl
    {
        private const float THINK_TIME = 1f;

        public AIAnalyzer analyzer;

        /// <summary>
        /// While set, the bot waits instead of playing (the onboarding plays its moves)
        /// </summary>
        public bool Override;

        private readonly float aiLevel;
        private Tween thinkTween;

        public PlayerAIControl(PlayerModel player, float aiLevel, GameLogic logic)
            : base(player, MainUser.Instance.practiceState, logic, PlayerType.AI)
        {
            this.aiLevel = aiLevel;
        }

        public void ConnectToGame(AnalyzerType analyzerType, uint seed)
        {
            analyzer = new AIAnalyzer(this, aiLevel, Logic, analyzerType);
            analyzer.aiRandom = new RandomWrapper((int)seed);
        }

        public override void InteractWithBoard()
        {
            base.InteractWithBoard();
            if (Override)
            {
                return;
            }

            KillThinking();
            thinkTween = DOVirtual.DelayedCall(THINK_TIME, PlayNextAction);
        }

        public override bool TryToPerformSwap(Point position1, Point position2)
        {
            if (!base.TryToPerformSwap(position1, position2))
            {
                return false;
            }
            Swap(position1, position2);
            return true;
        }

        public override bool TryToPerformClickOnPosition(Point position)
        {
            if (!base.TryToPerformClickOnPosition(position))
            {
                return false;
            }
            Click(position);
            return true;
        }

        public override void EndTurn()
        {
            KillThinking();
            base.EndTurn();
        }

        public override void EndGame()
        {
            KillThinking();
            base.EndGame();
        }

        private void PlayNextAction()
        {
            thinkTween = null;
            if (Override || !IsCanPlay)
            {
                return;
            }

            PlayerActionModel action = analyzer.CalculateNextMove(IsCanUseAbility);
            analyzer.Cleanup();
            if (action == null)
            {
                return;
            }

            switch (action.type)
            {
                case PlayerActionType.Swap:
                    TryToPerformSwap(action.a, action.b);
                    break;
                case PlayerActionType.AbilityActivate:
                    ActivateSpecialAbility(action.abilityType);
                    break;
                case PlayerActionType.AbilityUse:
                    TryToPerformClickOnPosition(action.a);
                    break;
                case PlayerActionType.BoardAbilityActivate:
                    ActivateBoardAbility(action.boardAbilityType);
                    break;
            }
        }

        private void KillThinking()
        {
            if (thinkTween != null)
            {
                thinkTween.Kill();
                thinkTween = null;
            }
        }
    }
}
