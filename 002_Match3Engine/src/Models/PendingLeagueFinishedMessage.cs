/*
 * League result: ranking, coin and gem rewards, previous and next league, promotion or relegation
 * flags, and chest tier with amount.
 */
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
	public class PendingLeagueFinishedMessage : PendingServerMessage
	{	
		public int finalRanking;
		public int coinReward;
		public int gemReward;
		public string nextLeague;
		public string lastLeague;
		public bool isPromoted;
		public bool isRelegated;
		public ChestTier chestTier;
		public int chestAmount;
    }
}
