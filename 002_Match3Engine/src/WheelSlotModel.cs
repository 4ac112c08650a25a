/*
 * Plain data for one wheel slot: its index, prize and coin effect tier.
 */
using Match3Engine.Data;

namespace Match3Engine
{
	public class WheelSlotModel
	{
		public int index;

		public PrizeData prizeData;

		public int coinsEffectTier;
	}
}
