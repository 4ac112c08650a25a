/*
 * Turns some green slots into board-special tiles that carry a score. Fill runs the base fill and
 * then checks every position. RefillSlots checks only the positions that were just refilled, so
 * leaves already on the board stay as they are.
 */
using Match3Engine.Data;
using Match3Engine.Utils;
using System;
using System.Collections.Generic;

namespace Match3Engine.Models
{
	public class JungleRumbleBoard : BoardModel
	{
		/// <summary>
		/// Defaults used when arenaConfig.extraData has no "leafFrequency" or "leafScore" entry.
		/// </summary>
		const float LEAF_FREQUENCY = 0.5f;
		const int LEAF_SCORE = 2;
		protected float LeafFrequency
		{
			get
			{
				float result = LEAF_FREQUENCY;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("leafFrequency"))
					result = Convert.ToSingle(arenaConfig.extraData["leafFrequency"]);
				return result;
			}
		}
		protected int LeafScore
		{
			get
			{
				int result = LEAF_SCORE;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("leafScore"))
					result = Convert.ToInt32(arenaConfig.extraData["leafScore"]);
				return result;
			}
		}

		public JungleRumbleBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slotColors, slotValues, arenaConfig, extraData)
		{
		}

		public JungleRumbleBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slots, cells, arenaConfig, extraData)
		{
		}

		void CreateLeaves(GameLogic logic, List<Point> availablePositions)
		{
			availablePositions.ForEach((p) => {
				// The color test comes first, so a random roll is used only for green slots. The
				// frequency is truncated to a percentage: 0.5 becomes 50.
				if (this[p].color == SlotColor.Green && logic.Random.Chance((int) (LeafFrequency * 100)))
				{
					// Copies the slot with the special value and a score cast to byte.
					this[p] = new SlotModel(this[p]) {
						value = SlotValueType.BoardSpecial,
						score = (byte) LeafScore
					};
				}
			});
		}

		public override void Fill(GameLogic logic)
		{
			base.Fill(logic);
			CreateLeaves(logic, GetAll());
		}

		public override List<Point> RefillSlots(GameLogic logic, bool isChainReaction)
		{
			List<Point> positions = base.RefillSlots(logic, isChainReaction);
			CreateLeaves(logic, positions);

			return positions;
		}

		/// <summary>
		/// Slots and cells are copied one by one and extraData goes into a new dictionary.
		/// arenaConfig is shared.
		/// </summary>
		public override BoardModel Clone()
		{
            SlotModel[,] newSlots = new SlotModel[Columns, Rows];
            CellModel[,] newCells = new CellModel[Columns, Rows];

            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    newSlots[x, y] = new SlotModel(slots[x, y]);
                    newCells[x, y] = new CellModel(cells[x, y]);
                }
            }

            Dictionary<string, object> newExtraData = new Dictionary<string, object>(extraData);
            return new JungleRumbleBoard(newSlots, newCells, arenaConfig, newExtraData);
		}
	}
}
