/*
 * Serializable cup definition holding name, rarity tier, source and a profile-display flag.
 */
using Match3Engine.Data;
using System;

namespace Match3Engine.Models
{
	[Serializable]
	public class CupDefinitionModel
	{
		public string name;
		public RarityTier rarityTier;
		public CupSource source;
		public bool alwaysShowInProfile = false;
	}
}
