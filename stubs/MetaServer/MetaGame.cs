// Part of the meta server stand-in (the game's meta-game server): the users, teams and configuration it keeps in
// memory, and one small handler per endpoint of network/MetaGameNetworkAPIEndpoints. Calls that change nothing the
// client reads answer with the user state; reports (events, logs, offer stats) with none, as one sent beside a change
// may be answered after it. Billing and promo codes cannot be verified here, so they fail.
// What the state implies for the home screen (a studio unlocked, the name prompt, removed from a team) waits in the
// user's pending server messages; team requests are posted to the team chat (the Firebase stand-in's database).
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
	public class MetaGame
	{
		private const int NewUserCoins = 500;
		// matches a day's play needs for the day's outfit
		private const int DailyOutfitMatches = 3;
		private static readonly JsonSerializer State = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new StateContractResolver() });

		private readonly JObject gameConfig;
		private readonly GeneralModel general;
		private readonly Dictionary<string, Func<Dictionary<string, string>, UserState, JObject>> handlers;
		private readonly Random random = new Random(1);
		private int nextId = 1;

		public readonly List<UserState> Users = new List<UserState>();
		public readonly List<TeamModel> Teams = new List<TeamModel>();
		private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
		private readonly Dictionary<string, string> devices = new Dictionary<string, string>();
		private readonly Dictionary<string, string> teamPasswords = new Dictionary<string, string>();
		private readonly Dictionary<string, string> inviteCodes = new Dictionary<string, string>();
		private readonly Dictionary<string, List<string>> favorites = new Dictionary<string, List<string>>();
		// by user id: the users each one last played against, and the daily tournaments won on the day dailyTournamentDay
		private readonly Dictionary<string, List<string>> recentOpponents = new Dictionary<string, List<string>>();
		private readonly Dictionary<string, int> dailyTournamentWins = new Dictionary<string, int>();
		// the store transactions already credited
		private readonly HashSet<string> transactions = new HashSet<string>();
		// by user id: when each one was last answered (the client pings every pingInterval seconds)
		private readonly Dictionary<string, int> lastSeen = new Dictionary<string, int>();
		private int dailyTournamentDay;

		public MetaGame(JObject gameConfig)
		{
			this.gameConfig = gameConfig;
			general = gameConfig["general"].ToObject<GeneralModel>();

			Func<Dictionary<string, string>, UserState, JObject> userState = (f, u) => Success(u);
			Func<Dictionary<string, string>, UserState, JObject> report = (f, u) => new JObject { ["success"] = true, ["serverTime"] = Now, ["data"] = new JObject() };
			handlers = new Dictionary<string, Func<Dictionary<string, string>, UserState, JObject>>
			{
				["user/authenticate"] = Authenticate,
				["user/customize"] = Customize,
				["user/get_public_state"] = (f, u) => Success(u, new JObject { ["public_user_state"] = JObject.FromObject(Users.First(x => x.userId == f["uid"]), State) }),
				["user/claim_checkin_prize"] = (f, u) => { u.coinBalance += general.checkinPrizeCoinsReward; return Success(u); },
				["user/finish_onboarding_phase"] = FinishOnboardingPhase,
				["user/skip_onboarding"] = (f, u) => { u.onboardingPhase = 4; return Success(u); },
				["user/inbox/claim"] = RemoveMessage,
				["user/delete_pending_server_message"] = RemoveMessage,
				["spin_wheel"] = SpinWheel,
				["buy_chest"] = BuyChest,
				["claim_chest"] = ClaimChest,
				["claim_daily_coins"] = (f, u) => { u.coinBalance += int.Parse(f["amount"]); u.nextDailyCoinsTime = Now + 86400; return Success(u); },
				["claim_weekly_booster"] = (f, u) => { AddCharges(u, Enum.Parse<SpecialAbilityType>(f["boosterType"]), 1); u.nextWeeklyGoldBoosterTime = Now + 7 * 86400; return Success(u); },
				["claim_progress_chest_prize"] = ClaimProgressChestPrize,
				["buy_ability_pack"] = BuyAbilityPack,
				["buy_tournament_ticket"] = BuyTournamentTicket,
				["sell_boosters"] = SellBoosters,
				["buy_special_offer_for_coins"] = BuySpecialOfferForCoins,
				["facebook/claim_like_reward"] = (f, u) => { u.coinBalance += general.fbLikeCoinReward; u.likeState = 1; return Success(u); },
				["tournament/toggle_weekend_notification"] = (f, u) => { u.notifyWeekendTournament = bool.Parse(f["shouldSend"]) ? 1 : 0; return Success(u); },
				["leaderboard"] = Leaderboard,
				["booster_challenge_data"] = (f, u) => Success(u, new JObject { ["favorites"] = Challengers(favorites.GetValueOrDefault(u.userId)), ["recent"] = Challengers(recentOpponents.GetValueOrDefault(u.userId)) }),
				["purchased"] = Purchased,
				["facebook/consume_purchase"] = (f, u) => Failure("purchase_not_verified"),
				["promocodes/consume"] = (f, u) => Failure("invalid_code"),
				["claim_invited_friend_reward"] = (f, u) => Failure("no_reward"),
				["user/fetch_restore_data"] = (f, u) => Failure("no_restore_data"),
				["user/restore"] = (f, u) => Failure("no_restore_data"),
				["teams/create"] = CreateTeam,
				["teams/join"] = JoinTeam,
				["teams/leave"] = (f, u) => { LeaveTeam(u); return Success(u); },
				["teams/kick"] = Kick,
				["teams/alter_attrs"] = AlterTeamAttrs,
				["teams/promote_member"] = (f, u) => { var entry = TeamEntry(u, f); entry.role++; return Success(u, new JObject { ["teamEntry"] = JObject.FromObject(entry) }); },
				["teams/give_ownership"] = (f, u) => { TeamEntry(u, f).role = 2; u.teamEntry.role = 1; return Success(u); },
				["teams/get_team_info"] = (f, u) => Success(u, new JObject { ["team"] = JObject.FromObject(Teams.First(t => t.teamId == f["teamId"])) }),
				["teams/search"] = (f, u) => Success(u, new JObject { ["teams"] = JArray.FromObject(Teams.Where(t => t.name.Contains(f["teamName"], StringComparison.OrdinalIgnoreCase))) }),
				["teams/generate_invite_code"] = (f, u) => { string code = NewId(); inviteCodes[code] = u.team.teamId; return Success(u, new JObject { ["inviteCode"] = code }); },
				["teams/request"] = TeamRequest,
				["teams/give_help"] = GiveHelp,
				["teams/claim_request"] = ClaimTeamRequest,
				["teams/user_message_sent"] = userState,
				["user/refresh"] = (f, u) => Success(u, new JObject { ["firebaseToken"] = "firebase-" + u.userId }),
				["user/event"] = report,
				["user/ping"] = userState,
				["user/reduce_stars"] = userState,
				["rewarded_video_watched"] = RewardedVideoWatched,
				["friends/send_gift"] = userState,
				["friends/become"] = BecomeFriends,
				["facebook/connect"] = FacebookConnect,
				["facebook/update_friends"] = userState,
				["facebook/invites_sent"] = userState,
				["claim_mission"] = (f, u) => ClaimMission(u, u.bonusMission),
				["claim_daily_booster"] = userState,
				["claim_weekend_ticket_mission"] = (f, u) => ClaimMission(u, u.weekendTicketMission),
				["claim_daily_outfit"] = ClaimDailyOutfit,
				["buy_booster_refill_now"] = BuyBoosterRefillNow,
				["start_unlock_counter"] = userState,
				["stats/offer_impression"] = report,
				["stats/offer_conversion"] = report,
				["custom_log"] = report,
				["set_favorites"] = (f, u) => { favorites[u.userId] = f["favoriteUserIds"].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList(); return Success(u); },
				// the game server's (stubs/Sdks/Photon/GameServer): the user of a match, its result, a tournament's end
				["game/match_start"] = userState,
				["game/match_end"] = MatchEnd,
				["game/tournament_end"] = TournamentEnd,
				["game/bot"] = (f, u) => Success(Bot(f, u)),
			};
		}

		private static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		// The answer to a request, or null when the endpoint is unknown.
		public JObject Handle(string endPoint, Dictionary<string, string> fields)
		{
			Func<Dictionary<string, string>, UserState, JObject> handler;
			if (!handlers.TryGetValue(endPoint, out handler))
			{
				return null;
			}
			string userId, token;
			fields.TryGetValue("userId", out userId);
			fields.TryGetValue("userToken", out token);
			// the game server's requests name the user with no token
			UserState user = userId != null && (endPoint.StartsWith("game/") || token != null && tokens.GetValueOrDefault(userId) == token) ? Users.First(u => u.userId == userId) : null;
			if (user == null && endPoint != "user/authenticate")
			{
				return Failure("unknown_user");
			}
			return handler(fields, user);
		}

		public static JObject Failure(string reason)
		{
			return new JObject { ["success"] = false, ["reason"] = reason, ["serverTime"] = Now, ["data"] = new JObject() };
		}

		private JObject Success(UserState user, JObject data = null)
		{
			lastSeen[user.userId] = Now;
			// the user's team counts as online its members seen within two pings
			if (user.team != null)
			{
				user.team.onlineUsers = user.team.teamEntries.Count(e => Now - lastSeen.GetValueOrDefault(e.userId) <= 2 * general.pingInterval);
			}
			JObject state = JObject.FromObject(user, State);
			// each pending message names its type, as the client reads it (PendingServerMessageConverter)
			for (int i = 0; i < user.pendingServerMessages.Count; i++)
			{
				state["pendingServerMessages"][i]["type"] = user.pendingServerMessages[i].GetType().Name;
			}
			return new JObject { ["success"] = true, ["serverTime"] = Now, ["data"] = data ?? new JObject(), ["userState"] = state };
		}

		private string NewId()
		{
			return (nextId++).ToString("x8") + random.Next().ToString("x8");
		}

		// The known user (by credentials, else by device), or a new one; the answer carries its tokens (the team chat's
		// Firebase sign-in too, renewed by user/refresh) and the configuration.
		private JObject Authenticate(Dictionary<string, string> fields, UserState user)
		{
			string deviceID = fields.GetValueOrDefault("deviceID");
			if (user == null && deviceID != null && devices.ContainsKey(deviceID))
			{
				user = Users.First(u => u.userId == devices[deviceID]);
			}
			if (user == null)
			{
				user = NewUser();
				Users.Add(user);
				tokens[user.userId] = NewId();
			}
			if (deviceID != null)
			{
				devices[deviceID] = user.userId;
			}
			if (fields.GetValueOrDefault("isFB") == "true")
			{
				user.fbUserId = fields["fbUserId"];
			}
			user.sessionCount++;
			return Success(user, new JObject { ["userToken"] = tokens[user.userId], ["firebaseToken"] = "firebase-" + user.userId, ["gameConfig"] = gameConfig });
		}

		// A new user wears the configuration's default skin, holds a charge of each free booster and is offered a store pack for coins.
		private UserState NewUser()
		{
			string skinId = general.skins.First(s => s.isDefault).id;
			return new UserState
			{
				userId = NewId(),
				userName = "Guest",
				playerLevel = 1,
				coinBalance = NewUserCoins,
				spinBalance = 1,
				progressChestTarget = general.progressChestTarget,
				stats = new UserStatsModel(),
				cups = new List<CupModel>(),
				abilityCharges = general.freeBoostersData.Keys.ToDictionary(type => type, type => 1),
				unlockedSpecialAbilities = new List<SpecialAbilityType>(),
				tournamentTickets = new Dictionary<RarityTier, int>(),
				skinId = skinId,
				purchasedSkins = new List<string> { skinId },
				skinParts = new Dictionary<string, int>(),
				chests = new List<UnclaimedChestData>(),
				dailyCoinsOptions = new List<int>(),
				progressChestPrizeItems = ProgressChestPrizes(),
				progressChestPrizeCumFreq = new List<List<float>>(),
				freeBoosterTimes = general.freeBoostersData.Keys.ToDictionary(type => type, type => 0),
				freeTicketTimes = new Dictionary<RarityTier, int>(),
				specialOffers = new List<SpecialOfferData> { NewStoreOffer() },
				pendingServerMessages = new List<PendingServerMessage>(),
				friendsData = new List<FriendUserState>(),
				dailyOutfitProgress = new DailyOutfitProgressModel { target = DailyOutfitMatches },
			};
		}

		private JObject Customize(Dictionary<string, string> fields, UserState user)
		{
			foreach (string name in new[] { "userName", "skinId", "specialAbility", "allowChallengesFromNonFriends", "notifyFriendsWhenPlaying", "useNewUI" })
			{
				if (fields.ContainsKey(name))
				{
					var field = typeof(UserState).GetField(name);
					field.SetValue(user, new JValue(fields[name]).ToObject(field.FieldType));
				}
			}
			user.userNameChanged |= fields.ContainsKey("userName");
			return Success(user);
		}

		private JObject FinishOnboardingPhase(Dictionary<string, string> fields, UserState user)
		{
			user.onboardingPhase = Math.Min(user.onboardingPhase + 1, 4);
			user.coinBalance += general.baseCoinsPerWin;
			user.trophies += general.baseTrophiesPerWin;
			FollowTrophies(user);
			return Success(user, new JObject { ["coinsEarned"] = general.baseCoinsPerWin, ["trophiesEarned"] = general.baseTrophiesPerWin, ["starsCollected"] = 0 });
		}

		// The user's arena is the last of trophiesForArena whose trophies the user has. One above the highest reached
		// (maxArenaIndex) unlocks its studio (a message for the home screen); out of the academy, other players see the
		// user's name: a user without one is asked for it.
		private void FollowTrophies(UserState user)
		{
			int arenaIndex = Array.FindLastIndex(general.trophiesForArena, arena => arena.minTrophies <= user.trophies);
			if (arenaIndex > user.maxArenaIndex)
			{
				user.maxArenaIndex = arenaIndex;
				user.pendingServerMessages.Add(new PendingStudioUnlockedMessage { id = NewId(), newStudioIndex = arenaIndex });
				if (user.currentArenaIndex == 0 && !user.userNameChanged && user.fbUserId == null)
				{
					user.pendingServerMessages.Add(new PendingShowEnterYourNameMessage { id = NewId() });
				}
			}
			user.currentArenaIndex = arenaIndex;
		}

		// A match's result from the game server: a win earns the coins and the arena's trophies, a loss loses its
		// trophies (not in a challenge or a tournament's round: their match-end popup shows none, nor a challenge's
		// stars); it counts in the user's stats; the stars fill the progress chest. The rewards answer.
		private JObject MatchEnd(Dictionary<string, string> fields, UserState user)
		{
			ArenaTrophiesConfig arena = general.trophiesForArena[user.currentArenaIndex];
			var matchType = Enum.Parse<MatchType>(fields["matchType"]);
			bool ranked = matchType != MatchType.Challenge && matchType != MatchType.Tournament;
			bool won = bool.Parse(fields["won"]);
			int coins = won && ranked ? general.baseCoinsPerWin : 0;
			int trophies = !ranked ? 0 : won ? arena.trophiesWon : -Math.Min(arena.trophiesLost, user.trophies);
			int stars = matchType == MatchType.Challenge ? 0 : int.Parse(fields["stars"]);
			user.coinBalance += coins;
			user.trophies += trophies;
			if (won)
			{
				user.stats.gamesWon++;
			}
			else
			{
				user.stats.gamesLost++;
			}
			// after the configuration's gamesToUnlockFreeChest games the star prize opens (its time is now: no cooldown to wait)
			if (user.nextProgressChestTime == 0 && user.stats.gamesWon + user.stats.gamesLost >= general.gamesToUnlockFreeChest)
			{
				user.nextProgressChestTime = Now;
			}
			user.currentProgressChestCounter = Math.Min(user.currentProgressChestCounter + stars, user.progressChestTarget);
			int arenaIndex = user.currentArenaIndex;
			FollowTrophies(user);
			UserState opponent = Users.FirstOrDefault(u => u.userId == fields.GetValueOrDefault("opponentId"));
			if (opponent != null)
			{
				MetRecently(user, opponent);
				MetRecently(opponent, user);
			}
			return Success(user, new JObject { ["coinsEarned"] = coins, ["trophiesEarned"] = trophies, ["starsCollected"] = stars, ["arenaProgressed"] = user.currentArenaIndex > arenaIndex });
		}

		// The game server's bot as a player: a user of its own, made with the trophies of the user it first meets.
		private UserState Bot(Dictionary<string, string> fields, UserState user)
		{
			UserState bot = Users.FirstOrDefault(u => u.userId == fields["botId"]);
			if (bot == null)
			{
				bot = NewUser();
				bot.userId = fields["botId"];
				bot.userName = fields["botName"];
				bot.skinId = fields["skinId"];
				bot.trophies = user.trophies;
				bot.currentArenaIndex = user.currentArenaIndex;
				bot.onboardingPhase = 4;
				Users.Add(bot);
			}
			return bot;
		}

		// A tournament's end from the game server: its winner gets the coins and the cup of its prizes, and a message
		// with the prizes for the home or tournament screen (whose chests the client claims when collecting them).
		private JObject TournamentEnd(Dictionary<string, string> fields, UserState user)
		{
			TournamentEventModel tournament = general.tournaments.First(t => t.id == fields["tournamentId"]);
			if (tournament.id == DailyTournamentId())
			{
				dailyTournamentWins[user.userId] = dailyTournamentWins.GetValueOrDefault(user.userId) + 1;
			}
			user.coinBalance += tournament.prizes.coins;
			user.cups.Add(new CupModel { cupSource = CupSource.Tournament, rarityTier = tournament.tier, cupType = tournament.prizes.cupType, createdAt = Now, amount = 1 });
			user.pendingServerMessages.Add(new PendingTournamentEndMessage
			{
				id = NewId(), tournamentId = tournament.id, tournamentInstanceId = fields["tournamentInstanceId"], tier = tournament.tier, rank = 1, rewards = tournament.prizes
			});
			return Success(user);
		}

		private JObject RemoveMessage(Dictionary<string, string> fields, UserState user)
		{
			user.pendingServerMessages.RemoveAll(m => m.id == fields["messageId"]);
			return Success(user);
		}

		private static void AddCharges(UserState user, SpecialAbilityType type, int amount)
		{
			user.abilityCharges[type] = user.abilityCharges.GetValueOrDefault(type) + amount;
		}

		private static void AddPrize(UserState user, PrizeData prize)
		{
			switch (prize.prizeType)
			{
				case PrizeType.Coins:
				case PrizeType.Currency:
					user.coinBalance += prize.coinAmount;
					break;
				case PrizeType.Booster:
					AddCharges(user, prize.boosterType, 1);
					break;
				case PrizeType.Spin:
					user.spinBalance++;
					break;
				case PrizeType.Ticket:
					user.tournamentTickets[prize.rarityTier] = user.tournamentTickets.GetValueOrDefault(prize.rarityTier) + 1;
					break;
			}
		}

		// A spin of the balance, or else the free one once its cooldown (wheelSpinCooldown hours) is over (which starts
		// it again): a wheel slot of the configuration's wheelPrizes, picked at random; its prize goes to the user.
		private JObject SpinWheel(Dictionary<string, string> fields, UserState user)
		{
			if (user.spinBalance == 0 && Now < user.nextFreeSpinTime)
			{
				return Failure("no_spins");
			}
			WheelSlotModel slot = general.wheelPrizes[random.Next(general.wheelPrizes.Length)];
			if (user.spinBalance > 0)
			{
				user.spinBalance--;
			}
			else
			{
				user.lastSpinTime = Now;
				user.nextFreeSpinTime = Now + (int)(general.wheelSpinCooldown * 3600);
			}
			AddPrize(user, slot.prizeData);
			return Success(user, new JObject { ["wheelSlotModel"] = JObject.FromObject(slot), ["prizeIndex"] = slot.index, ["multiplier"] = 1 });
		}

		// A chest of three prizes: coins (a Currency card, as the client's chest cards read them) and two boosters of the configuration's abilities.
		private ChestModel NewChest(ChestTier tier)
		{
			var abilities = gameConfig["logic"]["specialAbilities"]["abilities"].Select(a => a["type"].ToObject<SpecialAbilityType>()).ToList();
			var prizes = new List<PrizeData> { new PrizeData { prizeType = PrizeType.Currency, coinAmount = 10 * (1 + random.Next(10)) } };
			for (int i = 0; i < 2; i++)
			{
				prizes.Add(new PrizeData { prizeType = PrizeType.Booster, boosterType = abilities[random.Next(abilities.Count)] });
			}
			return new ChestModel { id = NewId(), type = tier, prizes = prizes, coinValue = prizes[0].coinAmount, newUnlocks = new List<string>() };
		}

		// Three charges of one of the configuration's abilities, for their cost in coins, in the store for a day.
		private SpecialOfferData NewStoreOffer()
		{
			JToken[] abilities = gameConfig["logic"]["specialAbilities"]["abilities"].ToArray();
			JToken ability = abilities[random.Next(abilities.Length)];
			var product = new SpecialOfferProductData { productType = SpecialOfferProductType.Booster, boosterType = ability["type"].ToObject<SpecialAbilityType>(), amount = 3 };
			return new SpecialOfferData { offerId = NewId(), slot = SpecialOfferSlot.Store, coinPrice = 3 * ability.Value<int>("cost"), expiry = Now + 86400, products = new List<SpecialOfferProductData> { product } };
		}

		// The offer's price is taken and its products are given; a chest comes unopened, for the client to open.
		private JObject BuySpecialOfferForCoins(Dictionary<string, string> fields, UserState user)
		{
			SpecialOfferData offer = user.specialOffers.First(o => o.offerId == fields["offerId"]);
			if (offer.purchased || user.coinBalance < offer.coinPrice)
			{
				return Failure(offer.purchased ? "already_purchased" : "not_enough_coins");
			}
			user.coinBalance -= offer.coinPrice;
			offer.purchased = true;
			var data = new JObject { ["offerId"] = offer.offerId };
			foreach (SpecialOfferProductData product in offer.products)
			{
				switch (product.productType)
				{
					case SpecialOfferProductType.Coins:
						user.coinBalance += product.amount;
						break;
					case SpecialOfferProductType.Booster:
						AddCharges(user, product.boosterType, product.amount);
						break;
					case SpecialOfferProductType.Ticket:
					case SpecialOfferProductType.TournamentTicket:
						user.tournamentTickets[product.ticketType] = user.tournamentTickets.GetValueOrDefault(product.ticketType) + product.amount;
						break;
					case SpecialOfferProductType.SkinParts:
						user.skinParts[product.outfitId] = user.skinParts.GetValueOrDefault(product.outfitId) + product.amount;
						break;
					case SpecialOfferProductType.Chest:
						var chest = new UnclaimedChestData { id = NewId(), tier = product.chestTier, source = ChestSource.Paid };
						user.chests.Add(chest);
						data["chestId"] = chest.id;
						break;
				}
			}
			return Success(user, data);
		}

		// A paid purchase, credited once per transaction of its receipt (the game's server checks receipts with the store;
		// this one trusts the billing stand-in's, which only a test's delivered purchase carries): an offer's products, or
		// the pack's spins or coins.
		private JObject Purchased(Dictionary<string, string> fields, UserState user)
		{
			string receipt = fields.GetValueOrDefault("receipt");
			string transaction = string.IsNullOrEmpty(receipt) ? null : (string)JObject.Parse(receipt)["TransactionID"];
			if (transaction == null)
			{
				return Failure("purchase_not_verified");
			}
			if (!transactions.Add(transaction))
			{
				return Failure("purchase_already_consumed");
			}
			if (user.specialOffers.Any(o => o.offerId == fields.GetValueOrDefault("offerId")))
			{
				return BuySpecialOfferForCoins(fields, user);
			}
			string productId = fields["appStoreProductId"];
			StoreItemData item = general.store.GetAllItems().First(i => i.id == productId || i.androidId == productId || i.iosId == productId);
			if (general.store.spinPacks.Contains(item))
			{
				user.spinBalance += item.value;
			}
			else
			{
				user.coinBalance += item.value;
			}
			return Success(user);
		}

		private JObject BuyChest(Dictionary<string, string> fields, UserState user)
		{
			var tier = Enum.Parse<ChestTier>(fields["chestTier"]);
			int price = general.chestTiers?.FirstOrDefault(t => t.tier == tier)?.coinPrice ?? 0;
			if (user.coinBalance < price)
			{
				return Failure("not_enough_coins");
			}
			user.coinBalance -= price;
			var chest = new UnclaimedChestData { id = NewId(), tier = tier, source = ChestSource.Paid };
			user.chests.Add(chest);
			return Success(user, new JObject { ["chestId"] = chest.id });
		}

		// Opens one of the user's chests, the progress chest ("progress_chest") or a new chest of the given tier.
		private JObject ClaimChest(Dictionary<string, string> fields, UserState user)
		{
			string chestId = fields.GetValueOrDefault("chestId");
			UnclaimedChestData unclaimed = user.chests.FirstOrDefault(c => c.id == chestId);
			ChestModel chest;
			if (unclaimed != null)
			{
				user.chests.Remove(unclaimed);
				chest = NewChest(unclaimed.tier);
			}
			else if (chestId == "progress_chest")
			{
				chest = NewChest(ChestTier.Star);
				user.currentProgressChestCounter = 0;
			}
			else
			{
				chest = NewChest(Enum.Parse<ChestTier>(fields["chestTier"]));
				user.lastFreeChestClaimed = Now;
			}
			chest.prizes.ForEach(p => AddPrize(user, p));
			return Success(user, new JObject { ["chestData"] = JObject.FromObject(chest) });
		}

		// The star prize's raffle: a coins card and two cards of the configuration's abilities.
		private List<PrizeData> ProgressChestPrizes()
		{
			List<PrizeData> prizes = NewChest(ChestTier.Star).prizes;
			prizes[0].prizeType = PrizeType.Coins;
			return prizes;
		}

		// The picked card's prize; the star count starts again with new cards.
		private JObject ClaimProgressChestPrize(Dictionary<string, string> fields, UserState user)
		{
			user.currentProgressChestCounter = 0;
			user.progressChestPrizeItems = ProgressChestPrizes();
			var prize = new PrizeData { prizeType = Enum.Parse<PrizeType>(fields["prizeType"]) };
			if (fields.ContainsKey("boosterType"))
			{
				prize.boosterType = Enum.Parse<SpecialAbilityType>(fields["boosterType"]);
			}
			if (fields.ContainsKey("coinsAmount"))
			{
				prize.coinAmount = int.Parse(fields["coinsAmount"]);
			}
			AddPrize(user, prize);
			return Success(user);
		}

		// The ability's cost (in the configuration's logic) buys a pack of "amount" charges.
		private JObject BuyAbilityPack(Dictionary<string, string> fields, UserState user)
		{
			var type = Enum.Parse<SpecialAbilityType>(fields["abilityType"]);
			int cost = gameConfig["logic"]["specialAbilities"]["abilities"].First(a => a["type"].ToObject<SpecialAbilityType>() == type).Value<int>("cost");
			if (user.coinBalance < cost)
			{
				return Failure("not_enough_coins");
			}
			user.coinBalance -= cost;
			AddCharges(user, type, int.Parse(fields["amount"]));
			return Success(user);
		}

		private JObject BuyTournamentTicket(Dictionary<string, string> fields, UserState user)
		{
			var tier = Enum.Parse<RarityTier>(fields["ticketTier"]);
			int price = general.ticketsCoinPrice?.GetValueOrDefault(tier) ?? 0;
			if (user.coinBalance < price)
			{
				return Failure("not_enough_coins");
			}
			user.coinBalance -= price;
			user.tournamentTickets[tier] = user.tournamentTickets.GetValueOrDefault(tier) + 1;
			return Success(user);
		}

		// The user's charges of the ability are sold back at the first tier's sell-back price each.
		private JObject SellBoosters(Dictionary<string, string> fields, UserState user)
		{
			var type = Enum.Parse<SpecialAbilityType>(fields["abilityType"]);
			user.coinBalance += user.abilityCharges.GetValueOrDefault(type) * (general.boosterSellbackPriceByTier?.FirstOrDefault() ?? 0);
			user.abilityCharges.Remove(type);
			return Success(user);
		}

		// Each tab ranks what it names: teams by trophies; users by trophies, all of them, those of the user's country
		// (Local, Country) or the user and friends (Friends); today's daily tournament players by their wins in it.
		private JObject Leaderboard(Dictionary<string, string> fields, UserState user)
		{
			var tab = Enum.Parse<WeeklyLeaderboardTab>(fields["leaderboardType"]);
			if (tab == WeeklyLeaderboardTab.Teams)
			{
				return Success(user, new JObject { ["leaderboardData"] = JArray.FromObject(Teams.OrderByDescending(t => t.trophies)) });
			}
			if (tab == WeeklyLeaderboardTab.DailyTournament)
			{
				string tournamentId = DailyTournamentId();
				Func<UserState, JObject> entry = u => JObject.FromObject(new LeaderboardDailyTournamentModel
				{
					userId = u.userId, fbUserId = u.fbUserId, country = u.country, userName = u.userName, picUrl = u.picUrl, teamName = u.team?.name,
					wins = dailyTournamentWins.GetValueOrDefault(u.userId), tournamentId = tournamentId, daysSinceDailyTournamentsStart = dailyTournamentDay
				});
				var players = Users.Where(u => dailyTournamentWins.ContainsKey(u.userId)).OrderByDescending(u => dailyTournamentWins[u.userId]);
				return Success(user, new JObject { ["leaderboardData"] = new JArray(players.Select(entry)), ["userEntry"] = entry(user), ["tournamentModelId"] = tournamentId });
			}
			IEnumerable<UserState> ranked = Users;
			if (tab == WeeklyLeaderboardTab.Local || tab == WeeklyLeaderboardTab.Country)
			{
				ranked = Users.Where(u => u.country == user.country);
			}
			else if (tab == WeeklyLeaderboardTab.Friends)
			{
				ranked = Users.Where(u => u == user || user.friendsData.Any(f => f.userId == u.userId));
			}
			var entries = JArray.FromObject(ranked.OrderByDescending(u => u.trophies).Select((u, i) => new LeaderboardEntryModel
			{
				entryId = u.userId, userId = u.userId, userName = u.userName, fbUserId = u.fbUserId, country = u.country,
				picUrl = u.picUrl, trophiesEarned = u.trophies, teamName = u.team?.name, rank = i + 1
			}));
			return Success(user, new JObject { ["leaderboardData"] = entries });
		}

		// Today's daily tournament; a new day starts its wins afresh.
		private string DailyTournamentId()
		{
			int day = (Now - general.dailyTournamentSequenceStartTime) / 86400;
			if (day != dailyTournamentDay)
			{
				dailyTournamentWins.Clear();
				dailyTournamentDay = day;
			}
			return general.dailyTournamentSequence[day % general.dailyTournamentSequence.Count];
		}

		// The opponent comes first in the user's recent opponents.
		private void MetRecently(UserState user, UserState opponent)
		{
			List<string> recent = recentOpponents.GetValueOrDefault(user.userId) ?? (recentOpponents[user.userId] = new List<string>());
			recent.Remove(opponent.userId);
			recent.Insert(0, opponent.userId);
		}

		// The users of the list, as the booster challenge lists them.
		private JArray Challengers(List<string> userIds)
		{
			return JArray.FromObject((userIds ?? new List<string>()).Select(id => Users.First(u => u.userId == id)).Select(u => new { u.userId, u.fbUserId, u.userName, u.picUrl }));
		}

		// The first outfit of the daily sequence that the user lacks becomes owned: the stars it needs are used up,
		// the missing ones paid for in coins.
		private JObject ClaimDailyOutfit(Dictionary<string, string> fields, UserState user)
		{
			SkinModel outfit = general.skins.First(s => s.id == general.dailyOutfitSequence.First(id => !user.purchasedSkins.Contains(id)));
			int stars = Math.Min(user.dailyOutfitStars, outfit.starsNeeded);
			int price = (outfit.starsNeeded - stars) * general.dailyOutfitPricePerStar;
			if (user.coinBalance < price)
			{
				return Failure("not_enough_coins");
			}
			user.coinBalance -= price;
			user.dailyOutfitStars -= stars;
			user.purchasedSkins.Add(outfit.id);
			user.dailyOutfitProgress.claimed = true;
			return Success(user);
		}

		// A completed mission's prizes: coins, and stars towards the daily outfit.
		private JObject ClaimMission(UserState user, DailyMissionModel mission)
		{
			if (mission == null || mission.isClaimed || mission.progress < mission.target)
			{
				return Failure("mission_not_complete");
			}
			mission.isClaimed = true;
			user.coinBalance += mission.coinsPrize;
			user.dailyOutfitStars += mission.starsPrize;
			return Success(user);
		}

		// Ends the free booster's cooldown for the price left of it (as PopupRefillFreeItem prices it).
		private JObject BuyBoosterRefillNow(Dictionary<string, string> fields, UserState user)
		{
			var type = Enum.Parse<SpecialAbilityType>(fields["boosterType"]);
			FreeItemData data = general.freeBoostersData[type];
			float left = (float)(user.freeBoosterTimes.GetValueOrDefault(type) - Now) / Math.Max(1, data.cooldown);
			int price = Math.Max(data.minCoinPrice, (int)Math.Ceiling(data.coinPrice * Math.Clamp(left, 0f, 1f)));
			if (user.coinBalance < price)
			{
				return Failure("not_enough_coins");
			}
			user.coinBalance -= price;
			user.freeBoosterTimes.Remove(type);
			return Success(user);
		}

		// The reward of a video watched: coins, a spin, hours off the daily coins' wait, or minutes off a free booster's cooldown.
		private JObject RewardedVideoWatched(Dictionary<string, string> fields, UserState user)
		{
			switch (fields["rewardType"])
			{
				case "Coins":
					user.coinBalance += general.rvCoinReward;
					break;
				case "spin":
					user.spinBalance++;
					break;
				case "DropSkip":
					user.nextDailyCoinsTime -= general.adsDailyBoosterSkipAmount * 3600;
					user.stats.dailyBoosterSkipCount++;
					break;
				case "FreeBoosterTimeDecrease":
					if (user.nextBoostersRVWatchedResetTime <= Now)
					{
						user.boosterRVWatchedCounter = 0;
						user.nextBoostersRVWatchedResetTime = Now + 86400;
					}
					user.boosterRVWatchedCounter++;
					var type = Enum.Parse<SpecialAbilityType>(fields["boosterType"]);
					user.freeBoosterTimes[type] = user.freeBoosterTimes.GetValueOrDefault(type) - general.boosterRVTimeDecrease;
					break;
			}
			return Success(user);
		}

		private static FriendUserState Friend(UserState user)
		{
			return new FriendUserState { userId = user.userId, userName = user.userName, fbUserId = user.fbUserId, picUrl = user.picUrl, country = user.country, skinId = user.skinId, trophies = user.trophies };
		}

		private JObject BecomeFriends(Dictionary<string, string> fields, UserState user)
		{
			UserState friend = Users.First(u => u.userId == fields["friendUserId"]);
			if (friend != user && user.friendsData.All(f => f.userId != friend.userId))
			{
				user.friendsData.Add(Friend(friend));
				friend.friendsData.Add(Friend(user));
			}
			return Success(user);
		}

		// The Facebook stand-in's access tokens begin with the user's Facebook id ("<id>:<secret>"); the first
		// connection earns the configured reward.
		private JObject FacebookConnect(Dictionary<string, string> fields, UserState user)
		{
			if (string.IsNullOrEmpty(user.fbUserId))
			{
				user.coinBalance += general.fbConnectCoinReward;
			}
			user.fbUserId = fields["fbAccessToken"].Split(':')[0];
			return Success(user);
		}

		private TeamEntryModel TeamEntry(UserState user, Dictionary<string, string> fields)
		{
			return user.team.teamEntries.First(e => e.teamEntryId == fields["teamEntryId"]);
		}

		// A member may ask the team for up to three of the boosters they hold (the request popup's three card slots).
		private void EnterTeam(UserState user, TeamModel team, int role)
		{
			user.teamEntry = new TeamEntryModel { teamEntryId = NewId(), userId = user.userId, teamId = team.teamId, role = role, userName = user.userName, trophies = user.trophies, fbUserId = user.fbUserId, itemsToRequest = user.abilityCharges.Keys.Take(3).Select(type => new PrizeData { prizeType = PrizeType.Booster, boosterType = type }).ToList() };
			team.teamEntries.Add(user.teamEntry);
			team.memberCount = team.teamEntries.Count;
			team.trophies += user.trophies;
			user.team = team;
		}

		private void LeaveTeam(UserState user)
		{
			user.team.teamEntries.Remove(user.teamEntry);
			user.team.memberCount = user.team.teamEntries.Count;
			user.team.trophies -= user.trophies;
			user.team = null;
			user.teamEntry = null;
		}

		// The member leaves the team and is told so on their home screen.
		private JObject Kick(Dictionary<string, string> fields, UserState user)
		{
			UserState member = Users.First(x => x.teamEntry != null && x.teamEntry.teamEntryId == fields["teamEntryId"]);
			LeaveTeam(member);
			member.pendingServerMessages.Add(new PendingRemovedFromTeamMessage { id = NewId() });
			return Success(user);
		}

		private JObject CreateTeam(Dictionary<string, string> fields, UserState user)
		{
			if (user.coinBalance < general.createTeamPrice)
			{
				return Failure("not_enough_coins");
			}
			user.coinBalance -= general.createTeamPrice;
			var team = new TeamModel { teamId = NewId(), teamEntries = new List<TeamEntryModel>(), chestStarsPerLevel = new List<int>() };
			team.messagesChannel = "teams/" + team.teamId + "/messages"; // the team chat's realtime database path
			Teams.Add(team);
			EnterTeam(user, team, 2);
			return AlterTeamAttrs(fields, user);
		}

		private JObject AlterTeamAttrs(Dictionary<string, string> fields, UserState user)
		{
			TeamModel team = user.team;
			team.name = fields["name"];
			team.description = fields["description"];
			team.icon = fields["icon"];
			team.trophiesRequired = int.Parse(fields["trophiesRequired"]);
			team.isOpen = bool.Parse(fields["isOpen"]);
			if (fields.ContainsKey("password"))
			{
				teamPasswords[team.teamId] = fields["password"];
			}
			return Success(user);
		}

		// An open team, or a closed one with its password or an invite code it gave.
		private JObject JoinTeam(Dictionary<string, string> fields, UserState user)
		{
			TeamModel team = Teams.First(t => t.teamId == fields["teamId"]);
			bool invited = fields.ContainsKey("inviteCode") && inviteCodes.GetValueOrDefault(fields["inviteCode"]) == team.teamId;
			if (!team.isOpen && !invited && teamPasswords.GetValueOrDefault(team.teamId) != fields.GetValueOrDefault("password"))
			{
				return Failure("wrong_password");
			}
			if (user.trophies < team.trophiesRequired)
			{
				return Failure("not_enough_trophies");
			}
			if (user.team != null)
			{
				LeaveTeam(user);
			}
			EnterTeam(user, team, 0);
			user.coinBalance += general.teamJoinCoinReward;
			return Success(user);
		}

		private JObject TeamRequest(Dictionary<string, string> fields, UserState user)
		{
			user.teamEntry.teamRequest = new TeamRequestModel
			{
				teamRequestId = NewId(), helpedTeamEntryIds = new List<string>(), target = general.maxHelpsPerDay,
				itemType = Enum.Parse<PrizeType>(fields["itemType"]), itemName = fields["itemName"], requestedTime = Now
			};
			PostRequest(user);
			return Success(user);
		}

		// The request as a message in the team chat (the realtime database's team channel), keyed by its id.
		private static void PostRequest(UserState user)
		{
			TeamRequestModel request = user.teamEntry.teamRequest;
			FirebaseDatabase.DefaultInstance.GetReference(user.team.messagesChannel).Child(request.teamRequestId).SetValueAsync(new Dictionary<string, object>
			{
				["messageType"] = "RequestMessage", ["teamEntryId"] = user.teamEntry.teamEntryId, ["userId"] = user.userId, ["userName"] = user.userName,
				["itemName"] = request.itemName, ["current"] = request.current, ["target"] = request.target,
				["timestamp"] = request.requestedTime, ["timestampDesc"] = -request.requestedTime
			});
		}

		// Counts the help on the teammate's request and pays the helper.
		private JObject GiveHelp(Dictionary<string, string> fields, UserState user)
		{
			TeamEntryModel entry = TeamEntry(user, fields);
			TeamRequestModel request = entry.teamRequest;
			request.current++;
			PostRequest(Users.First(x => x.teamEntry == entry));
			request.helpedTeamEntryIds.Add(user.teamEntry.teamEntryId);
			user.teamEntry.totalHelpsGiven++;
			user.teamEntry.helpsGivenToday++;
			user.coinBalance += general.coinsPerHelp;
			return Success(user);
		}

		// The helps gathered on the user's request become that many boosters (or coins).
		private JObject ClaimTeamRequest(Dictionary<string, string> fields, UserState user)
		{
			TeamRequestModel request = user.teamEntry.teamRequest;
			for (int i = 0; i < request.current; i++)
			{
				AddPrize(user, request.itemType == PrizeType.SpecialAbility
					? new PrizeData { prizeType = PrizeType.Booster, boosterType = Enum.Parse<SpecialAbilityType>(request.itemName) }
					: new PrizeData { prizeType = request.itemType, coinAmount = general.coinsPerHelp });
			}
			request.claimed = true;
			return Success(user);
		}
	}
}
