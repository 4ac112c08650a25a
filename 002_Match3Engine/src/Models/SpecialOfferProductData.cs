using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class SpecialOfferProductData
	{
		public SpecialOfferProductType productType;
		public SpecialAbilityType boosterType;
		public int amount;
		public ChestTier chestTier;
		public string outfitId;
		public RarityTier ticketType;

		public SpecialOfferProductData Clone()
		{
			return MemberwiseClone() as SpecialOfferProductData;
		}
	}
}
