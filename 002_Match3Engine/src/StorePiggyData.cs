/*
 * Plain store data for one piggy-bank offer. It holds a chest tier, coin, gem, spin and booster
 * ranges as int arrays, skin chance, prices, and per-platform product ids.
 */
using Match3Engine.Data;

namespace Match3Engine
{
	public class StorePiggyData
	{
		public string name;

		public ChestTier chestType;

		public int[] coinsRange;

		public int[] gemsRange;

		public int[] spinsRange;

		public int[] boosterRange;

		public int vipBooster;

		public int chanceOfSkin;

		public string price;

		public float priceUSD;

		public string localizedPriceString;

		public float localizedPrice;

		public string id;

		public string iosId;

		public string androidId;
	}
}
