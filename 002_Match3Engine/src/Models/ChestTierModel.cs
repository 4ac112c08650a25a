/*
 * Per-tier chest configuration covering rarity tiers, content type, text, unlock time, integer
 * arrays for coin, gem, spin, booster and skin amounts, per-kind booster counts, a coin price and
 * store flags.
 */
using Match3Engine.Data;

namespace Match3Engine.Models
{
    /// <summary>
    /// Model used to configure the chests in the store
    /// </summary>
	public class ChestTierModel
	{
        public ChestTier tier;
        public RarityTier[] rarityTier;
        public BoxContentType contentType;
		public string name;
		public string description;
		public int unlockTime;
		public int[] coinsRange;
		public int[] gemsRange;
		public int[] spinsRange;
		public int[] boosterRange;
		public int[] skinsRange;
		public int vipBooster;
		public int rareBooster;
		public int rareSkin;
		public int vipSkin;
		public int coinPrice;
		public int basicBoosters;
		public int rareBoosters;
		public int epicBoosters;
		public int eliteBoosters;
		public string saleText;
        public bool purchasableInStore;

		/// <summary>
		/// Adds the four per-kind booster counts: 2 basic, 1 rare, 0 epic and 0 elite give 3.
		/// </summary>
		public int BoostersAmount()
		{
            return basicBoosters + rareBoosters + epicBoosters + eliteBoosters;
		}
    }
}
