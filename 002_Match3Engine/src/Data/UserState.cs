using System;
using System.Collections.Generic;
using Match3Engine.Models;

namespace Match3Engine.Data
{
	/// <summary>
	/// A user as the meta-game server sends it: profile, balances, progress, timers and pending messages.
	/// Times are server times in seconds.
	/// </summary>
	[Serializable]
	public class UserState
	{
		// profile
		public string userId;
		public string userName;
		public bool userNameChanged;
		public string fbUserId;
		public string picUrl;
		public string country;
		public string skinId;
		public int playerLevel;
		public SpecialAbilityType specialAbility;
		public bool isInPhase;
		public int onboardingPhase;
		public int sessionCount;
		public int oldUserUpdateTime;
		public int likeState;

		// settings
		public bool useNewUI;
		public bool allowRevertToOldUI;
		public bool notifyFriendsWhenPlaying;
		public bool allowChallengesFromNonFriends;
		public int notifyWeekendTournament;

		// progress
		public int trophies;
		public int currentArenaIndex;
		public int maxArenaIndex;
		public string lastSeasonStudio;
		public int lastSeasonRank;
		public int lastRankShown;
		public int onFireEndTime;
		public int spawnBonus;
		public float absoluteSR;
		public float relativeSR;
		public float activityLevel;
		public UserStatsModel stats;
		public List<CupModel> cups;

		// balances and items
		public int coinBalance;
		public int spinBalance;
		public int paidSpinBalance;
		public Dictionary<SpecialAbilityType, int> abilityCharges;
		public List<SpecialAbilityType> unlockedSpecialAbilities;
		public Dictionary<RarityTier, int> tournamentTickets;
		public List<string> purchasedSkins;
		public Dictionary<string, int> skinParts;
		public List<UnclaimedChestData> chests;

		// timers and rewards
		public int lastSpinTime;
		public int nextFreeSpinTime;
		public int lastFreeChestClaimed;
		public int nextFreeOutfitBoxTime;
		public int nextDailyCoinsTime;
		public List<int> dailyCoinsOptions;
		public int nextWeeklyGoldBoosterTime;
		public int nextProgressChestTime;
		public int progressChestTarget;
		public int currentProgressChestCounter;
		public List<PrizeData> progressChestPrizeItems;
		public List<List<float>> progressChestPrizeCumFreq;
		public Dictionary<SpecialAbilityType, int> freeBoosterTimes;
		public Dictionary<RarityTier, int> freeTicketTimes;
		public int nextBoostersRVWatchedResetTime;
		public int boosterRVWatchedCounter;
		public DailyMissionModel bonusMission;
		public DailyMissionModel weekendTicketMission;
		public DailyOutfitProgressModel dailyOutfitProgress;
		public int dailyOutfitStars;

		// store
		public List<SpecialOfferData> specialOffers;
		public int storeOfferCooldown;
		public List<PendingServerMessage> pendingServerMessages;

		// social
		public List<FriendUserState> friendsData;
		public TeamsState teamsState;
		public TeamModel team;
		public TeamEntryModel teamEntry;

		public UserState Clone()
		{
			return (UserState)MemberwiseClone();
		}

		public string FirstName()
		{
			return string.IsNullOrEmpty(userName) ? userName : StringUtilities.GetFirstName(userName);
		}

		public string PictureUrl()
		{
			if (!string.IsNullOrEmpty(picUrl))
			{
				return picUrl;
			}
			return string.IsNullOrEmpty(fbUserId) ? null : StringUtilities.GetPicURLFromID(fbUserId);
		}
	}
}
