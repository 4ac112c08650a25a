/*
 * Serializable offer record: an amount, its gem and coin prices, and a description.
 */
using System;

namespace Match3Engine.Models
{
    [Serializable]
	public class SpecialAbilityPack
    {
		public int amount;
		public int gemPrice;
		public int coinPrice;
		public string description;
    }
}
