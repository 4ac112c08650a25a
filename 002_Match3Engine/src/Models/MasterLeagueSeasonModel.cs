/*
 * Describes a master league season by id, name, month and endTime, together with its reward
 * bundle. GeneralModel keys these seasons by string, and PendingSeasonEndMessage carries the same
 * SpecialEventRewardsModel type.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    [Serializable]
    public class MasterLeagueSeasonModel
    {
        public string id;
        public string name;
        public string month;
        public int endTime;

        public SpecialEventRewardsModel masterLeagueSeasonReward;
    }

    //Used as config variable
    public class SpecialEventRewardsModel
    {
        public List<ChestTier> chests;
        public List<MasterLeagueSeasonOutfitReward> outfits;
        public int seasonOutfitsRewardCount;
        public int stars;
        public int coins;
        public string cupType;
        public RarityTier ticket;
        public int ticketAmount;
    }

    public class MasterLeagueSeasonOutfitReward
    {
        public string id;
        public string title;
        public string outfitName;
    }
}
