using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using Newtonsoft.Json;

namespace Tests.Engine
{
	/// <summary>A player the test drives by hand, like the client's controls do.</summary>
	public class TestPlayer : PlayerControl
	{
		public TestPlayer(int index, SpecialAbilityType ability)
			: base(new PlayerModel(index, "P" + index, SurfaceType.None, index == 0 ? SlotColor.Blue : SlotColor.Red, ability,
				new Dictionary<BoardAbilityType, int> { { BoardAbilityType.Hammer, 1 }, { BoardAbilityType.Shuffler, 1 }, { BoardAbilityType.Teleport, 1 } }))
		{ }
	}

	/// <summary>
	/// Loads the shipped configuration and runs matches the way the client does: every response callback is
	/// answered at once, and the test acts whenever a player's move starts.
	/// </summary>
	public abstract class EngineTestBase
	{
		public static readonly ConfigurationsModel Config = JsonConvert.DeserializeObject<ConfigurationsModel>(
			File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json")));

		protected GameLogic logic;
		protected TestPlayer[] players;
		protected bool gameEnded;
		protected int moveStarts;
		protected readonly List<string> events = new List<string>();
		protected readonly List<DestructionResponse> destructions = new List<DestructionResponse>();

		protected GameLogic Start(string arenaId = "classic", int seed = 7, SpecialAbilityType ability = SpecialAbilityType.SmallBoom, Action<MatchRulesModel> rules = null, Action<GameLogic> beforeStart = null)
		{
			GameLogic.Init(Config.logic);
			ArenaItemConfig arena = JsonConvert.DeserializeObject<ArenaItemConfig>(JsonConvert.SerializeObject(Config.general.GetArenaConfigById(arenaId)));
			rules?.Invoke(arena.matchRules);
			logic = new GameLogic(seed);
			logic.PrepareGame(arena);
			players = new[] { new TestPlayer(0, ability), new TestPlayer(1, ability) };
			logic.PreparePlayers(players.Cast<PlayerControl>().ToList());
			beforeStart?.Invoke(logic);
			logic.onTurnStart += r => { events.Add("turnStart"); r.onDoneCallback(); };
			logic.onPlayerMoveStart += r => { events.Add("moveStart"); moveStarts++; };
			logic.onPlayerSwappedValid += r => { events.Add("valid"); r.afterSwapCallback(); };
			logic.onPlayerSwappedInvalid += r => { events.Add("invalid"); r.postRollbackCallback(); };
			logic.onPlayerClickedInvalid += r => events.Add("invalidClick");
			logic.onDestroyed += r => { events.Add("destroyed"); destructions.Add(r); r.onDoneCallback(); };
			logic.onPlayerMoveEnd += r => { events.Add("moveEnd"); r.onDoneCallback(); };
			logic.onTurnEnd += r => { events.Add("turnEnd"); r.onDoneCallback(); };
			logic.onShuffleBoard += r => { events.Add("shuffle"); r.onDoneCallback(); };
			logic.onBoardEvent += r => { events.Add("boardEvent"); r.onDoneCallback(); };
			logic.onConvertion += r => { events.Add("conversion"); r.onDoneCallback?.Invoke(); };
			logic.onCellsConvertion += r => { events.Add("cellsConversion"); r.onDoneCallback?.Invoke(); };
			logic.onPlayerAbilityActivate += r => { events.Add("abilityActivate"); r.onDoneCallback(); };
			logic.onPlayerBoardAbilityActivate += r => { events.Add("boardAbilityActivate"); r.onDoneCallback(); };
			logic.onPlayerAbilityUse += r => { events.Add("abilityUse"); r.onDoneCallback(); };
			logic.onPlayerBoardAbilityUse += r => { events.Add("boardAbilityUse"); r.onDoneCallback(); };
			logic.onPlayerAbilityDeactivate += () => events.Add("abilityDeactivate");
			logic.onAbilityPassive += r => { events.Add("passive"); r.onDoneCallback(); };
			logic.onAutoMatchPerformed += r => { events.Add("autoMatch"); r.onDoneCallback(); };
			logic.onMemoryGameActivate += r => events.Add("memoryGame");
			logic.onGameEnd += () => { events.Add("gameEnd"); gameEnded = true; };
			logic.StartGame();
			return logic;
		}

		protected PlayerControl Current => logic.CurrentPlayer;

		/// <summary>
		/// Lays tiles on the board: rows[y][x] is B(lue), R(ed), G(reen), Y(ellow), P(urple), O(range), W(hite);
		/// any other character keeps a filler of five colours that makes no match and no possible move with its neighbours.
		/// </summary>
		protected void SetBoard(params string[] rows)
		{
			var colors = new Dictionary<char, SlotColor> { { 'B', SlotColor.Blue }, { 'R', SlotColor.Red }, { 'G', SlotColor.Green },
				{ 'Y', SlotColor.Yellow }, { 'P', SlotColor.Purple }, { 'O', SlotColor.Orange }, { 'W', SlotColor.White } };
			SlotColor[] filler = { SlotColor.Green, SlotColor.Yellow, SlotColor.Purple, SlotColor.Orange, SlotColor.White };
			for (int x = 0; x < logic.Board.Columns; x++)
				for (int y = 0; y < logic.Board.Rows; y++)
				{
					char c = y < rows.Length && x < rows[y].Length ? rows[y][x] : '.';
					logic.Board[x, y] = new SlotModel(colors.ContainsKey(c) ? colors[c] : filler[(x + 2 * y) % 5]);
				}
		}

		/// <summary>Plays the first possible swap, as a player would.</summary>
		protected void PlayPossibleMove()
		{
			PossibleMoveModel move = BoardAnalyzer.GetPossibleMoves(logic.Board)[0];
			Current.swapped(move.a, move.b);
		}

		/// <summary>A swap of two neighbours that makes no match, or null.</summary>
		protected Point[] FindInvalidSwap()
		{
			for (int x = 0; x < logic.Board.Columns - 1; x++)
				for (int y = 0; y < logic.Board.Rows; y++)
					if (!BoardAnalyzer.IsValidMove(logic.Board, new Point(x, y), new Point(x + 1, y)))
						return new[] { new Point(x, y), new Point(x + 1, y) };
			return null;
		}

		protected void PlayToEnd(int maxMoves = 500)
		{
			for (int i = 0; i < maxMoves && !gameEnded; i++)
				PlayPossibleMove();
		}
	}
}
