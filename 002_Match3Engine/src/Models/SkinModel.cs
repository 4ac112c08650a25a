/*
 * Plain record describing a skin: identity, owning character, display and spine names, level and
 * price, flags, parts, stars, rarity and labels.
 */
using System;

namespace Match3Engine.Models
{
	public class SkinModel
	{
		public String id;
		public String character;
		public String name;
		public String spine;
		public int minLevel;
		public int coinPrice;
		public bool isDefault;
		public bool isVip;
		public int partsAmount;
		public int starsNeeded;
		public int rarity;
		public String rankName;
		public String seasonName;
	}
}
