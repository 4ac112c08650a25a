using System.Collections.Generic;
using System.Linq;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;

namespace controls
{
    /// <summary>
    /// A player of the client's match: the engine's player with its in-game UI, and the rules of when it may act
    /// </summary>
    public abstract class PlayerClientControl : PlayerControl
    {
        private bool isInteracting;

        public PlayerType Type { get; private set; }
        public UserState UserState { get; private set; }
        public PlayerUI View { get; private set; }

        protected PlayerClientControl(PlayerModel player, UserState state, GameLogic logic, PlayerType type)
            : base(player)
        {
            UserState = state;
            Logic = logic;
            Type = type;
        }

        /// <summary>
        /// Whether the player may act now: its turn in an active game, with the board open to its input
        /// </summary>
        public bool IsCanPlay
        {
            get { return IsMyTurn && isInteracting && Logic.IsActive; }
        }

        public bool IsCanSwap
        {
            get { return swapped != null; }
        }

        public bool IsCanClick
        {
            get { return clicked != null; }
        }

        public bool IsHasSpecialAbility
        {
            get { return ability != null && IsSpecialAbilityEnergyFull; }
        }

        public bool IsCanUseAbility
        {
            get { return abilityActivated != null && IsHasSpecialAbility && !Logic.IsAbilityLocked && !IsAbilityUsedThisMove; }
        }

        public IEnumerable<BoardAbility> BoardAbilities
        {
            get { return Model.BoardAbilities.Keys.Select(GetBoardAbility); }
        }

        public bool IsCanUseBoardAbility(BoardAbilityType type)
        {
            return boardAbilityActivated != null && !IsBoardAbilityUsed(type) && !IsBoardAbilityUsedThisMove;
        }

        public bool IsCanDeactivateAbility()
        {
            return abilityDeactivated != null
                && ((ability != null && ability.IsActivated && ability.CanDeactivate()) || ActiveBoardAbility != BoardAbilityType.None);
        }

        public bool IsBoardAbilityUsed(BoardAbilityType type)
        {
            return Model.IsBoardAbilityUsed(type);
        }

        public SpecialAbilityType GetAvailableSpecialAbility()
        {
            return Model.specialAbilityType;
        }

        public virtual void SetView(PlayerUI view)
        {
            View = view;
            view.Init(this);
        }

        /// <summary>
        /// Takes the state of a rebuilt game
        /// </summary>
        public void Reset(PlayerModel model)
        {
            Model = model;
        }

        public virtual void InteractWithBoard()
        {
            isInteracting = true;
        }

        public void DisableInteractionWithBoard()
        {
            isInteracting = false;
        }

        public virtual void BoardStartedProcessing()
        {
        }

        public virtual void BoardEndedProcessing()
        {
        }

        public override void TakeTurn()
        {
            base.TakeTurn();
        }

        public override void EndTurn()
        {
            isInteracting = false;
            base.EndTurn();
        }

        public override void EndGame()
        {
            isInteracting = false;
            base.EndGame();
        }

        public virtual bool TryToPerformSwap(Point position1, Point position2)
        {
            return IsCanPlay && IsCanSwap;
        }

        public virtual bool TryToPerformClickOnPosition(Point position)
        {
            return IsCanPlay && IsCanClick;
        }

        public virtual void ActivateSpecialAbility(SpecialAbilityType type)
        {
            if (abilityActivated != null)
            {
                abilityActivated();
            }
        }

        public virtual void ActivateBoardAbility(BoardAbilityType type)
        {
            if (boardAbilityActivated != null)
            {
                boardAbilityActivated(GetBoardAbility(type));
            }
        }

        /// <summary>
        /// A player's request goes through the logic; otherwise (time up) the ability just stops
        /// </summary>
        public override void DeactivateAbility()
        {
            var deactivated = abilityDeactivated;
            bool isRequest = IsCanPlay && IsCanDeactivateAbility();
            base.DeactivateAbility();
            if (isRequest)
            {
                deactivated();
            }
        }

        public void Swap(Point position1, Point position2)
        {
            if (swapped != null)
            {
                swapped(position1, position2);
            }
        }

        public void Click(Point position)
        {
            if (clicked != null)
            {
                clicked(position);
            }
        }

        public void Emote(string emoteId)
        {
            View.ShowEmote(emoteId);
        }

        public void UpdateScore()
        {
            View.SetScore(Score);
        }

        public void UpdateEnergy()
        {
            View.SetEnergy(Energy, EnergyToAbility);
        }

        public void UpdateHelpers()
        {
            foreach (var boardAbility in Model.BoardAbilities)
            {
                var state = IsBoardAbilityUsed(boardAbility.Key) ? HelperButtonState.Used : HelperButtonState.Available;
                View.SetHelperState(boardAbility.Key, state, boardAbility.Value);
            }
        }
    }
}
