/*
 * Runs a memory round. On first activation it picks piecesAmount target slots, excluding specials,
 * board specials, red and blue slots, and (0,0). FillPosition then expects the targets to be
 * clicked in order. Each correct click turns its slot into a random special type, and a click on
 * an unfilled non-target cell ends progress. Use destroys the correctly clicked slots and clears
 * the targets. Activating again before Use resumes from the stored Positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using Match3Engine.Utils;


namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class MemoryGame : SpecialAbility
    {
		/// <summary>
		/// Pool that each correct click draws its special type from.
		/// </summary>
		public static SlotValueType[] availableSlotTypes = new SlotValueType[] {
			SlotValueType.Row, SlotValueType.Column,
			SlotValueType.Bomb, SlotValueType.Fireworks
		};

		/// <summary>
		/// Target count, from the "piecesAmount" param, 7 by default; it also sets
		/// RequiredPositions.
		/// </summary>
		private int piecesAmount;

        /// <summary>
        /// Null until the first activation and set back to null by Use, which triggers fresh
        /// targets next time.
        /// </summary>
        public Point[] PointsToRemember { get; set; }

		public int CurrentPositionFilled { get { return currentPositionFilled; } }

        public MemoryGame(PlayerControl player) : base(player)
        {
			if (Config.additionalParams != null)
			{
				SpecialAbilityModelParam piecesAmountParam = Config.additionalParams.FirstOrDefault(param => param.key == "piecesAmount");
				piecesAmount = piecesAmountParam != null ? Convert.ToInt32(piecesAmountParam.value) : 7;

			}
			else
			{
				piecesAmount = 7;
			}
            RequiredPositions = piecesAmount;
        }

        internal override void Activate(GameLogic logic)
        {
            this.IsActivated = true;
            this.currentPositionFilled = 0;
			if (PointsToRemember == null) // if first time, generate points
			{
				this.Positions = new Point[this.RequiredPositions];
				for (int i = 0; i < this.Positions.Length; i++)
				{
					// The code treats any position with a negative x as unfilled.
					this.Positions[i] = Point.MinValue;
				}
				PointsToRemember = logic.Board.GetSlotPrioritize(logic.Random, piecesAmount, (x, y) => { return false; }, (x, y) => { return logic.Board[x, y].IsSpecial || logic.Board[x,y].value == SlotValueType.BoardSpecial || logic.Board[x, y].color == SlotColor.Red || logic.Board[x, y].color == SlotColor.Blue || (x == 0 && y == 0); }).ToArray();
			}
			else // else figure out where we left
			{
				for (int i = 0; i < this.Positions.Length; i++)
				{
					// Resuming sets the counter one past the last filled index: filled 0, 1 and 2
					// gives 3.
					if (Positions[i].x >= 0) currentPositionFilled = i + 1;
				}
			}
			MemoryGameActivateResponse response = new MemoryGameActivateResponse();
			foreach (Point point in PointsToRemember)
			{
				if (point.x >= 0) response.pointsToRemember.Add(point);
			}
			foreach (Point point in Positions)
			{
				if (point.x >= 0) response.clickedPositions.Add(point);
			}
            logic.ActivateMemoryGame(response);
        }

		public override bool CanDeactivate()
		{
			return false;
		}

		public override bool FillPosition(GameLogic logic, Point position)
        {
            // A click on the expected next target advances, and a repeat click on an already
            // filled cell changes nothing.
            if (this.PointsToRemember[currentPositionFilled] == position || Positions.Contains(position))
            {
				if (this.PointsToRemember[currentPositionFilled] == position)
				{
					this.Positions[currentPositionFilled] = position;
					this.currentPositionFilled++;

					SlotModel specialSlot = logic.Board[position].ToSpecial(availableSlotTypes.Sample(logic.Random));
					List<ConvertSlotModel> convertSlotModels = new List<ConvertSlotModel>();
					convertSlotModels.Add(new ConvertSlotModel(specialSlot, position, ConvertType.Value));
					logic.ConvertSlots(new ConversionModel(convertSlotModels, ConversionOrigin.AbilityActivated, SpecialAbilityType.MemoryGame, () => {}, null));
				}
            }
			else if (!Positions.Contains(position))
			{
				// A wrong click moves the counter to RequiredPositions, the same value reached
				// after every target is clicked.
				this.currentPositionFilled = this.RequiredPositions;
			}
            // Returns true whatever the click did.
            return true;
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

			// Cleared so the next Activate picks new targets instead of resuming.
			this.PointsToRemember = null;
			List<Point> points = new List<Point>();
			foreach (Point point in Positions)
			{
				if (point.x >= 0) points.Add(point);
			}
			// The first clicked slot is the origin; with nothing clicked, the move just ends.
			if (points.Count > 0) logic.DestroyMatches(new ComboModel(ComboType.Ability, points, points[0], SpecialAbilityType.MemoryGame));
			else logic.EndMove();
        }
    }
}
