// Stand-in for the game's Photon server plugin (the game server that runs matchmaking rooms and games). No live
// player ever joins, so once the arena's searchTimeout has passed in a room the client opened for a match, it seats a
// bot (name and skin from the configuration's skins, a player of the meta server's), tells the client the room is ready (network/PhotonNetworkManager's
// events, JSON content) and, when the client asks to sync, that the game is ready. It keeps its own game on the room's
// seed: the client's moves arrive as events and are played on it; the bot's turns are chosen by the engine's AIAnalyzer
// and sent as the remote player's moves, each with the game state before it; the human's turn times up on its clock.
// At the game's end (or when the client leaves mid-game or during the match's opening) the result goes to the meta
// server stand-in (the "serverAddress" setting, game/match_end) and its rewards to the client. The configuration is
// the shipped data/configurations.json; the user's state comes from the meta server (game/match_start).
// A challenge (a hidden room of the challenges lobby) is answered as the challenged player would: accepted a moment
// later, and the bot plays in their stead once the challenger is back in the room. After a game the bot agrees to a
// rematch: the booster the client then picks starts a new game in the room. A client back in the room mid-game (after
// a reconnect) asks to sync: the answer is the server's game, to check against or, on error, to rebuild from.
// Tournament rooms and their rounds' games are TournamentServer's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Match3Engine;
using Match3Engine.AI;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using MatchType = Match3Engine.Data.MatchType;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class GameServer
	{
		// the client's event codes (PhotonNetworkManager)
		const byte EV_ROOM_READY = 2, EV_GAME_READY = 3, EV_GAME_END = 4, EV_TIMEUP = 5, EV_VERIFY = 6, EV_TURN_READY = 7, EV_CHALLENGE = 11, EV_BUNDLE = 20,
			EV_USE_POWERUP = 21, EV_ACTIVATE_ABILITY = 22, EV_ACTIVATE_BOARD_ABILITY = 23, EV_DEACTIVATE_ABILITY = 24,
			EV_REMATCH = 26, EV_TURN_CLIENT_READY = 40, EV_TIMEUP_ACK = 41, EV_SYNC_REQUEST = 42, EV_ABILITY_SELECT = 43, EV_CLOSE_ROOM = 44;
		// seconds a challenged player takes to accept
		const float ChallengeAnswerTime = 2f;

		internal static readonly ConfigurationsModel config = JsonConvert.DeserializeObject<ConfigurationsModel>(
			File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json")));
		internal static readonly System.Random random = new System.Random();

		protected readonly LoadBalancingClient client;
		protected readonly Room room;
		internal readonly Match3GameData gameData = new Match3GameData();
		readonly Queue<Action> pending = new Queue<Action>();
		internal float seatTime;
		// a round's game of a tournament: the game and whether the user won go to it
		internal Action<GameLogic, bool> roundEnded;
		Player bot;
		GameLogic logic;
		PlayerControl human;
		PlayerControl botPlayer;
		AIAnalyzer analyzer;
		string turnStartHash;
		int timeupTurns = -1;
		// the game went to the client to rebuild from: further requests for it wait for the client's next move
		bool rebuildSent;

		// A room the client opened in the matchmaking lobby for a match against whoever comes: nobody does, so after
		// the user's arena's searchTimeout a bot is seated. Other rooms get no game server here.
		internal static GameServer Open(LoadBalancingClient client, Room room, TypedLobby lobby)
		{
			object matchType = room.CustomProperties["matchType"];
			if (lobby == TypedLobby.TournamentsLobby)
			{
				return TournamentServer.Open(client, room);
			}
			if (lobby == TypedLobby.ChallengesLobby && matchType != null && (MatchType)(int)matchType == MatchType.Challenge)
			{
				UserState challenged = Meta("game/match_start", new Dictionary<string, string> { ["userId"] = room.ExpectedUsers[0] })["userState"].ToObject<UserState>();
				var challenge = new GameServer(client, room, MatchType.Challenge, null, challenged);
				challenge.seatTime = Time.realtimeSinceStartup + ChallengeAnswerTime;
				return challenge;
			}
			if (lobby != TypedLobby.MatchMakingLobby || matchType == null || (MatchType)(int)matchType != MatchType.Pve && (MatchType)(int)matchType != MatchType.DailyMode)
			{
				return null;
			}
			var server = new GameServer(client, room, (MatchType)(int)matchType, (string)room.CustomProperties["mode"]);
			server.seatTime = Time.realtimeSinceStartup + config.general.trophiesForArena[server.gameData.Players[0].UserState.currentArenaIndex].searchTimeout / 1000f;
			return server;
		}

		protected GameServer(LoadBalancingClient client, Room room)
		{
			this.client = client;
			this.room = room;
		}

		// The game of a room between the client's user and a bot (in the place of the given player, if any), on the
		// arena of the game mode (by default the user's arena), with a new seed.
		public GameServer(LoadBalancingClient client, Room room, MatchType matchType, string modeId, UserState opponent = null) : this(client, room)
		{
			Player user = client.LocalPlayer;
			UserState userState = Meta("game/match_start", new Dictionary<string, string> { ["userId"] = (string)user.CustomProperties["userId"] })["userState"].ToObject<UserState>();
			SkinModel skin = BotSkin();
			modeId = modeId ?? config.general.trophiesForArena[userState.currentArenaIndex].gameModeId;
			gameData.MatchType = matchType;
			gameData.Seed = random.Next();
			gameData.ShowSettings = config.general.GetArenaConfigById(config.general.trophiesForArena.FirstOrDefault(t => t.gameModeId == modeId)?.arenaId ?? modeId);
			gameData.AddPlayer(userState, (SpecialAbilityType)(int)user.CustomProperties["ability"], null);
			// the bot plays as a player of the meta server's (one a skin), met again on its leaderboards
			opponent = opponent ?? Meta("game/bot", new Dictionary<string, string>
			{
				["userId"] = userState.userId, ["botId"] = "bot-" + skin.id, ["botName"] = skin.name, ["skinId"] = skin.id
			})["userState"].ToObject<UserState>();
			gameData.AddPlayer(opponent, BotBooster(), null);
		}

		// A bot looks like one of the configuration's skins (and is named after it).
		internal static SkinModel BotSkin()
		{
			return config.general.skins[random.Next(config.general.skins.Count)];
		}

		// A bot plays with one of the boosters in use.
		internal static SpecialAbilityType BotBooster()
		{
			SpecialAbilityModel[] boosters = config.logic.specialAbilities.abilities.Where(a => a.IsUsed).ToArray();
			return boosters[random.Next(boosters.Length)].ToType();
		}

		// Seats the bot and tells the client the room is ready (a challenge: that it is accepted; the room stays open
		// for the challenger's return).
		public void SeatBot()
		{
			UserState opponent = gameData.Players[1].UserState;
			bot = new Player(opponent.userName, -1, false) { UserId = opponent.userId };
			room.AddPlayer(bot);
			client.Receive(EventCode.Join, null, bot.ActorNumber);
			if (gameData.MatchType == MatchType.Challenge)
			{
				Send(EV_CHALLENGE, new JObject
				{
					["state"] = (int)ChallengeState.Accepted, ["friendId"] = opponent.userId, ["friendName"] = opponent.userName, ["friendFbId"] = opponent.fbUserId, ["roomName"] = room.Name
				});
				return;
			}
			room.IsOpen = false;
			Send(EV_ROOM_READY, gameData);
		}

		// The client (back) in the room: the challenger's return starts the challenge with the booster picked.
		internal virtual void OnJoin()
		{
			if (gameData.MatchType == MatchType.Challenge && bot != null && logic == null)
			{
				gameData.Players[0].AbilityType = (SpecialAbilityType)(int)client.LocalPlayer.CustomProperties["ability"];
				room.IsOpen = false;
				Send(EV_ROOM_READY, gameData);
			}
		}

		// Called on each client service: seats the bot when its time has come; the human's turn times up.
		internal virtual void Update()
		{
			if (bot == null && seatTime > 0 && Time.realtimeSinceStartup >= seatTime)
			{
				SeatBot();
			}
			if (logic != null && logic.IsActive && logic.CurrentPlayer == human && pending.Count == 0 && logic.RemainingTime == 0 && timeupTurns != logic.Turns)
			{
				timeupTurns = logic.Turns;
				Send(EV_TIMEUP, new NetworkActionTimeup { shouldAck = false, turnsLeft = logic.Turns });
			}
		}

		// An event the client raised in the room.
		internal virtual void OnEvent(byte eventCode, string content)
		{
			rebuildSent &= eventCode == EV_SYNC_REQUEST;
			if (eventCode == EV_SYNC_REQUEST && logic == null && bot != null)
			{
				StartGame();
			}
			else if (eventCode == EV_SYNC_REQUEST && logic != null && logic.IsActive)
			{
				gameData.CrashRecoveryGameModel = logic.ToModel();
				if (JsonConvert.DeserializeObject<NetworkActionSyncRequestModel>(content).isError)
				{
					if (!rebuildSent)
					{
						Send(EV_ROOM_READY, gameData);
					}
					rebuildSent = true;
				}
				else
				{
					Send(EV_VERIFY, new NetworkActionVerifyModel { gameStateHash = GameData.GetGameStateString(logic), matchData = gameData });
				}
				gameData.CrashRecoveryGameModel = null;
			}
			else if (eventCode == EV_REMATCH && logic != null && !logic.IsActive && JsonConvert.DeserializeObject<NetworkActionRematch>(content).decision)
			{
				Send(EV_REMATCH, new NetworkActionRematch { decision = true });
			}
			else if (eventCode == EV_ABILITY_SELECT && logic != null && !logic.IsActive)
			{
				// the rematch: a new game in the room
				logic = null;
				pending.Clear();
				timeupTurns = -1;
				gameData.Seed = random.Next();
				gameData.Players[0].AbilityType = JsonConvert.DeserializeObject<NetworkActionRematch>(content).abilityType;
				Send(EV_ROOM_READY, gameData);
				return;
			}
			else if (eventCode == EV_CLOSE_ROOM && logic == null && bot != null)
			{
				// the client closes the room before its game started (during the match's opening): given up all the same
				StartGame();
				GiveUp();
			}
			else if (logic == null || !logic.IsActive)
			{
				return;
			}
			else if (eventCode == EV_TURN_CLIENT_READY)
			{
				Send(EV_TURN_READY, new NetworkActionTurnReady { gameStateHash = turnStartHash });
			}
			else if (eventCode == EV_CLOSE_ROOM)
			{
				GiveUp();
			}
			else if (eventCode == EV_TIMEUP_ACK && logic.CurrentPlayer == human)
			{
				logic.TimeUp();
			}
			else if (eventCode == EV_BUNDLE && human.swapped != null)
			{
				NetworkActionSwapModel swap = JsonConvert.DeserializeObject<NetworkActionBundleModel>(content).bundle[0];
				human.swapped(swap.position1, swap.position2);
			}
			else if (eventCode == EV_USE_POWERUP && human.clicked != null)
			{
				human.clicked(JsonConvert.DeserializeObject<NetworkActionUseAbilityModel>(content).position);
			}
			else if (eventCode == EV_ACTIVATE_ABILITY && human.abilityActivated != null)
			{
				human.abilityActivated();
			}
			else if (eventCode == EV_ACTIVATE_BOARD_ABILITY && human.boardAbilityActivated != null)
			{
				human.boardAbilityActivated(human.GetBoardAbility(JsonConvert.DeserializeObject<NetworkActionActivateBoardAbilityModel>(content).abilityType));
			}
			else if (eventCode == EV_DEACTIVATE_ABILITY && human.abilityDeactivated != null)
			{
				human.abilityDeactivated();
			}
			Play();
		}

		// The client left the room for good (the bot goes too, but from a challenge waiting for its challenger): a game
		// under way is lost by giving up.
		internal virtual void OnLeave()
		{
			if (bot != null && (logic != null || gameData.MatchType != MatchType.Challenge))
			{
				room.Players.Remove(bot.ActorNumber);
			}
			GiveUp();
		}

		// The client closes the room (leaves the game): a game under way is lost by giving up.
		void GiveUp()
		{
			if (logic != null && logic.IsActive)
			{
				logic.onGameEnd -= OnGameEnd;
				logic.SetTechnicalWin(1, true);
				EndGame(GameState.PLAYER_GIVE_UP, false);
			}
		}

		// The players as the client makes them (GameClientSide.MakePlayer), each event's callback called in turn as a
		// view would after its animation; the game is ready with the players' coins.
		void StartGame()
		{
			logic = new GameLogic(gameData.Seed);
			logic.PrepareGame(gameData.ShowSettings);
			var players = gameData.Players.Select((p, i) => new PlayerControl(new PlayerModel(i, p.UserState.userName, SurfaceType.None,
				i == 0 ? SlotColor.Blue : SlotColor.Red, p.AbilityType, p.BoardAbilities, p.UserState.spawnBonus))).ToList();
			human = players[0];
			botPlayer = players[1];
			logic.PreparePlayers(players);
			analyzer = new AIAnalyzer(botPlayer, 1f, logic, AnalyzerType.Control);

			logic.onTurnStart += response =>
			{
				turnStartHash = GameData.GetGameStateString(logic);
				if (response.player == botPlayer)
				{
					Send(EV_TURN_READY, new NetworkActionTurnReady { gameStateHash = turnStartHash });
				}
				pending.Enqueue(response.onDoneCallback);
			};
			logic.onTurnEnd += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerMoveStart += response => { };
			logic.onPlayerAbilityDeactivate += () => { };
			logic.onPlayerMoveEnd += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerSwappedValid += response => pending.Enqueue(response.afterSwapCallback);
			logic.onPlayerSwappedInvalid += response => pending.Enqueue(response.postRollbackCallback);
			logic.onDestroyed += response => pending.Enqueue(response.onDoneCallback);
			logic.onConvertion += response => pending.Enqueue(response.onDoneCallback);
			logic.onCellsConvertion += response => pending.Enqueue(response.onDoneCallback);
			logic.onShuffleBoard += response => pending.Enqueue(response.onDoneCallback);
			logic.onBoardEvent += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerAbilityActivate += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerBoardAbilityActivate += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerAbilityUse += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerBoardAbilityUse += response => pending.Enqueue(response.onDoneCallback);
			logic.onAbilityPassive += response => pending.Enqueue(response.onDoneCallback);
			logic.onAutoMatchPerformed += response => pending.Enqueue(response.onDoneCallback);
			logic.onPostTimeup += response => pending.Enqueue(response.onDoneCallback);
			logic.onGameEnd += OnGameEnd;

			Send(EV_GAME_READY, new NetworkActionGameReady { coinBalances = gameData.Players.Select(p => p.UserState.coinBalance).ToArray(), maxBetAmounts = new int[2] });
			logic.StartGame(true);
		}

		// Runs the game on until it waits for the human; the bot's moves go to the client as the remote player's.
		void Play()
		{
			while (logic.IsActive)
			{
				if (pending.Count > 0)
				{
					pending.Dequeue()?.Invoke();
					continue;
				}
				if (logic.CurrentPlayer != botPlayer)
				{
					return;
				}
				PlayerActionModel action = analyzer.CalculateNextMove(true);
				string hash = GameData.GetGameStateString(logic);
				if (action != null && action.type == PlayerActionType.Swap && botPlayer.swapped != null)
				{
					Send(EV_BUNDLE, new NetworkActionBundleModel { gameStateHash = hash, bundle = new List<NetworkActionSwapModel> { new NetworkActionSwapModel { position1 = action.a, position2 = action.b } } });
					botPlayer.swapped(action.a, action.b);
				}
				else if (action != null && action.type == PlayerActionType.AbilityActivate && botPlayer.abilityActivated != null)
				{
					Send(EV_ACTIVATE_ABILITY, new NetworkActionActivateAbilityModel { gameStateHash = hash, abilityType = botPlayer.ability.Type });
					botPlayer.abilityActivated();
				}
				else if (action != null && action.type == PlayerActionType.AbilityUse && botPlayer.clicked != null)
				{
					Send(EV_USE_POWERUP, new NetworkActionUseAbilityModel { gameStateHash = hash, position = action.a });
					botPlayer.clicked(action.a);
				}
				else
				{
					Debug.LogWarning("GameServer: the bot has no move");
					return;
				}
			}
		}

		void OnGameEnd()
		{
			EndGame(logic.CurrentGameState, logic.CurrentGameState == GameState.Player1Win || logic.CurrentGameState == GameState.Player1TechnicalWin || logic.CurrentGameState == GameState.Player1ConcedeWin);
		}

		// The result goes to the meta server, with the winner's stars: one, two at half as much again as the loser's score,
		// three at double; its rewards, to the client.
		void EndGame(GameState resultState, bool won)
		{
			roundEnded?.Invoke(logic, won);
			JObject rewards = Meta("game/match_end", new Dictionary<string, string>
			{
				["userId"] = gameData.Players[0].UserState.userId,
				["opponentId"] = gameData.Players[1].UserState.userId,
				["matchType"] = gameData.MatchType.ToString(),
				["won"] = won.ToString(),
				["stars"] = (won ? Math.Min(3, 1 + 2 * (human.Score - botPlayer.Score) / Math.Max(1, botPlayer.Score)) : 0).ToString()
			})["data"].ToObject<JObject>();
			var result = rewards.ToObject<GameResultModel>();
			result.resultState = resultState;
			result.opponentNewTrophies = gameData.Players[1].UserState.trophies;
			Send(EV_GAME_END, result);
		}

		void Send(byte eventCode, object content)
		{
			client.Receive(eventCode, JsonConvert.SerializeObject(content), bot.ActorNumber);
		}

		// A request of the game server to the meta server: the answer's JSON.
		internal static JObject Meta(string endPoint, Dictionary<string, string> fields)
		{
			using (var http = new HttpClient())
			using (HttpResponseMessage response = http.Send(new HttpRequestMessage(HttpMethod.Post, PlayerPrefs.GetString("serverAddress") + endPoint) { Content = new FormUrlEncodedContent(fields) }))
			{
				return JObject.Parse(new StreamReader(response.Content.ReadAsStream()).ReadToEnd());
			}
		}
	}
}
