// Stand-in for the game's Photon server plugin, its tournaments. A tournament's room (named by the tournament's id in
// the configuration) enrolls the client's user and, as no live player comes, bots: the configuration's
// tournamentMaxInitialBots at once, then one each tournamentPhaseEnrollmentIntervalBase seconds until the bracket is
// full. The tournament then starts (tournamentStartDelay) and plays its bracket round by round: the user's match is a
// game against its bot in a room of its own (GameServer, the room named by the match's GameId), the bots' matches are
// decided by lot when the user's ends (or, with the user out, after tournamentMatchStartDelay), and the next round
// starts tournamentMatchStartDelay after. The state goes to the client in the tournament room (EV_TOURNAMENT_EVENT) on
// each change and when it comes in; when the final is over the tournament ends, and the meta server gives its winner
// the prize (game/tournament_end).
using System.Collections.Generic;
using System.Linq;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class TournamentServer : GameServer
	{
		const byte EV_TOURNAMENT_EVENT = 13;

		// the tournaments under way, by room name
		static readonly Dictionary<string, TournamentServer> tournaments = new Dictionary<string, TournamentServer>();
		static int instances;

		readonly TournamentEventModel tournamentEvent;
		readonly TournamentStateModel state;
		readonly string userId;
		readonly int instance = ++instances;
		// when the next enrollment, start or round is due (Time.realtimeSinceStartup); 0: none
		float nextStep;

		// A tournament's room, or the game room of a round's match of a tournament under way.
		internal static GameServer Open(LoadBalancingClient client, Room room)
		{
			TournamentEventModel tournamentEvent = config.general.tournaments.FirstOrDefault(t => t.id == room.Name);
			if (tournamentEvent != null)
			{
				return tournaments[room.Name] = new TournamentServer(client, room, tournamentEvent);
			}
			foreach (TournamentServer tournament in tournaments.Values)
			{
				TournamentMatchModel match = tournament.state.Matches.FirstOrDefault(m => m.GameId == room.Name);
				if (match != null)
				{
					return tournament.OpenGame(room, match);
				}
			}
			return null;
		}

		TournamentServer(LoadBalancingClient client, Room room, TournamentEventModel tournamentEvent) : base(client, room)
		{
			this.tournamentEvent = tournamentEvent;
			UserState user = Meta("game/match_start", new Dictionary<string, string> { ["userId"] = (string)client.LocalPlayer.CustomProperties["userId"] })["userState"].ToObject<UserState>();
			userId = user.userId;
			state = new TournamentStateModel
			{
				TournamentID = room.Name, EventID = tournamentEvent.id, Status = TournamentStatus.Enrolling,
				Players = new List<TournamentPlayerModel>(), Matches = Bracket(tournamentEvent.size)
			};
			Enroll(new TournamentPlayerModel { UserId = user.userId, Name = user.userName, FbUserId = user.fbUserId, AbilityType = (SpecialAbilityType)(int)client.LocalPlayer.CustomProperties["ability"] });
			for (int i = 0; i < config.general.tournamentMaxInitialBots && state.Players.Count < tournamentEvent.size; i++)
			{
				EnrollBot();
			}
			NextEnrollment();
			SendState();
		}

		// The matches of a bracket for the number of players, the final first: the final's id is "m", the two matches
		// whose winners meet in match X are X0 and X1 (a match's round is told by its id's length).
		static List<TournamentMatchModel> Bracket(int size)
		{
			var matches = new List<TournamentMatchModel>();
			var round = new List<string> { "m" };
			while (round.Count <= size / 2)
			{
				foreach (string id in round)
				{
					matches.Add(new TournamentMatchModel
					{
						Id = id, ChildMatchId = id.Length > 1 ? id.Substring(0, id.Length - 1) : null, Status = TournamentMatchStatus.WaitingForPlayers,
						UserIds = new List<string>(), Scores = new List<int> { 0, 0 }, TimeBank = new List<int>(), IsLeaf = round.Count == size / 2
					});
				}
				round = round.SelectMany(id => new[] { id + "0", id + "1" }).ToList();
			}
			return matches;
		}

		void Enroll(TournamentPlayerModel player)
		{
			state.Players.Add(player);
			state.Matches.Where(m => m.IsLeaf).ElementAt((state.Players.Count - 1) / 2).UserIds.Add(player.UserId);
		}

		// A bot enrolls (and enters the room): a name and a booster of the configuration's.
		void EnrollBot()
		{
			var bot = new TournamentPlayerModel { UserId = "bot-" + instance + "-" + state.Players.Count, Name = BotSkin().name, AbilityType = BotBooster() };
			room.AddPlayer(new Player(bot.Name, -1, false) { UserId = bot.UserId });
			Enroll(bot);
		}

		// The next bot comes after the enrollment interval; a full bracket starts at once.
		void NextEnrollment()
		{
			Next(state.Players.Count < tournamentEvent.size ? config.general.tournamentPhaseEnrollmentIntervalBase : 0);
		}

		void Next(float seconds)
		{
			nextStep = Time.realtimeSinceStartup + seconds;
		}

		// The matches of the round under way (or about to start): the deepest round with matches still to play.
		List<TournamentMatchModel> Round()
		{
			List<TournamentMatchModel> open = state.Matches.Where(m => m.Status != TournamentMatchStatus.Finished).ToList();
			return open.Where(m => m.Id.Length == open.Max(o => o.Id.Length)).ToList();
		}

		// Called on each client service in the tournament's room: enrollment, start and rounds as they come due.
		internal override void Update()
		{
			if (nextStep == 0 || Time.realtimeSinceStartup < nextStep)
			{
				return;
			}
			nextStep = 0;
			if (state.Status == TournamentStatus.Enrolling && state.Players.Count < tournamentEvent.size)
			{
				EnrollBot();
				NextEnrollment();
			}
			else if (state.Status == TournamentStatus.Enrolling)
			{
				state.Status = TournamentStatus.STARTING;
				Next(config.general.tournamentStartDelay / 1000f);
			}
			else if (Round().Any(m => m.Status == TournamentMatchStatus.Playing))
			{
				EndRound();
			}
			else
			{
				StartRound();
			}
			SendState();
		}

		// The round's matches start: the user's waits for the user in its game room, the bots' are played.
		void StartRound()
		{
			state.Status = TournamentStatus.IN_PROGRESS;
			bool userPlays = false;
			foreach (TournamentMatchModel match in Round())
			{
				if (match.UserIds.Contains(userId))
				{
					userPlays = true;
					match.Status = TournamentMatchStatus.STARTING;
					match.GameId = state.TournamentID + "-" + instance + "-" + match.Id;
					match.StartTime = client.loadBalancingPeer.ServerTimeInMilliSeconds;
				}
				else
				{
					match.Status = TournamentMatchStatus.Playing;
				}
			}
			if (!userPlays)
			{
				Next(config.general.tournamentMatchStartDelay / 1000f);
			}
		}

		// The user's match: a game against its bot, seated at once.
		GameServer OpenGame(Room gameRoom, TournamentMatchModel match)
		{
			TournamentPlayerModel opponent = state.Players.First(p => match.UserIds.Contains(p.UserId) && p.UserId != userId);
			var game = new GameServer(client, gameRoom, MatchType.Tournament, tournamentEvent.rulesId,
				new UserState { userId = opponent.UserId, userName = opponent.Name, skinId = config.general.skins.First(s => s.name == opponent.Name).id });
			game.gameData.Players[1].AbilityType = opponent.AbilityType;
			game.seatTime = Time.realtimeSinceStartup;
			game.roundEnded = (logic, won) =>
			{
				int user = match.UserIds.IndexOf(userId);
				match.Scores[user] = logic.Players[0].Score;
				match.Scores[1 - user] = logic.Players[1].Score;
				Finish(match, won ? userId : opponent.UserId);
				EndRound();
			};
			match.Status = TournamentMatchStatus.Playing;
			return game;
		}

		// The round's bots' matches are decided by lot; the next round comes after a while, or the tournament ends.
		void EndRound()
		{
			foreach (TournamentMatchModel match in Round().Where(m => m.Status == TournamentMatchStatus.Playing && !m.UserIds.Contains(userId)))
			{
				match.Scores = new List<int> { random.Next(100, 400), random.Next(100, 400) };
				Finish(match, match.UserIds[match.Scores[0] >= match.Scores[1] ? 0 : 1]);
			}
			TournamentMatchModel final = state.Matches.First(m => m.ChildMatchId == null);
			if (final.Status != TournamentMatchStatus.Finished)
			{
				Next(config.general.tournamentMatchStartDelay / 1000f);
				return;
			}
			state.Status = TournamentStatus.LIMBO;
			if (final.WinnerUserId == userId)
			{
				Meta("game/tournament_end", new Dictionary<string, string> { ["userId"] = userId, ["tournamentId"] = tournamentEvent.id, ["tournamentInstanceId"] = state.TournamentID });
			}
		}

		void Finish(TournamentMatchModel match, string winner)
		{
			match.Status = TournamentMatchStatus.Finished;
			match.WinnerUserId = winner;
			state.Matches.FirstOrDefault(m => m.Id == match.ChildMatchId)?.UserIds.Add(winner);
		}

		internal override void OnEvent(byte eventCode, string content)
		{
		}

		// The client back in the tournament's room: its state.
		internal override void OnJoin()
		{
			SendState();
		}

		// The client leaves the room (for a round's game, or for good): an ended tournament closes with the bots.
		internal override void OnLeave()
		{
			if (state.Status == TournamentStatus.LIMBO)
			{
				room.Players.Clear();
				tournaments.Remove(room.Name);
			}
		}

		void SendState()
		{
			if (client.CurrentRoom == room)
			{
				client.Receive(EV_TOURNAMENT_EVENT, new JObject { ["type"] = (int)TournamentEventType.UPDATE_TOURNAMENT_STATE, ["state"] = JObject.FromObject(state) }.ToString(), -1);
			}
		}
	}
}
