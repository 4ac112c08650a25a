using System;
using System.Collections.Generic;
using Match3Engine.Models;

namespace Match3Engine.Data
{
	[Serializable]
	public class ArenaItemConfig
	{
		public string id;
		public string name;
		public string prefabName;
		public int prize;
		public int starsGained;
		public int starsThreshold;
		public int betAmount;
		public int minPlayerLevel;
		public int minVipLevel;
		public int tokensPerMatch;
		public float xpMultiplier;
		public string infoTextPreUnlock;
		public string infoTextPostUnlock;
		public MatchRulesModel matchRules;
		public Dictionary<string, object> extraData;

		public BoardModelName GetBoardModelName()
		{
			return matchRules.boardModelName;
		}
	}
}
