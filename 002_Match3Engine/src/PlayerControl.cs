using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine
{
	public class PlayerControl
	{
		public Action<Point, Point> swapped;
		public Action<Point> clicked;
		public Action abilityActivated;
		public Action abilityDeactivated;
		public Action<BoardAbility> boardAbilityActivated;

		public SpecialAbility ability;
		Dictionary<BoardAbilityType, BoardAbility> boardAbilities = new Dictionary<BoardAbilityType, BoardAbility>();

		public PlayerModel Model { get; protected set; }
		public GameLogic Logic { get; set; }
		public bool IsMyTurn { get; set; }

		public int Index => Model.index;
		public string Name => Model.name;
		public SlotColor SlotType => Model.slotType;
		public int Score { get => Model.score; set => Model.score = value; }
		public int RoundsWon { get => Model.roundsWon; set => Model.roundsWon = value; }
		public int MaxRoundScore { get => Model.maxRoundScore; set => Model.maxRoundScore = value; }
		public int Energy { get => Model.Energy; set => Model.Energy = value; }
		public List<int> Collected => Model.Collected;
		public int IdleTurnsCount => Model.IdleTurnsCount;
		public bool HasPlayedThisTurn => Model.HasPlayedThisTurn;
		public bool IsAbilityUsedThisMove => Model.isAbilityUsedThisMove;
		public bool IsAbilityUsedThisTurn => Model.isAbilityUsedThisTurn;
		public bool IsBoardAbilityUsedThisMove => Model.isBoardAbilityUsedThisMove;
		public SpecialAbilityType ActiveSpecialAbility => Model.activeSpecialAbilityType;
		public BoardAbilityType ActiveBoardAbility => Model.activeBoardAbilityType;

		public int EnergyToAbility
		{
			get
			{
				MatchRulesModel rules = Logic != null ? Logic.gameRules : null;
				int cost = rules != null && rules.specialAbilityCostOverride > 0 ? rules.specialAbilityCostOverride : ability?.Cost ?? -1;
				return rules != null ? cost + rules.increaseSpecialAbilityCostEveryUseBy * Model.specialAbilityUsed : cost;
			}
		}

		public bool IsSpecialAbilityEnergyFull => Energy >= EnergyToAbility;

		public PlayerControl(PlayerModel model)
		{
			Model = model;
			if (model.Swaps == null)
				model.Swaps = new Point[0][];
			if (model.specialAbilityType != SpecialAbilityType.None)
				ability = SpecialAbility.GetByType(this, model.specialAbilityType);
		}

		public BoardAbility GetBoardAbility(BoardAbilityType type)
		{
			if (!boardAbilities.ContainsKey(type))
				boardAbilities[type] = BoardAbility.GetByType(this, type);
			return boardAbilities[type];
		}

		public virtual void StartGame()
		{
			Model.IdleTurnsCount = 0;
		}

		public virtual void EndGame()
		{
			IsMyTurn = false;
			DisconnectEvents();
		}

		public virtual void TakeTurn()
		{
			IsMyTurn = true;
			Model.HasPlayedThisTurn = false;
			Model.isAbilityUsedThisTurn = false;
		}

		public virtual void EndTurn()
		{
			IsMyTurn = false;
			Model.IdleTurnsCount = HasPlayedThisTurn ? 0 : IdleTurnsCount + 1;
		}

		public virtual void StartMove()
		{
			Model.isAbilityUsedThisMove = false;
			Model.isBoardAbilityUsedThisMove = false;
		}

		public virtual void EndMove()
		{
		}

		public void MadeMove()
		{
			Model.HasPlayedThisTurn = true;
		}

		public void DisconnectEvents()
		{
			swapped = null;
			clicked = null;
			abilityActivated = null;
			abilityDeactivated = null;
			boardAbilityActivated = null;
		}

		public virtual void DeactivateAbility()
		{
			if (ability != null && ability.IsActivated)
				ability.Deactivate(Logic);
			if (ActiveBoardAbility != BoardAbilityType.None)
				GetBoardAbility(ActiveBoardAbility).Deactivate(Logic);
		}

		public void BeforeCombosDestroy(List<ComboModel> combosToDestroy)
		{
			Model.DestroyedPositionsHistory.Add(combosToDestroy.SelectMany(combo => combo.positions).Distinct().ToList());
		}

		public void UseSpecialAbility(SpecialAbility specialAbility)
		{
			if (!specialAbility.IsPassiveAbility || !specialAbility.DelayUse)
				SpendAbility();
		}

		public void UsePassiveAbility()
		{
			SpendAbility();
		}

		void SpendAbility()
		{
			Energy = Math.Max(0, Energy - EnergyToAbility);
			Model.specialAbilityUsed++;
			Model.isAbilityUsedThisMove = true;
			Model.isAbilityUsedThisTurn = true;
		}

		public void UseBoardAbility(BoardAbility boardAbility)
		{
			Model.SetBoardAbilityUsed(boardAbility.Type);
			Model.isBoardAbilityUsedThisMove = true;
		}

		public PlayerControl Clone()
		{
			return new PlayerControl(Model.Clone()) { Logic = Logic, IsMyTurn = IsMyTurn };
		}

		public PlayerModel ToModel()
		{
			return Model.Clone();
		}

		public string GetStateString()
		{
			return string.Format("{0}|{1}|{2}|{3}|", Index, Score, Energy, RoundsWon);
		}
	}
}
