/*
 * Pairs a board position with the SlotModel that now occupies it.
 */
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class SlotUpdateModel
	{
		public Point updatedPosition;
		public SlotModel newSlot;
	}
}
