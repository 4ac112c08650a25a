using System;
using System.Collections.Generic;
using System.IO;
using Match3Engine;
using Match3Engine.AI;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json;

namespace Match3Engine.Example
{
	/// <summary>
	/// A match between two bots: dotnet run --project 002_Match3Engine/Example -- &lt;arenaId&gt; &lt;seed&gt; [analyzer1] [analyzer2]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			AnalyzerType[] analyzers = { AnalyzerType.Advanced, AnalyzerType.MCTS };
			int seed = 0;
			if (args.Length < 2 || !int.TryParse(args[1], out seed)
				|| args.Length > 2 && !Enum.TryParse(args[2], true, out analyzers[0]) || args.Length > 3 && !Enum.TryParse(args[3], true, out analyzers[1]))
			{
				Console.WriteLine("usage: <arenaId> <seed> [analyzer1] [analyzer2]   (analyzers: Null, Control, Advanced, MCTS, Ranked)");
				return 1;
			}
			ConfigurationsModel config = JsonConvert.DeserializeObject<ConfigurationsModel>(
				File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json")));
			GameLogic.Init(config.logic);
			AIAnalyzer.Init(config.ai);
			ArenaItemConfig arena = config.general.GetArenaConfigById(args[0]);
			if (arena == null)
			{
				Console.WriteLine("unknown arena " + args[0] + "; arenas: " + string.Join(", ", Array.ConvertAll(config.general.arenas, a => a.id)));
				return 1;
			}
			GameLogic logic = new GameLogic(seed);
			logic.PrepareGame(arena, true);
			var players = new List<PlayerControl>
			{
				new BotControl(new PlayerModel(0, "Blue", SurfaceType.Blue, SlotColor.Blue, SpecialAbilityType.SmallBoom)),
				new BotControl(new PlayerModel(1, "Red", SurfaceType.Red, SlotColor.Red, SpecialAbilityType.Magic))
			};
			logic.PreparePlayers(players);
			for (int i = 0; i < players.Count; i++)
			{
				((BotControl)players[i]).Connect(analyzers[i]);
			}
			Console.WriteLine("Arena {0} ({1}), seed {2}: Blue {3} with {4} vs Red {5} with {6}", arena.id, arena.GetBoardModelName(), args[1],
				analyzers[0], players[0].ability.Type, analyzers[1], players[1].ability.Type);

			int winner = BotMatch.Play(logic, Console.WriteLine);
			Console.WriteLine("Final score: Blue {0} : Red {1} (rounds {2}:{3}) - {4}", players[0].Score, players[1].Score,
				players[0].RoundsWon, players[1].RoundsWon, winner < 0 ? "unfinished" : "winner: " + players[winner].Name);
			return winner < 0 ? 2 : 0;
		}
	}
}
