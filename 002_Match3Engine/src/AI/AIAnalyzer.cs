using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Utils;

namespace Match3Engine.AI
{
	/// <summary>
	/// Picks the next move of a bot (or a hint) by the rule of its analyzer type.
	/// Every choice is drawn from aiRandom, so the same seed plays the same game.
	/// </summary>
	public class AIAnalyzer
	{
		static AIModel config = new AIModel();

		public RandomWrapper aiRandom;

		PlayerControl player;
		GameLogic logic;
		AnalyzerType analyzerType;
		float aiLevel;
		int badPlay;
		bool simulatedExtraMove;
		List<Point> triedPositions = new List<Point>();

		public static void Init(AIModel config)
		{
			AIAnalyzer.config = config;
		}

		public AIAnalyzer(PlayerControl player, float aiLevel, GameLogic logic, AnalyzerType analyzerType)
		{
			this.player = player;
			this.aiLevel = aiLevel;
			this.logic = logic;
			this.analyzerType = analyzerType;
			aiRandom = new RandomWrapper((int)logic.Random.Seed + player.Index);
		}

		public void SetAILevel(float aiLevel)
		{
			this.aiLevel = aiLevel;
		}

		/// <summary>
		/// Makes the bot pick among its badPlay worst moves and never use its ability (0 plays normally).
		/// </summary>
		public void SetBadPlay(int badPlay)
		{
			this.badPlay = badPlay;
		}

		public void SetAnalyzerType(AnalyzerType analyzerType)
		{
			this.analyzerType = analyzerType;
		}

		public void Cleanup()
		{
			triedPositions.Clear();
		}

		/// <summary>
		/// Returns the next action of the player: a swap, the activation of its charged ability (when useAbility),
		/// or the position/swap its activated ability waits for. Null when the board has no move.
		/// </summary>
		public PlayerActionModel CalculateNextMove(bool useAbility)
		{
			SpecialAbility ability = player.ability;
			int actionIndex = logic.actionList.Count;
			bool isAbilityActivated = ability != null && ability.IsActivated;
			if (isAbilityActivated && player.Model.currentPositionFilled < ability.RequiredPositions)
			{
				return new PlayerActionModel(player.Index, actionIndex, PlayerActionType.AbilityUse, ability.Type, ChoosePosition());
			}
			if (!isAbilityActivated)
			{
				triedPositions.Clear();
				if (useAbility && badPlay == 0 && IsAbilityCharged() && (!IsRandomType() || aiRandom.Chance(50)))
				{
					return new PlayerActionModel(player.Index, actionIndex, PlayerActionType.AbilityActivate, ability.Type);
				}
			}
			// a move, or the swap an activated ability waits for
			List<PossibleMoveModel> moves = BoardAnalyzer.GetPossibleMoves(logic.Board);
			if (moves.Count == 0)
			{
				return null;
			}
			PossibleMoveModel move = ChooseMove(moves);
			return new PlayerActionModel(player.Index, actionIndex, PlayerActionType.Swap, move.a, move.b);
		}

		bool IsAbilityCharged()
		{
			return player.ability != null && !logic.IsAbilityLocked && !player.IsAbilityUsedThisMove
				&& player.EnergyToAbility > 0 && player.Energy >= player.EnergyToAbility
				&& logic.passiveAbility == SpecialAbilityType.None && player.ability.CheckAvailability(logic);
		}

		bool IsRandomType()
		{
			return analyzerType == AnalyzerType.Null || analyzerType == AnalyzerType.BadPlay;
		}

		/// <summary>
		/// The move by the analyzer type's rule (the older names play as: Normal = Control, OnBoarding = Ranked,
		/// BadPlay = Null, Hint = Advanced).
		/// </summary>
		PossibleMoveModel ChooseMove(List<PossibleMoveModel> moves)
		{
			switch (analyzerType)
			{
				case AnalyzerType.Null:
				case AnalyzerType.BadPlay:
					// no analysis: any move the board offers
					return moves.Sample(aiRandom);
				case AnalyzerType.Ranked:
				case AnalyzerType.OnBoarding:
					// the highest combo rank first, then the biggest combo
					return Pick(moves, move => move.outcomes.Max(combo => ComboRank(combo)) * 100 + move.outcomes.Sum(combo => combo.positions.Count));
				case AnalyzerType.Advanced:
				case AnalyzerType.Hint:
					return Pick(moves, LookAheadValue);
				case AnalyzerType.MCTS:
					return Pick(moves, MonteCarloVisits(moves));
				default:
					// Control / Normal: the score the move's own matches give
					return Pick(moves, move => OutcomeValue(logic.Board, move));
			}
		}

		static int ComboRank(ComboModel combo)
		{
			return combo.type == ComboType.SpecialSwap ? 3 : combo.isHighRank ? 2 : combo.isSpecialRank ? 1 : 0;
		}

		static int OutcomeValue(BoardModel board, PossibleMoveModel move)
		{
			return move.outcomes.SelectMany(combo => combo.positions).Distinct().Sum(p => (int)board[p].score);
		}

		/// <summary>
		/// Ranks the choices by value (stable, best first) and picks by the AI level: level 1 takes the best,
		/// lower levels take any of the top share; bad play takes one of the badPlay worst.
		/// </summary>
		T Pick<T>(List<T> choices, Func<T, int> value)
		{
			List<T> ranked = choices.OrderByDescending(value).ToList();
			if (badPlay > 0)
			{
				return ranked[ranked.Count - 1 - aiRandom.Range(0, Math.Min(badPlay, ranked.Count))];
			}
			float level = Math.Max(0f, Math.Min(1f, aiLevel));
			return ranked[aiRandom.Range(0, 1 + (int)((1f - level) * (ranked.Count - 1)))];
		}

		/// <summary>
		/// Simulated score of the move with its chain reactions and extra move, plus (own next move) or
		/// minus (opponent's next move) a share of the best move it leaves on the board.
		/// </summary>
		int LookAheadValue(PossibleMoveModel move)
		{
			GameLogic simulation = CreateSimulation();
			int gain = SimulateSwap(simulation, move.a, move.b);
			List<PossibleMoveModel> next = BoardAnalyzer.GetPossibleMoves(simulation.Board);
			int best = next.Count == 0 ? 0 : next.Max(nextMove => OutcomeValue(simulation.Board, nextMove));
			int sign = logic.Moves > 1 || simulatedExtraMove ? 1 : -1;
			return gain + sign * best * config.lookAheadPercent / 100;
		}

		/// <summary>
		/// Flat Monte Carlo tree search: UCB1 over the possible moves, each visit plays the move and a random
		/// playout on a simulation; the value of a move is its visit count.
		/// </summary>
		Func<PossibleMoveModel, int> MonteCarloVisits(List<PossibleMoveModel> moves)
		{
			int[] visits = new int[moves.Count];
			double[] rewards = new double[moves.Count];
			double maxReward = 1;
			for (int iteration = 0; iteration < config.mctsIterations; iteration++)
			{
				int chosen = 0;
				double bestUcb = double.MinValue;
				for (int i = 0; i < moves.Count; i++)
				{
					double ucb = visits[i] == 0 ? double.MaxValue
						: rewards[i] / visits[i] + maxReward * Math.Sqrt(2 * Math.Log(iteration) / visits[i]);
					if (ucb > bestUcb)
					{
						bestUcb = ucb;
						chosen = i;
					}
				}
				GameLogic simulation = CreateSimulation();
				int movesLeft = logic.Moves - 1;
				double reward = SimulateSwap(simulation, moves[chosen].a, moves[chosen].b);
				for (int depth = 0; depth < config.mctsDepth; depth++)
				{
					if (simulatedExtraMove)
					{
						movesLeft++;
					}
					List<PossibleMoveModel> playoutMoves = BoardAnalyzer.GetPossibleMoves(simulation.Board);
					if (playoutMoves.Count == 0)
					{
						break;
					}
					PossibleMoveModel playout = playoutMoves.Sample(aiRandom);
					reward += (movesLeft-- > 0 ? 1 : -1) * SimulateSwap(simulation, playout.a, playout.b);
				}
				visits[chosen]++;
				rewards[chosen] += reward;
				maxReward = Math.Max(maxReward, Math.Abs(reward));
			}
			return move => visits[moves.IndexOf(move)];
		}

		GameLogic CreateSimulation()
		{
			GameLogic simulation = logic.Clone();
			simulation.isAISimulation = true;
			simulation.onDestroyed += response =>
			{
				simulatedExtraMove |= response.gotExtraMove;
				response.onDoneCallback();
			};
			simulation.onPlayerMoveEnd += response => { };
			return simulation;
		}

		/// <summary>
		/// Plays the swap on the simulation up to the end of the move; returns the score it made
		/// (an extra move counts as the configured score of a move).
		/// </summary>
		int SimulateSwap(GameLogic simulation, Point a, Point b)
		{
			simulatedExtraMove = false;
			int score = simulation.CurrentPlayer.Score;
			simulation.PerformSwap(a, b);
			return simulation.CurrentPlayer.Score - score + (simulatedExtraMove ? GameLogic.configData.spawnEngine.moveScoreEstimate : 0);
		}

		/// <summary>
		/// A position for the activated ability: at random for the random types, else the slot whose colour
		/// has the most slots on the board. Positions already tried in this activation are skipped.
		/// </summary>
		Point ChoosePosition()
		{
			BoardModel board = logic.Board;
			List<Point> positions = board.Where(slot => slot.CanParticipateInMatches()).Except(triedPositions).ToList();
			if (positions.Count == 0)
			{
				return Point.MinValue;
			}
			Point position = IsRandomType() ? positions.Sample(aiRandom)
				: Pick(positions, p => board.Where(slot => slot.MatchesWithSlot(board[p])).Count);
			triedPositions.Add(position);
			return position;
		}
	}
}
