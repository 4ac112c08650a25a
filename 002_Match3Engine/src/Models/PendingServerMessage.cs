/*
 * Defines a family of message types that all inherit the id field of PendingServerMessage. Some
 * subclasses declare no fields and can only be told apart by their runtime type. The others add a
 * payload, such as an offer id and slot, an unlocked booster, friend and reward lists, or
 * season-end results.
 */
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    public class PendingServerMessage
    {
        public string id;
    }

    /// <summary>
    /// These four add nothing to the base class, so their runtime type is the only thing that
    /// distinguishes one from another.
    /// </summary>
    public class PendingShowFBInvitePopup : PendingServerMessage { }
    public class PendingShowFBLikePopup : PendingServerMessage { }
    public class PendingShowFBConnectMessage : PendingServerMessage { }
    public class PendingShowInvitePopupMessage : PendingServerMessage { }

    public class PendingSpecialOfferMessage : PendingServerMessage
    {
        public string specialOfferId;
        public SpecialOfferSlot specialOfferSlot;
        public bool isDiamondOffer;
    }

    public class PendingBoosterUnlockedMessage : PendingServerMessage
    {
        public SpecialAbilityType booster;
    }

    public class PendingStudioUnlockedMessage : PendingServerMessage
    {
        public int newStudioIndex;
    }

    public class PendingFriendsJoinedMessage : PendingServerMessage
    {
        public List<string> friendFbUserIds;
        public List<string> friendNames;
        public List<string> invitedUserIds;
        public int coinReward;
    }

    public class PendingNotificationRewardMessage : PendingServerMessage
    {
        public SpecialAbilityType boosterType;
        public RarityTier ticketType;
        public int amount;
        public PrizeType prizeType;
        public ChestTier chestTier;
        public string messageText;
        public string source;
    }

    /// <summary>
    /// The rewards field reuses SpecialEventRewardsModel, the same reward type that a
    /// MasterLeagueSeasonModel holds.
    /// </summary>
    public class PendingSeasonEndMessage : PendingServerMessage
    {
        public int seasonFinalScore;
        public int seasonHighestScore;
        public string seasonId;
        public string finalStudioId;
        public string seasonName;
        public SpecialEventRewardsModel rewards;
        public int seasonRank;
        public int newSeasonTrophyCount;
    }
}
