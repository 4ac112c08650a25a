/*
 * Plain data for a tournament event: identity, type, tier, size, entry prices, prizes, timing and
 * eligibility settings.
 */
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class TournamentEventModel
	{
		public string id;
		public string description;
		public TournamentType type;
		public RarityTier tier;
		public int size;
		public List<string> shows;
		public List<int> srTiers;
		public int updateInterval;
		public int maxMatchDuration;
		public List<int> allowedBoosterTiers;
		public SpecialEventRewardsModel prizes;
		public string rulesId;
		public string tipId;
		public int coinEntryPrice;
		public int ticketEntryPrice;
		public string infoText;
		public string specialTitleImage;
		public int expiry;
		public float minClientVersion;
		public bool noBots;
		/// <summary>
		/// Defaults when not set: rules hidden from the tree, boosters cost something, and the
		/// minimum trophy count is 500.
		/// </summary>
		public bool showRulesInTree = false;
		public bool costBooster = true;
		public int minTrophies = 500;
	}
}
