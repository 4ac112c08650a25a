/*
 * Pairs a board Point with a SlotValueType; both fields keep their default values until assigned.
 */
namespace Match3Engine
{
	public class SlotSpecialPosition
	{
		public Data.Point position;
		public Data.SlotValueType type;
		
		public SlotSpecialPosition ()
		{
		}
	}
}
