/*
 * Serializable cup record: source, rarity tier, type, label, importance, createdAt and amount.
 */
using Match3Engine.Data;
using System;

namespace Match3Engine.Models
{
	[Serializable]
	public class CupModel
	{
		public CupSource cupSource;
		public RarityTier rarityTier;
		public string cupType;
		public string label;
		public int importance;
		public int createdAt;
		public int amount;
	}
}
