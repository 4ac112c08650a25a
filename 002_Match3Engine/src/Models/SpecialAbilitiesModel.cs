/*
 * Holds ability configuration and picks abilities from it. SpecialAbilitiesModel finds a config by
 * comparing the enum's name with each stored type string. It draws random abilities by giving each
 * slot a different color from a shuffled list of six, then sampling one eligible ability of that
 * color. SpecialAbilityModel keeps per-ability settings, where an index of -1 means unused, and
 * two subclasses add an amount. The leaderboard types are plain data; the daily tournament entry
 * works out a picture URL from two fallbacks.
 */
using Match3Engine.Data;
using Match3Engine.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Match3Engine.Models
{
    [Serializable]
    public class SpecialAbilitiesModel
    {
        public SpecialAbilityModel[] abilities;

        /// <summary>
        /// Scans abilities in order and returns the first whose type text equals the enum name
        /// exactly, so duplicates resolve to the earliest entry. When nothing matches it throws
        /// rather than returning null.
        /// </summary>
        public SpecialAbilityModel GetConfig(SpecialAbilityType abilityType)
        {
            string abilityTypeStr = abilityType.ToString();
            foreach (var ability in abilities)
                if (ability.type == abilityTypeStr)
                    return ability;
            throw new Exception("Could not get the config of the ability " + abilityType);
        }

        /// <summary>
        /// The colors are shuffled once and indexed by slot, so each slot gets a distinct color and
        /// amount must be at most six. For amount 2, if the shuffle begins Pink, White, slot 0 gets
        /// a random eligible Pink ability and slot 1 a White one.
        /// </summary>
        public SpecialAbilityType[] GetRandomAbilities(int amount, bool isAI)
        {
            SpecialAbilityType[] list = new SpecialAbilityType[amount];
            List<SlotColor> colors = new List<SlotColor>() {
                    SlotColor.Red,
                    SlotColor.Pink,
                    SlotColor.Yellow,
                    SlotColor.Orange,
                    SlotColor.White,
                    SlotColor.Purple
                }.Shuffle();

            for (int i = 0; i < amount; i++)
            {
                // An ability is eligible if it is not disabled and has this slot's color;
                // enabledForBots is checked only when isAI is true.
                string abilityName = abilities.Where(ability => !ability.isDisabled && ability.color == colors[i] && (!isAI || ability.enabledForBots)).ToList().Sample().type;
                // Enum.Parse throws if the stored type string is not a SpecialAbilityType name.
                list[i] = (SpecialAbilityType)Enum.Parse(typeof(SpecialAbilityType), abilityName);
            }

            return list;
        }

    }

    [Serializable]
    public class SpecialAbilityModel
    {
        public static class Rarity
        {
            public const int Rare = 1;
            public const int Epic = 2;
            public const int Legendary = 3;
        }

        public string type;
        public string name;
        public int cost;
        public string description;
        public string title;
        public string saleText;
        public int unlockTrophies;
        public int refillPrice;
        public string refillDiscount;
        public SlotColor color;
        public bool enabledForBots;
        public string unlockArenaId;
        public SpecialAbilityPack[] packs;
        /// <summary>
        /// Any index of 0 or more counts as used; the default of -1 counts as unused.
        /// </summary>
        public bool IsUsed { get { return index > -1; } }
        public List<SpecialAbilityModelParam> additionalParams;
        public bool isSuspended;

        public int index = -1; 

        /// <summary>
        /// Excluded from serialization that honours NonSerialized, so a deserialized config comes
        /// back with this flag false.
        /// </summary>
        [NonSerialized]
        public bool isDisabled = false;

        public int rarity = 0;

        public float timeAdditionOnActivate = 0;

        public float timeAdditionOnUse = 3;

        public float timeAdditionOnStep = 0;

        public SpecialAbilityType ToType()
        {
            return (SpecialAbilityType)Enum.Parse(typeof(SpecialAbilityType), type);
        }
    }

    [Serializable]
    public class SpecialAbilityModelParam
    {
        public string key;
        public object value;
    }

    [Serializable]
    public class ColorChangerAbilityModel : SpecialAbilityModel
    {
        public int amount;
    }

    [Serializable]
    public class ScoreStealAbilityModel : SpecialAbilityModel
    {
        public int amount;
    }


    public class LeaderboardEntryModel
    {
		public string entryId;
		public string country;
		public string userName;
		public string userId;
		public string fbUserId;
        public string personaId;
        public string leagueType;
        public string leagueId;
		public string picUrl;	
        public int trophiesEarned;
        public string teamName;
		public int rank = 0;
	}

	public class LeaderboardDailyTournamentModel
	{
		public string userId;
		public string fbUserId;
		public string country;
		public string userName;
		public string picUrl;
		public int wins = 0;
		public bool didWin = false;
		public string tournamentId;
		public string teamName;
		public int daysSinceDailyTournamentsStart;

		/// <summary>
		/// Uses picUrl if it is set, otherwise builds a URL from fbUserId, otherwise returns null.
		/// For example, an empty picUrl with fbUserId set gives the GetPicURLFromID result.
		/// </summary>
		public string pictureUrl
		{
			get
			{
				if (!String.IsNullOrEmpty(picUrl))
					return picUrl;
				else
					if (!String.IsNullOrEmpty(fbUserId))
						return StringUtilities.GetPicURLFromID(fbUserId);
					else
						return null;
			}
		}
    }
}
