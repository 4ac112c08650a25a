/*
 * Declares the engine's shared enumerations and two plain data structs. They are spread over three
 * namespaces: Match3Engine, Match3Engine.Data and the separately named
 * Match3Engine.Match3Engine.Data. Code that uses RejoinType, BetOfferStatus or ShuffleReason
 * therefore needs that third namespace as well. The only import, System, supplies the Flags
 * attribute used by ConvertType and SlotStatusType. A member without an explicit value counts up
 * from the one before it, or from 0 when it is first. Inserting or reordering a member therefore
 * shifts the number of every later implicit member, which matters wherever these values are kept
 * or exchanged as integers.
 */
using System;

namespace Match3Engine
{
 public enum AnalyzerType
 {
  Normal,
  OnBoarding,
  BadPlay,
  Hint,
  Null,
  Control,
  Advanced,
  MCTS,
  Ranked
 }

 public enum PlayerActionType
	{
		Swap,
		AbilityActivate,
		AbilityUse,
		BoardAbilityActivate,
		BoardAbilityUse,
		AbilityDeactivate
	}
}

namespace Match3Engine.Data
{
 public enum BoardAbilityType
 {
  None,
  Hammer,
  Shuffler,
  Teleport,
  Wind_Boosters,
  OutsideShuffle,
  SameTier
 }

 public enum BoardModelName
 {
  None,
  BoardModel,
  CandyWorldBoard,
  CrystalCaveBoard,
  DustvilleDuelBoard,
  RocketRiotBoard,
  FrozenFeudBoard,
  JungleRumbleBoard,
  PlunderPiratesBoard,
  FireworksFestivalBoard,
  SombreroSlamBoard,
  VegasViewsBoard,
  DuckSeasonBoard,
  RainbowBoard,
  FunkyTilesBoard,
  BottomRowDisappearBoard,
  BullseyeBoard,
  BombsAwayBoard,
  ExtraMovesBoard,
  TetrisBoard,
  BuriedTreasureBoard,
  ColorBombBoard,
  HalfDiamond,
  Diamond,
  RainbowTalk,
  Trophy
 }

 public enum BoxContentType
 {
  Boosters,
  Outfits,
  Cards,
  Default
 }

 public enum CellType
 {
  /// <summary>
  /// Normal is pinned to 0 and so is the default; the rest count up from 1 to BuriedTreasureNoLuck
  /// at 8.
  /// </summary>
  Normal = 0,
  Double,
  Vegas,
  Funky,
  RocketTarget,
  Bullseye,
  ExtraMove,
  BuriedTreasure,
  BuriedTreasureNoLuck
 }

 public enum ChallengeRejectionReason
 {
  NotAvailable,
  Declined,
  ClientObsolete,
  INVALID_VERSION
 } 

 public enum ChallengeState
 {
  Challenged,
  Accepted,
  Rejected,
  SENT
 }

 public enum CheckAxis
 {
  Row,
  Column
 }

 public enum ChestTier
 {
  Free,
  Star,
  Small,
  Medium,
  Big,
  MasterLeague1,
  MasterLeague2,
  MasterLeague3,
  MasterLeague4,
  MasterLeague5,
  MasterLeague6,
  SmallBronze,
  SmallSilver,
  SmallGold,
  BigBronze,
  BigSilver,
  BigGold,
  BigDiamond,
  SmallDiamond,
  SmallBronzeOutfits,
		SmallSilverOutfits,
		SmallGoldOutfits,
		BigBronzeOutfits,
		BigSilverOutfits,
		BigGoldOutfits,
  Team1,
  Team2,
  Team3,
  Team4,
  Team5,
  Team6,
  BigGoldDiamondMix,
  SmallGoldDiamondMix,
  Basic,
  Epic,
  GOLD,
  Magic,
  Royal,
  SILVER
 }

 public enum ComboType
 {
  Normal = 0,
  Special = 1,
  ComboRow = 2,
  ComboColumn = 3,
  Five = 4,
  RShape = 5,
  FourRow = 6,
  FourColumn = 7,
  SpecialSwap = 8,
  Ability = 9,
  Manual = 10,
  /// <summary>
  /// ComboColorRow and BoardClear continue implicitly after Manual, taking 11 and 12.
  /// </summary>
  ComboColorRow,
  BoardClear
 }

 /// <summary>
 /// Backed by a byte and marked Flags: Color is bit 1, Value is bit 2, and Both is their union, 3.
 /// </summary>
 [Flags]
 public enum ConvertType : byte
 {
  Color = 1,
  Value = 2,
  Both = Color | Value,
  /// <summary>
  /// Score is an alias of Both with the same value 3, so at runtime the two cannot be told apart
  /// and a test for Score also matches Both.
  /// </summary>
  Score = Both
 }

 public enum CupType
 {
  None,
		MasterLeagueAward1,
		MasterLeagueAward2,
		MasterLeagueAward3,
		MasterLeagueAward4,
		MasterLeagueAward5,
		MasterLeagueAward6,
		MasterLeagueAward7,
		MasterLeagueAward8,
		MasterLeagueAward9,
		BronzeBestOf4,
		BronzeBestOf8,
		BronzeBestOf16,
		BronzeBestOf32,
		SilverBestOf4,
		SilverBestOf8,
		SilverBestOf16,
		SilverBestOf32,
		GoldBestOf4,
		GoldBestOf8,
		GoldBestOf16,
		GoldBestOf32,
		WeekendBestOf16,
		WeekendBestOf32,
		WeekendBestOf64,
		FiveColors,
		Pirates,
		Blitz,
		Candy,
		Crystal,
		Energy,
		Frozen,
		Hammertime,
		Jungle,
		Shuffle,
		Vegas,
		Wildwest,
		Rasta,
		IceCream,
		DailyChampion,
		MiniMaster,
		Masters,
		GoldBoosters,
		YinYang,
		BlowEmUp,
 }

 public enum EmoteType
 {
  Thumbs,
  Sad,
  Angry,
  Laugh,
  Hi,
  Thanks,
  LOL,
  Sorry,
  WellPlayed,
  Wow,
  Oops,
  Lucky,
  GoodLuck,
  GoodGame,
  Bye,
  Yeah,
  No
 }

 /// <summary>
 /// In-progress phases use negative values from -1 down to -8, and decided outcomes use positive
 /// values from 2 upward, so the sign alone separates a running game from a finished one. No member
 /// is 0 or 1, so default(GameState) is 0 and matches no named state.
 /// </summary>
 public enum GameState
 {
  Initializing = -1,
  StartingGame = -2,
  WaitingToStartTurn = -3,
  TurnPlaying = -4,
  MovePlaying = -5,
  MoveProcessing = -6,
  MoveEnd = -7,
  EndingTurn = -8,
  Player1Win = 2,
  Player2Win = 3,
  Player1TechnicalWin = 4,
  Player2TechnicalWin = 5,
  Player1ConcedeWin = 6,
  Player2ConcedeWin = 7,
  /// <summary>
  /// These continue implicitly after Player2ConcedeWin: PLAYER_GIVE_UP is 8 and OPPONENT_GIVE_UP is
  /// 9.
  /// </summary>
  PLAYER_GIVE_UP,
  OPPONENT_GIVE_UP
 } 

 public enum Gravity
 {
  Down,
  Up
 }

 /// <summary>
 /// A value type whose prize field is an array reference, so copying the struct copies only the
 /// reference and both copies see the same prize array.
 /// </summary>
 public struct LeaderboardInfoConfig
 {
  public string name;
  public LeaderboardInfoPrize[] prize;
  public string rules;
 }

 /// <summary>
 /// Numbering starts at 1, so default(MatchType) is 0 and matches no member; Pve through Training
 /// take 6 to 9.
 /// </summary>
 public enum MatchType
 {
	Local = 1,
	ClassicMode = 2,
	Challenge = 3,
	Tournament = 4,
	DailyMode = 5,
	Pve,
	Practice,
	RANDOM,
	Training
 }

 public enum MoveDirection
 {
  Vertical, Horizontal
 } 

 /// <summary>
 /// Pairs an integer score with an integer match count; as a struct it is copied on assignment and
 /// both fields default to zero.
 /// </summary>
 public struct MoveStats
 {
  public int score;
  public int matches;
 }

 public enum NetworkActionBundleType
 {
	Swap,
	ActivatedAbility,
	DeactivatedAbility,
	Powerup,
	Shuffle
 }

 public enum NetworkState
 {
  Offline,
  Server,
  Client
 }

 public enum NotificationType
 {
  Challenge,
  Promocode
 }

 public enum PlayerType
 {
  Local,
  Remote,
		AI
 }

 public enum PostPassiveAction
 {
  NoAction,
  EndTurn,
  PlayerMoveStart
 }

 public enum PowerupType
 {
		None,
  Bomb,
  Bolt,
  Magic,
		Hammer,
		Convert
 }
	 
 public enum PrizeType
 {
  None,
  Coins,
  Booster,
  OutfitPart,
  Ticket,
  Chest,
  Spin,
		OnFireTime,
		Ability,
		Box,
		Currency,
		SkinPart,
		SpecialAbility,
		TournamentTicket,
		Trophies
 }

 /// <summary>
 /// The values are the signs -1, 0 and 1, with BothSides as the default 0.
 /// </summary>
 public enum RangeSearchType
 {
  LowerSide = -1,
  BothSides = 0,
  HigherSide = 1
 }

 public enum RewardType
 {
  Gift,
  Periodical
 }

 /// <summary>
 /// Types of colored slots in match3 game. 
 /// </summary>
 public enum SlotColor : byte
 {
  None = 1, /*!< Represents slot no color e.g. a board special item. */
  /// <summary>
  /// Empty, not None, holds the value 0, so a zeroed byte or default(SlotColor) reads as Empty.
  /// </summary>
  Empty = 0,
  Red = 2, /*!< Represents red slot. */
  Green = 3, /*!< Represents green slot. */
  Blue = 4, /*!< Represents blue slot. */
  Yellow = 5, /*!< Represents yellow slot. */
  Orange = 6, /*!< Represents orange slot. */
  Purple = 7, /*!< Represents purple slot. */
  White = 8, /*!< Represents white slot. */
  /// <summary>
  /// Pink and Brown take 9 and 10 implicitly; 11 is left unnamed before All, and Extra follows All
  /// as 13.
  /// </summary>
  Pink,
  Brown,
  All = 12, /*!< Represents slot made of all colors. */
  Extra
 }

 /// <summary>
 /// Each member after None is a distinct power of two, so several can be set at once. For example,
 /// Up | Left is 18, so testing for one direction must mask that bit rather than compare for
 /// equality.
 /// </summary>
 [Flags]
 public enum SlotStatusType
 {
  None = 0,
  AbilityTempSpecial = 1,
  Up = 2,
  Right = 4,
  Down = 8,
  Left = 16
 }

 /// <summary>
 /// Backed by a byte, with Normal as 0 and therefore the default.
 /// </summary>
 public enum SlotValueType : byte
 {
  Normal = 0,   /*!< Represents normal slot. */
  Column,
  Row,
  Bomb,
  Fireworks,
  BoardSpecial, /*!< Represents board special, which destroys all same color slots when it explodes. */
  Cross,
  Star,
		BombColumn,
  BombRow,
		FourthOfJuly,
		FireworksBomb,
		FireworksRow,
		FireworksColumn,
		/// <summary>
		/// Plus is pinned to 15, skipping 14 after FireworksColumn (13); Barrel through Medium then
		/// follow as 16 to 25.
		/// </summary>
		Plus = 15,
		Barrel,
  Freeze,
  Dice,
  Cactus,
  Full,
  Horseshoe,
  VerticalBomb,
  Empty,
  Weak,
  Medium
 }

 public enum SpecialAbilityType
 {
  None = 0,
		Hammer,
		DoubleScore,
		Magic,
		ExplodeSpecials,
		Nuke,
		SpecialDelivery,
		ColorBomb,
		CrossAttack,
		Teleport,
		Grind,
		TransformSwap,
		DualRockets,
		SmallBoom,
		CreateSpecials,
		Painter,
		AutoMatcher,
		RubberDucky,
  B52Bomber,
		UFOBeam,
		MemoryGame,
		BlazingBoard,
		BalloonBlast,
		TapTime,
		Infection,
		Lightsabers,
		AllAboard,
		DoctorColor,
		CrazyClovers,
		RainbowExplosion,
		ReplayExplosions,
		JeevesBot,
		DIG,
		VWAP,
		Bulldozer,
		ASplashOfColor,
		BucketBomb,
		ManualBooster,
		ShuffleBoosterTypeB,
		CrossInEachRow,
		Detonator,
		MoveBonusToEnd,
		ManualBoosterRefill,
		PerfectWand,
		Fountain,
		DelayedSpecialAbility,
		TurnOnWater,
		ExplodingPyramids,
		HalfUfo,
		Balloons,
		Dragon,
		DiscoInferno,
		Mitosis,
		HighVoltage,
		BOX,
		SPECIAL_DELETE,
		WAND,
		FIRECRACKER3,
		MAGIC_HAT,
		BUCKET,
		AWL,
		DUCK,
		EGG,
		UFO,
		BOMB_CHOCOLATE,
		BALLOON,
		LIGHTNING_ROLL,
		BACTERIA,
		ROCKET,
		LUCK_BOARD,
		FROG,
		ROBOT,
		ClearTile,
		FreezeTimeForOpponent,
		FreezeTimeForSelf,
		MakeMove,
		Hypercube,
		BULLSEYE_ALWAYS,
		BLAST_PURPLE_FORCE_BOMB,
		CLEAR_GREEN,
		CLEAR_YELLOW,
		DETONATE_4_TILES_COLOR,
		DETONATE_HYPERCUBES_BOMBS,
		ColorFromBoard,
		PanelExplosion,
		JumpIn
 }

 public enum SpecialOfferSlot
 {
  Popup,
  Store,
  BoosterSelect,
  None,
  HomePopup,
  MainOffer,
  mail
 }

 /// <summary>
 /// Unoccupied is 0 and therefore the default, while None is 4, so an unset surface reads as
 /// Unoccupied, not None.
 /// </summary>
 public enum SurfaceType
 {
  Unoccupied = 0,
		Red = 1,
		Blue = 2,
		Yellow = 3,
		None = 4
 }

 public enum SwipeDirection
 {
  Up,
  Down,
  Left,
  Right
 }

 public enum TeamsState
 {
  Locked,   /*!< Teams feature is locked */
  Open,     /*!< Teams feature is open */
  OnboardingShown, /*< Teams onboarding popup was shown */
  GotJoinGift,
  Eligible
 }

 public enum TournamentClientStatus
 {
  None,                   //!< Client does not have any tournament
  WaitingToJoin,          //!< Client is about to join tournament
  Joined,                 //!< Client is joined into tournament
  WaitingToEnroll,        //!< Client is about to enroll into tournament
  Enrolled,                //!< Client is enrolled into tournament
  SYNCING
 }

 public enum TournamentEventType
 {
	/// <summary>
	/// Starts at 1; the two upper-case members follow as 3 and 4.
	/// </summary>
	Update = 1,
	Kick = 2,
	UPDATE_TOURNAMENT_STATE,
	TOURNAMENT_MANUALLY_RETIRED
 }

 public enum TournamentMatchStatus
 {
  WaitingForPlayers,              //!< Match is waiting for players join it
  WaitingForTournamentStart,      //!< Tournament has not started yet
  TryingToScheduleGameStart,      //!< Match is trying to start
  TryingToGameStart,              //!< Match is trying to start
  GameStartingOnGameServer,       //!< Match is starting on the game server
  GameStartedOnGameServer,        //!< Match has started on the game server
  GameEnded,                       //!< Match has ended
  WaitingForFinalists,
  Finished,
  Playing,
  PreMatchFirstPlayerReady,
  PreMatchSecondPlayerReady,
  WaitingForSystemToCloseMatch,
  STARTING,
  IN_PROGRESS,
  WAITING_OPPONENT1,
  WAITING_OPPONENT2
 }

 public enum TournamentOperationType
 {
	/// <summary>
	/// All five members carry explicit values from 1 to 5, so 0 matches no operation.
	/// </summary>
	Join = 1,
	Enroll = 2,
	Unenroll = 3,
	Retire = 4,
	AddBot = 5
 }

 public enum TournamentStatus
 {
  Initialized,              //!< Tournamet is in initial state - all players are not connected
  Enrolling,                //!< Tournament is enrolling mode - all player are connected and they can enroll
  ReadyToStart,             //!< Tournament is ready to start
  InPlay,                   //!< Tournament is in playing state
  Concluded,                //!< Tournament has finished
  Closed,                    //!< Tournament has been closed
  STARTING,
  IN_PROGRESS,
  FINISHED,
  LIMBO
 }

 public enum ViewMode
 {
  /// <summary>
  /// Every member has an explicit value from 0 to 5, so default(ViewMode) is
  /// ShowMatchesScoreWithTurnScore.
  /// </summary>
  ShowMatchesScoreWithTurnScore = 0,
  ShowMatchesScore = 1,
  ShowSurfacesScore = 2,
  ShowScoreEnergy = 3,
  ShowComboScore = 4,
  ShowMatchesScoreWithBonusTiles = 5
 }

 public enum WeeklyLeaderboardTab
 {
  League,  
  Friends,  
  Country,  
  Global,
		Teams,
		DailyTournament,
		Local
 }
}

namespace Match3Engine.Match3Engine.Data
{
 public enum BetOfferStatus
 {
  NoResponse,
  Declined,
  Accepted
 }

 public enum RejoinType
 {
  NoSync,
  SoftSync,
  HardSync,
  TOURNAMENT,
  RestartMatchmaking,
  MoveSync
 }

 public enum ShuffleReason
 {
  NoMoreMoves,
  MatchRule
 }

}
