/*
 * Groups the store catalogue arrays and offer data. It looks items up by id through a combined
 * list that is built once on first use and covers coins, special offers and spin packs. GetMock
 * returns an instance with only the coin array filled.
 */
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class StoreGeneralData
	{
		public StorePiggyData[] piggies;
        public StoreItemData[] coins;
		public StoreItemData[] specialOffers;
		public StoreItemData[] spinPacks;
		public SpecialOfferData unlockPremiumBoostersOffer;
		public SpecialOfferData bulkPurchaseBoosterOffer;
		public List<string> bulkPurchaseBoosterOfferPricePointByRarity = new List<string>();

		/// <summary>
		/// A cache filled by the first GetAllItems call; later changes to the source arrays do not
		/// show up in it.
		/// </summary>
		private List<StoreItemData> allItems;

		/// <summary>
		/// Sets only coins, six items with value rising by 100 and one marked best value; the other
		/// arrays stay null.
		/// </summary>
		public static StoreGeneralData GetMock()
		{
			var mock = new StoreGeneralData();
            mock.coins = new StoreItemData[]{
				new StoreItemData { name = "A1", price = "1.99$", value = 100, vipPoints = 1, bestValue = false },
				new StoreItemData { name = "A2", price = "2.99$", value = 200, vipPoints = 2, bestValue = false },
				new StoreItemData { name = "A3", price = "3.99$", value = 300, vipPoints = 3, bestValue = false },
				new StoreItemData { name = "A4", price = "4.99$", value = 400, vipPoints = 4, bestValue = true },
				new StoreItemData { name = "A5", price = "5.99$", value = 500, vipPoints = 5, bestValue = false },
				new StoreItemData { name = "A6", price = "6.99$", value = 600, vipPoints = 6, bestValue = false }
			};
			return mock;
		}

		/// <summary>
		/// Combines coins, specialOffers and spinPacks in that order; piggies and the offer fields
		/// are left out. AddRange throws on a null array, so all three must be set before the first
		/// call.
		/// </summary>
		public List<StoreItemData> GetAllItems()
		{
			if (allItems == null)
			{
				allItems = new List<StoreItemData>();
                allItems.AddRange(coins);
				allItems.AddRange(specialOffers);
				allItems.AddRange(spinPacks);
			}
			return allItems;
		}

		/// <summary>
		/// A linear search through the combined list that returns the first item with an equal id,
		/// or null if none matches.
		/// </summary>
		public StoreItemData GetItemData(string itemId)
		{
			foreach (var item in GetAllItems())
				if (item.id == itemId)
					return item;
			return null;
		}
	}

	public class StoreItemData
	{
		public string name;
		public int value;
		public int vipPoints;
		public bool bestValue;
        public bool greatValue;
        public string price;
        public string greenBadgeText;
        public string redBadgeText;
        public float priceUSD; 
		public string id;
		public string iosId;
		public string androidId;
		/// <summary>
		/// Stays "n/a" with a price of 0 until a localized price is written in.
		/// </summary>
		public string localizedPriceString = "n/a";
		public float localizedPrice = 0;
	}

	public class StoreChestItemData : StoreItemData
	{
		public ChestTier chestTier;
	}
}
