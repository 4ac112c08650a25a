/*
 * Plain data for leaderboard prize tiers, with separate arrays for the league, country and global
 * boards.
 */
namespace Match3Engine
{
	public class LeaderboardPrizeTiers
	{
		public LeaderboardInfoPrize[] League;
		public LeaderboardInfoPrize[] Country;
		public LeaderboardInfoPrize[] Global;
	}
	public class LeaderboardInfoPrize
	{
		public int lastRank;
		public int prize;
		public int perRankIncrement;
	}
}
