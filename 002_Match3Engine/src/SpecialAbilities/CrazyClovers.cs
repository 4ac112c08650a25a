/*
 * Spreads green across the board. Each green slot, or a random subset capped at piecesAmount,
 * picks explodeDirectionsAmount distinct random directions. The neighbour in each picked direction
 * turns green if it is a one-hit, non-green slot that is not a board special and not already
 * chosen. The recolored slots go to ConvertSlots with a callback that looks for combos around them
 * and destroys those combos or ends the move. sourceCellToColored records which source colored
 * which cells.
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
	public class CrazyClovers : SpecialAbility
	{

		/// <summary>
		/// Rebuilt on every Use. A source appears as a key only if it colored at least one cell.
		/// </summary>
		public Dictionary<Point, List<Point>> sourceCellToColored;

		// default values
		private int piecesAmount;
		private int explodeDirectionsAmount;
		private bool allowOutOfBounds;
		/// <summary>
		/// Offsets to pick from. When params exist, the list is rebuilt in the order up, down,
		/// left, right, and each direction stays unless its param is present and false.
		/// </summary>
		private List<Point> allDirections;

		public CrazyClovers (PlayerControl player) : base (player)
		{
			// Defaults, which the param block below may override.
			piecesAmount = 99;
			explodeDirectionsAmount = 2;
			allDirections = new List<Point> { new Point(-1, 0), new Point(1, 0), new Point(0, 1), new Point(0, -1) };

			allowOutOfBounds = false;

			if(Config.additionalParams != null)
			{
				SpecialAbilityModelParam piecesAmountParam = Config.additionalParams.FirstOrDefault(param => param.key == "piecesAmount");
				piecesAmount = piecesAmountParam != null ? Convert.ToInt32(piecesAmountParam.value) : 99;

				SpecialAbilityModelParam explodeDirectionsAmountParam = Config.additionalParams.FirstOrDefault(param => param.key == "explodeDirectionsAmount");
				explodeDirectionsAmount = explodeDirectionsAmountParam != null ? Convert.ToInt32(explodeDirectionsAmountParam.value) : 2;

				allDirections = new List<Point>();
				SpecialAbilityModelParam explodeUpParam = Config.additionalParams.FirstOrDefault(param => param.key == "explodeUp");
				if (explodeUpParam == null || Convert.ToBoolean(explodeUpParam.value)) allDirections.Add(new Point(0, -1));
				SpecialAbilityModelParam explodeDownParam = Config.additionalParams.FirstOrDefault(param => param.key == "explodeDown");
				if (explodeDownParam == null || Convert.ToBoolean(explodeDownParam.value)) allDirections.Add(new Point(0, 1));
				SpecialAbilityModelParam explodeLeftParam = Config.additionalParams.FirstOrDefault(param => param.key == "explodeLeft");
				if (explodeLeftParam == null || Convert.ToBoolean(explodeLeftParam.value)) allDirections.Add(new Point(-1, 0));
				SpecialAbilityModelParam explodeRightParam = Config.additionalParams.FirstOrDefault(param => param.key == "explodeRight");
				if (explodeRightParam == null || Convert.ToBoolean(explodeRightParam.value)) allDirections.Add(new Point(1, 0));

				SpecialAbilityModelParam allowOutOfBoundsParam = Config.additionalParams.FirstOrDefault(param => param.key == "allowOutOfBounds");
				// When false, directions leading off the board are removed before sampling. When
				// true, such a direction can still be picked but converts nothing.
				if (allowOutOfBoundsParam != null) allowOutOfBounds = Convert.ToBoolean(allowOutOfBoundsParam.value);
			}
		}

		public override bool CheckAvailability (GameLogic logic)
		{
			// Availability tests MatchesWithColor, while Use below selects slots whose color is
			// exactly green.
			return logic.Board.Where(slot => slot.MatchesWithColor(SlotColor.Green)).Count > 0;
		}

		public override void Use (GameLogic logic)
		{
			base.Use (logic);

			Steps = 0;
			sourceCellToColored = new Dictionary<Point, List<Point>>();

			List<Point> greenSlots = logic.Board.Where(slot => slot.color == SlotColor.Green);

			// Drops random entries until piecesAmount remain. For example, 10 greens with
			// piecesAmount 6 removes 4 at random indices.
			if (greenSlots.Count > piecesAmount)
			{
				int amountToRemove = greenSlots.Count - piecesAmount;
				for (int i = 0; i < amountToRemove; i++) greenSlots.RemoveAt(logic.Random.Range(0, greenSlots.Count));
			}

			List<Point> toConvert = new List<Point>();
			foreach (Point greenPoint in greenSlots)
			{
				// Counts every processed source, including those that color nothing.
				Steps++;
				List<Point> availableDirections = new List<Point>(allDirections);
				List<Point> outcomeDirections = new List<Point>();
				if (!allowOutOfBounds) availableDirections.RemoveAll(direction => !logic.Board.Exists(greenPoint + direction));
				for (int i = 0; i < explodeDirectionsAmount; i++)
				{
					Point outcome = availableDirections.Sample(logic.Random);
					outcomeDirections.Add(outcome);
					// Removing the picked direction means no source uses the same direction twice.
					availableDirections.Remove(outcome);
				}
				foreach (Point direction in outcomeDirections)
				{
					Point pointToConvert = greenPoint + direction;
					// The toConvert check means that when two sources target the same cell, it is
					// converted once and credited to the first source.
					if (logic.Board.Exists(pointToConvert) && logic.Board[pointToConvert].color != SlotColor.Green &&
						logic.Board[pointToConvert].value != SlotValueType.BoardSpecial && logic.Board[pointToConvert].hitPoints == 1 &&
						!toConvert.Contains(pointToConvert))
					{
						if (!sourceCellToColored.ContainsKey(greenPoint)) sourceCellToColored[greenPoint] = new List<Point>();
						sourceCellToColored[greenPoint].Add(pointToConvert);
						toConvert.Add(pointToConvert);
					}
				}
			}

			List<ConvertSlotModel> convertSlotModels = new List<ConvertSlotModel>();
			for (int i = 0; i < toConvert.Count; i++)
			{
				Point point = toConvert[i];
				SlotModel slot = logic.Board[point];
				slot.color = SlotColor.Green;
				// The green score override applies when present; otherwise the score is 1.
				if (logic.gameRules.colorScoreOverride != null && logic.gameRules.colorScoreOverride.ContainsKey(slot.color))
					slot.score = (byte)logic.gameRules.colorScoreOverride[slot.color];
				else
					slot.score = 1;
				convertSlotModels.Add(new ConvertSlotModel(slot, point, ConvertType.Color));
			}

			logic.ConvertSlots(new ConversionModel (convertSlotModels, ConversionOrigin.AbilityActivated, SpecialAbilityType.CrazyClovers, () => {
				// The combo search is seeded only with the converted cells.
				List<ComboModel> combos = BoardAnalyzer.GetAllCombos(logic, toConvert);

				if (combos.Count > 0)
				{
					logic.DestroyMatches(combos);
				}
				else
				{
					logic.EndMove();
				}
			}, this));
		}
	}
}
