/*
 * Holds the game's general settings as one serializable object: version, network, reward, ad,
 * tournament and team values, plus lists, arrays and dictionaries of other config models. Fields
 * with initializers start with that default on a fresh instance; the rest start at zero, false or
 * null until they are filled. The methods at the end search these collections by id, name or
 * index. They also chain lookups, so a game mode id resolves to its match rules through rulesId.
 * Searches by id return null when nothing matches, while the index and dictionary lookups throw
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    /// <summary>
    /// General model.
    /// ATTN: Do NOT name any variable here the same as python logic configuration.
    /// It will result in incorrect config loading!
    /// </summary>
    [Serializable]
    public class GeneralModel
    {

        /// <summary>
        /// Version settings come in two types: gameVersion and minGameVersion are strings
        /// defaulting to "0.0.0", while minimalClientVersion and softUpdateMinimumVersion are
        /// floats defaulting to 0.
        /// </summary>
        public string gameVersion = "0.0.0";

        // without this version all friend challenges are disabled
        public string minGameVersion = "0.0.0";

        // everyone has to update to this version to play
        public float minimalClientVersion = 0;

        public float softUpdateMinimumVersion = 0;

        public ShareConfigModel shareInfo;

        public string androidUpdateLink;

        public string iosUpdateLink;

        public string photonServerAddressProd;

        public string photonServerAddressDev;

        public int photonServerWebGLPort;

        public int photonServerMobilePort;

        public bool photonCompression;

        public int photonLogCoverage = 10;

        public bool enableNewOnboardingFlow = true;

        public int maxWeekendTicketMissionsPerWeek;

        /// <summary>
        /// Dictionaries here have no initializer, so on a fresh instance they are null rather than
        /// empty. The same holds for every list, array and nested model field declared without one.
        /// </summary>
        public Dictionary<SpecialAbilityType, FreeItemData> freeBoostersData;

        public Dictionary<RarityTier, FreeItemData> freeTicketsData;

        public int minBoostersRemainingForRefill;

        public int timeupTimeout = 10000;

        public int showLeaderboardsTrophyThreshold = 1000;

        public string photonServerProtocol;

        public int turnStartTimeout = 10000;

        // Configure weather or not increased time bank remaining
        // should send "timeBankShow" custom event
        public bool reportTimeBankShowEvent = true;

        public int fastforwardingTimeout = 30000;

        public int fbConnectCoinReward;

        public int dupeOutfitCoinReward;

        public int maxInviteFriendCount;

        public int fbLikeCoinReward;

        public int fbInviteCoinReward;

        public int clientPhotonResends = 5;

        public int clientPhotonTimeout = 5000;

        public int photonConnectCheckMinWait = 3000;

        public int rvCoinReward;

        public int rvCoinCooldown;

        public int friendJoinedCoinReward;

        public int facebookLikeCoinReward;

        public bool playExtraMoveSound = true;

        public string versionFeatures = string.Empty;

        public bool gameMonitorEnabled;

        /// <summary>
        /// The defaults keep this maximum of 10000 above gameMonitorMinTimeout's 2000, but nothing
        /// in this class checks that order once values are loaded.
        /// </summary>
        public int gameMonitorMaxTimeout = 10000;

        public int gameMonitorMinTimeout = 2000;

        public int gameMonitorPingFreq = 500;

        public int gameMonitorRttMultiplier = 5;

        public int gameMonitorRttStddevMultiplier = 5;

        public int badConnectionThreshold = 2000;

        public List<string> dailyOutfitSequence;

        public int dailyOutfitPricePerStar;

        public Dictionary<RarityTier, TournamentTicketRefillInfo> ticketRefillInfo;

        public Dictionary<RarityTier, int> ticketsCoinPrice;

        public bool tournamentRefillEnabled;

        public bool showAllBoostersAsUnlocked;

        public bool lockedBoostersDirectPurchase;

        public bool lockedBoostersShowAsSilhouette;

        /// <summary>
        /// giftSendCooldown and giftCoinsReward share the default 150 but are separate fields, so
        /// changing one leaves the other at 150.
        /// </summary>
        public int giftSendCooldown = 150;

        public int giftCoinsReward = 150;

        public string teamInviteShareText;

        public string friendInviteShareText;

        public string friendInviteLinkPrefix = "https://invite.example";

        public string friendInviteLinkSuffix = "FRIEND_INVITE_LINK_SUFFIX";

        public string teamInviteLinkSuffix = "TEAM_INVITE_LINK_SUFFIX";

        public int bigWinScoreGap;

        public string currentSeason;

        public int leagueUnlockStars;

        public int rematchInRegularMatchesThreshold = 0;
        public int gameTimebank = 60000;
        public int gameTimebankTicks = 6;
        public int checkinPrizeCooldown;

        public float allowSpinsPurchaseChance = 0.25f;

        public int spinRVCooldown;

        public int piggyRVCooldown;

        public bool openBoosterPopupOnCardClick;

        public bool openBoosterPopupOnCardPlusClick;

        public bool directBoosterPurchase;

        public int tournamentMaxInitialBots;

        public float tournamentBaseAILevel;

        /// <summary>
        /// The base field names are one flat array, while userStateScopes below maps each
        /// UserStateScope to its own array of names.
        /// </summary>
        public string[] userStateBaseFields;

        public Dictionary<UserStateScope, string[]> userStateScopes;

        public int tournamentTrophyThreshold;

        public bool disableConcedeOnOpponentTurn;

        public int freeChestCooldown;

        public bool requireNameChangeToEnterTeam;

        public List<ChestTierModel> chestTiers;

        public Dictionary<string, MasterLeagueSeasonModel> masterLeagueSeasons;

        public Dictionary<string, CupDefinitionModel> cups;

        public List<TournamentEventModel> tournaments;

        public ArenaItemConfig[] arenas;

        public ArenaTrophiesConfig[] trophiesForArena;

        public MatchRulesModel[] matchRules;

        public List<GameModeModel> gameModes;

        public int[] playerLevelXpThresholds;

        public int[] vipPointsThresholds;

        public WheelSlotModel[] wheelPrizes;

        public int[] superspinWheelPrizes;

        public LeaderboardPrizeTiers prizeTiers;

        public LeagueModel[] newLeagues;

        public int gamesToUnlockFreeChest = 5;
        /// <summary>
        /// The coin and token check-in rewards both default to 100.
        /// </summary>
        public int checkinPrizeCoinsReward = 100;
        public int checkinPrizeTokensReward = 100;

        public int timeGiftsInHours = 24;
        public StoreGeneralData store;



        public int ratePopupMinGames = 10;

        public int ratePopupInterval = 20;

        public int pingInterval = 60;

        public int tournamentStartDelay = 5000;

        public int tournamentMatchStartDelay = 7500;

        public int tournamentPhaseEnrollmentIntervalBase = 30;

        public int tournamentPhaseEnrollmentIntervalVar = 5;

        public int tournamentUpdateInterval = 5000;

        public int tournamentMatchCancelTimebankPenalty = 15000;

        public int tournamentMatchTimebank = 60;

        public int tournamentTimeout = 60;

        public float tournamentAILevelDivisor = 115;

        public bool enableFullCrashlyticsLog = false;

        /// <summary>
        /// Defaults give the first AI stage 2 games and the second 4.
        /// </summary>
        public int onboardingAI1GameCount = 2;

        public int onboardingAI2GameCount = 4;

        public VipLevelInfo[] vipLevelsTable;

        // first value - durability, second - livetime
        public string[][] abilitySkins;

        public List<SkinModel> skins;

        public List<CharacterModel> characters;

        public int lossStreakThreshold = 3;

        public List<MedalConfigModel> medals;

        public int adsCap;

        public int adsSpinsCap;

        public int adsCoinsCap;

        public int adsPiggyCap;

        public bool isShareDefaultEnable;

        public List<int> coinCardSizeThresholds;

        public int preventVideoAdsBeforeGamesPlayed;

        public int secondsBetweenVideoAds;

        public int preventVideoAdsForPayersMoreThen;

        public int progressChestDuration;

        public int progressChestTarget;

        public float chestUnlockPricePerSec;

        public bool useUnityAds = false;

        public bool useBoardNanny = true;

        public int boardNannyTimeout = 8;

        public bool boardNannyResync = true;

        public bool showGlobalLeaderboards = false;

        public float wheelSpinCooldown = 0f;

        /// <summary>
        /// Each initializer creates its own array, so facebookInvitePlayed below starts with the
        /// same 3, 10, 20 values but is a separate object; changing one leaves the other unchanged.
        /// </summary>
        public int[] facebookGamesPlayed = new int[] { 3, 10, 20 };

        public int[] facebookInvitePlayed = new int[] { 3, 10, 20 };

        public int challengeEstimatedSeconds = 30;

        /// <summary>
        /// The default has five entries, the same count as the default of matchmakingSRTiers below.
        /// </summary>
        public int[] matchmakingSRTiersMaxDistance = new int[] { 15, 20, 25, 30, 45 };

        // number of tiers + 1. Tiers are used not only in QM, but also in box opening
        public int[] matchmakingSRTiers = new int[] { 60, 100, 150, 200, 250, };

        public List<string> tipsInitialSequence;

        public List<TipModel> tips;

        public int inviteFriendsHomeScreenShlongFrequency = 3;

        public int weekendTournamentOpenInterval;

        public int weekendTournamentOpenDuration;

        public bool allowBuyingBronzeBoosters = true;

        public List<int> weekendTournamentOpenTimestamps;

        public string goldBoosterRequestText;

        public List<int> goldBoosterRequestDays;

        public int teamsTrophyThreshold;

        public List<ChestTier> teamChestTierPrizes;

        public bool boosterChallengeEnabled = true;

        public int teamJoinCoinReward;

        public int createTeamPrice;

        public int createTeamTrophiesNeeded;

        public int maxUsersInTeam;

        public int teamRequestCooldown;

        public int maxHelpsPerDay;

        public int coinsPerHelp;

        public int baseCoinsPerWin;

        public int baseTrophiesPerWin;

        public bool showTeams;

        // forces all clients to rebuild board if there is a mismatch
        // between the apply/revert action between white label clients
        public bool forceBoardRebuildOnEngineMismatch = true;

        public int minimumMembersToEnableTeamChest;

        /// <summary>
        /// This maps each PrizeType to one float, while teamRequestTiersCumFreq below maps each
        /// PrizeType to a list of floats.
        /// </summary>
        public Dictionary<PrizeType, float> teamRequestItemTypesCumFreq;

        public Dictionary<PrizeType, List<float>> teamRequestTiersCumFreq;

        public bool boosterRefillPopupEnabled = false;

        public int adsDailyBoosterSkipCap = 2;

        public int adsDailyBoosterSkipAmount = 2;

        public int teamMessagesInBatch = 30;

        public int teamRequestOptionsAmount = 3;

        public int sendCustomLogDelay = 5;

        public List<string> sendCustomLogKeywords;

        public bool noReshuffleUntilAllBoostersUnlocked;

        public List<int> boosterSellbackPriceByTier;

        public List<int> boosterSellbackMinAmountByTier;

        public Dictionary<string, BonusMissionConfig> missions;

        public bool showFreeCoinsForRV;

        /// <summary>
        /// Reshuffle caps default to 3 for booster and coin raffles, but to 0 for chests.
        /// </summary>
        public int maxBoosterRaffleReshuffles = 3;

        public int maxCoinsRaffleReshuffles = 3;

        public int maxChestReshuffles = 0;

        public int maxFavoritePlayers = 30;

        // allows players to select 2 at a time

        public bool tapTimeAllowMultiTouch = true;
        /// <summary>
        /// Unlike most timing fields here this one is a float, defaulting to .05f.
        /// </summary>
        public float minTimeBetweenPlayerClicks = .05f;

        /// <summary>
        /// This is a list of float lists; dailyCoinsCumFreq below has the same shape, and both are
        /// null until loaded.
        /// </summary>
        public List<List<float>> dailyBoosterCumFreq;

        public List<List<float>> dailyCoinsCumFreq;

        public int boosterRVCap;

        public int boosterRVTimeDecrease;

        public string diamondBoosterOfferText;

        public string diamondBoosterRefillText;

        public string diamondBoosterConfirmationText;

        public bool diamondBoosterShowConfirmationOnClose = true;

        public int diamondBoosterAllowPurchaseDuration;

        public List<string> dailyTournamentSequence;

        public List<string> weekendTournamentSequence;

        public List<string> dailyModeSequence;

        public int dailyTournamentSequenceStartTime;

        public List<string> unsupportedDevices;

        public List<FriendRewardModel> invitedFriendRewards;

        public int maxTrophiesToEnterInvitationCode;

        public List<EmoteConfigModel> emotes;

        public List<SpecialAbilityType> challengePreventedBoosters;

        public List<SpecialAbilityType> tournamentFreePlayPreventedBoosters;

        public List<SpecialAbilityType> weeklyDiamondPreventedBoosters;

        public int boosterSaleEndTime;

        public int boosterSaleDiscount;

        /// <summary>
        /// The default holds 62 characters: 26 lowercase letters, 26 uppercase letters and 10
        /// digits. The two fields below repeat the same default.
        /// </summary>
        public string sampleTutorialStepEventsByUIDStartsWith =
           "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        public string sampleClientErrorEventsByUIDStartsWith =
           "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        public string sampleUIEventsByUIDStartsWith =
           "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        public bool bulkPurchaseBoosterWithRealMoney;

        public bool bulkPurchaseBoosterOnPlay;

        /// <summary>
        /// Screen recording defaults to off, while its frame rate, frame count and quality fields
        /// keep their own defaults regardless.
        /// </summary>
        public bool recordScreen = false;
        public int recordScreenFrameRate = 2;
        public int framesToRecord = 60;
        public int recordScreenQuality = 40;

        public int betTrophyThreshold = 100;

        // slot actions
        public int fastHandTimeThreshold = 10000;

        public float fastHandMultiplier = 2f;

        public int packSizeOnBoosterSelect = 1;

        public int packSizeOnBoosterPlus = 5;

        /// <summary>
        /// This is a linear search over arenas by name. It returns the first match, or null when
        /// none matches, and throws ArgumentNullException if arenas was never filled.
        /// </summary>
        public ArenaItemConfig GetArenaConfigByName(string arenaName)
        {
            return arenas.FirstOrDefault(arena => arena.name == arenaName);
        }

        /// <summary>
        /// This is the same search keyed on id, so duplicate ids resolve to the earliest entry in
        /// the array.
        /// </summary>
        public ArenaItemConfig GetArenaConfigById(string arenaId)
        {
            return arenas.FirstOrDefault(arena => arena.id == arenaId);
        }

        /// <summary>
        /// Resolves in two steps: trophiesForArena[index].arenaId, then GetArenaConfigById. An
        /// index outside the array throws IndexOutOfRangeException, and a valid entry whose arenaId
        /// matches no arena yields null.
        /// </summary>
        public ArenaItemConfig GetArenaConfigByTrophyIndex(int index)
        {
            return GetArenaConfigById(trophiesForArena[index].arenaId);
        }

        /// <summary>
        /// Returns the first character with the given id, or null; it throws if characters is null.
        /// </summary>
        public CharacterModel GetCharacterConfigById(string charId)
        {
            return characters.FirstOrDefault(character => character.id == charId);
        }

        /// <summary>
        /// Uses the dictionary indexer, so a currentSeason missing from masterLeagueSeasons throws
        /// KeyNotFoundException instead of returning null, and a null currentSeason throws
        /// ArgumentNullException.
        /// </summary>
        public MasterLeagueSeasonModel GetCurrentMasterSeason()
        {
            return masterLeagueSeasons[currentSeason];
        }

        /// <summary>
        /// Returns the first game mode whose id matches, or null when there is none.
        /// </summary>
        public GameModeModel GetGameModeById(string id)
        {
            return gameModes.FirstOrDefault(mode => mode.id == id);
        }

        public MatchRulesModel GetMatchRulesById(string id)
        {
            // This is a linear search of the matchRules array and returns null when no rule has
            // the id.
            return matchRules.FirstOrDefault(mode => mode.id == id);
        }

        public MatchRulesModel GetMatchRulesByGameMode(GameModeModel gameMode)
        {
            // Reads gameMode.rulesId directly, so a null gameMode throws NullReferenceException;
            // GetMatchRulesByGameModeId returns null for an unknown mode instead.
            return GetMatchRulesById(gameMode.rulesId);
        }

        public MatchRulesModel GetMatchRulesByGameModeId(string gameModeId)
        {
            // Runs a two-step lookup from the mode id to a GameModeModel, then from its rulesId to
            // a MatchRulesModel. For example, an id absent from gameModes returns null at the
            // first step without searching matchRules.
            GameModeModel gameMode = GetGameModeById(gameModeId);

            if (gameMode != null)
                return GetMatchRulesById(gameMode.rulesId);
            else
                return null;
        }
    }
}
