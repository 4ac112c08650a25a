using System;
using Match3Engine.Models;

namespace Match3Engine.Data
{
	[Serializable]
	public class PrizeData
	{
		public PrizeType prizeType;
		public int coinAmount;
		public SpecialAbilityType boosterType;
		public RarityTier rarityTier;
	}
}
