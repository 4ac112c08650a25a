using System;
using System.Collections.Generic;
using Match3Engine.Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine.Data
{
	[Serializable]
	public class ArenaTrophiesConfig
	{
		public string arenaId;
		public string gameModeId;
		public int minTrophies;
		public int maxTrophies;
		public int trophiesWon;
		public int trophiesLost;
		public int maxDistanceBonus;
		// milliseconds
		public int searchTimeout;
		public List<ArenaSettingsOverrides> overrides;
		public SpecialEventRewardsModel masterLeagueSeasonReward;
	}
}
