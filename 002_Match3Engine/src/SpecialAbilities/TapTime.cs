/*
 * Lets the player tap up to piecesAmount cells while the ability is active, converting each tapped
 * slot immediately. Use then destroys every tapped cell. Positions holds the taps, with
 * Point.MinValue marking unused entries, and FilledPositions reads back only the real taps. Both
 * settings come from additionalParams and default to 50 pieces and a time of 5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Models;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.SpecialAbilities
{
	[Serializable]
	public class TapTime : SpecialAbility
	{
		private int piecesAmount;
		public int time { get; private set; }

		public TapTime(PlayerControl player) : base(player, 0)
		{
			if (Config.additionalParams != null)
			{
				var piecesAmountParam = Config.additionalParams.FirstOrDefault(param => param.key == "piecesAmount");
				piecesAmount = piecesAmountParam != null ? Convert.ToInt32(piecesAmountParam.value) : 50;
			}
			else
				piecesAmount = 50;

			// The number of taps the ability accepts equals the configured piece amount.
			RequiredPositions = piecesAmount;

			if (Config.additionalParams != null)
			{
				var timeParam = Config.additionalParams.FirstOrDefault(param => param.key == "time");
				time = timeParam != null ? Convert.ToInt32(timeParam.value) : 5;
			}
			else
				time = 5;
		}

		internal override void Activate(GameLogic logic)
		{
			IsActivated = true;

			var filledPositions = FilledPositions();
			currentPositionFilled = filledPositions.Count;

			// Positions is reset only when no tap is recorded, so activating again keeps earlier
			// taps.
			if (currentPositionFilled == 0)
			{
				Positions = new Point[RequiredPositions];
				for (var i = 0; i < Positions.Length; i++)
					Positions[i] = Point.MinValue;
			}
		}

		public override bool CanDeactivate()
		{
			return false;
		}

		public override bool FillPosition(GameLogic logic, Point position)
		{
			if (logic.Board[position].CanParticipateInMatches() && base.FillPosition(logic, position))
			{	
				var currentSlot = logic.Board[position];
				var convertList = new List<ConvertSlotModel>();
				convertList.Add(new ConvertSlotModel(currentSlot, position, ConvertType.Value));
				// Each accepted tap converts its slot's value at once, with an empty completion
				// callback.
				logic.ConvertSlots(new ConversionModel(convertList, ConversionOrigin.AbilityActivated, SpecialAbilityType.TapTime, () => {}, this));
			}

			// Reports true whether or not the tap was accepted.
			return true;
		}

		public List<Point> FilledPositions()
		{
			var filledPositions = new List<Point>();
			if (Positions != null)
			{
				foreach (var position in Positions)
				{
					// Entries still holding Point.MinValue are skipped; only entries with x >= 0
					// count as taps.
					if (position.x >= 0)
						filledPositions.Add(position);
				}
			}

			return filledPositions;
		}

		public override void Use(GameLogic logic)
		{
			base.Use(logic);

			var filledPositions = FilledPositions();

			// With no taps there is nothing to destroy, so the move is ended directly.
			if (filledPositions.Count > 0)
				logic.DestroyMatches(new ComboModel(ComboType.Ability, filledPositions, filledPositions[0], SpecialAbilityType.TapTime));
			else
				logic.EndMove();
		}

		public static SlotValueType[] availableSlotTypes = new SlotValueType[] { SlotValueType.Row, SlotValueType.Column, SlotValueType.Bomb, SlotValueType.Fireworks };
	}
}
