/*
 * Plain data that pairs a friend reward's trophy count with its prize.
 */
using Match3Engine.Data;

namespace Match3Engine
{
	public class FriendRewardModel
	{
		public int trophies;

		public PrizeData prizeData;
	}
}
