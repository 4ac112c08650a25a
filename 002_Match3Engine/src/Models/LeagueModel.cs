/*
 * Defines leagues and how a final rank maps to a chest prize. GetChestPrizeForRank walks the
 * LeagueChestPrizeRule list and turns the first matching rule into a ChestPrizeModel.
 */
using System;
using Match3Engine.Data;
using System.Collections.Generic;

namespace Match3Engine.Models
{
    [Serializable]
    public class LeagueChestPrizeRule
    {
        /// <summary>
        /// Inclusive bounds, read as [0] for the low end and [1] for the high end, so the list
        /// needs at least two entries.
        /// </summary>
        public List<int> rankRange;
        public ChestTier chestTier;
        public int amount;
    }

	public class ChestPrizeModel
	{
		public int amount;
		public ChestTier chestTier;
	}

    [Serializable]
    public class LeagueModel
    {
        public String id;
        public String name;
        public String pluralName;
        public String durationText;
        public int size;
        public float prizeMultiplier;
        public float freeCoinsMultiplier;
        public float iapMultiplier;
        public int relegated;
        public int promoted;
        public List<LeagueChestPrizeRule> chestPrizes;

        public ChestPrizeModel GetChestPrizeForRank(int rank)
        {
            foreach (LeagueChestPrizeRule rule in chestPrizes)
            {
                // The first match wins, so overlapping ranges are resolved by list order: with
                // rules [1,3] and [2,5], rank 2 gets the first rule. A rank outside every range,
                // or an empty list, gives null.
                if (rank >= rule.rankRange[0] && rank <= rule.rankRange[1])
                {
                    return new ChestPrizeModel{amount = rule.amount, chestTier = rule.chestTier};
                }
            }
            return null;
        }
    }
}
