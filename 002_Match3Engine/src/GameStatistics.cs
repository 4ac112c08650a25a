/*
 * Collects per-game statistics by subscribing to game-logic and spawning-engine events and
 * recording a list of turns, each holding a list of moves. A turn start creates a TurnModel. A
 * move start creates a MoveModel holding counts from board analysis, and destruction events add
 * score, steals, meter and combos to that current move. Counters for ability use and
 * spawning-engine tweaks are incremented directly on the shared model as events arrive. At game
 * end ProcessTurns folds the recorded moves into model.gameStatistics, and dataFinishedCollecting
 * then receives the finished model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Match3Engine
{
	public class GameStatistics
	{
		/// <summary>
		/// Cleared on the first move start of the game; the two counters below keep that move's
		/// possible-match counts for the final statistics.
		/// </summary>
		bool firstTurn = true;
		int firstTurnMoves = 0;
		int firstTurnSpecialMoves = 0;
		
		public Action<Models.GameStatisticsModel> dataFinishedCollecting;
		public Models.GameStatisticsModel model;

		TurnModel currentTurn;
		MoveModel currentMove;

		GameLogic gameLogic;

		Stopwatch watch;

		/// <summary>
		/// The model is created before subscribing, so every handler has a model to write to.
		/// </summary>
		public GameStatistics (GameLogic logic)
		{
			model = new Models.GameStatisticsModel ();

			gameLogic = logic;

			logic.onGameEnd += OnGameEnd;
			logic.onTurnStart += OnTurnStart;
			logic.onDestroyed += OnDestroyed;
			logic.onPlayerMoveStart += OnPlayerMoveStart;
			logic.spawningEngine.onMatchCountChanged += OnMatchCountChanged;
			logic.spawningEngine.onSpecialMatchCountIncreased += OnSpecialMatchCountIncreased;
			logic.spawningEngine.onSpecialMatchCountDecreased += OnSpecialMatchCountDecreased;
			logic.onPlayerBoardAbilityUse += OnPlayerBoardAbilityUse;
		}

		void OnPlayerBoardAbilityUse (Responses.AbilityUseResponse response)
		{
			// Only player indices 0 and 1 are counted; any other index leaves both counters
			// unchanged.
			if(gameLogic.CurrentPlayer.Index == 0) model.gameStatistics.p1BoardAbilityUsed++;
			if(gameLogic.CurrentPlayer.Index == 1) model.gameStatistics.p2BoardAbilityUsed++;
		}

		void OnTurnStart(Responses.StartTurnResponse response)
		{
			// Each turn start replaces currentTurn, so later moves attach to the newest turn. The
			// turn is added to turnsData at once, and moves appended to it afterwards still show
			// up through that list.
			currentTurn = new TurnModel (response.player.Index);
			currentTurn.turn = response.player.Logic.Turns;
			currentTurn.round = response.player.Logic.Rounds;
			model.turnsData.Add (currentTurn);
		}

		void OnPlayerMoveStart(PlayerMoveStartResponse response)
		{
			// Relies on OnTurnStart having run, since the move is appended to currentTurn; the
			// board counts are taken when the move starts.
			currentMove = new MoveModel ();
			currentMove.possibleMatchesCount = BoardAnalyzer.GetPossibleMoves (gameLogic.Board, true).Count;
			currentMove.possibleSpecialMatchesCount = BoardAnalyzer.GetPossibleSpecialMoves (gameLogic.Board).Count;
			currentMove.specialGemsCount = gameLogic.Board.Where(slot => slot.IsSpecial).Count;

			if (firstTurn)
			{
				firstTurnMoves = currentMove.possibleMatchesCount;
				firstTurnSpecialMoves = currentMove.possibleSpecialMatchesCount;
				firstTurn = false;
				// Timing therefore runs from the first move start, not from construction.
				watch = Stopwatch.StartNew ();
			}

			currentTurn.moves.Add (currentMove);
		}

		void OnMatchCountChanged()
		{
			model.gameStatistics.spawnEngineMatchesTweaks++;
		}

		void OnSpecialMatchCountIncreased()
		{
			if(gameLogic.CurrentPlayer.Index == 0) model.gameStatistics.p1SpawnEngineSpecialMatchesIncrease++;
			if(gameLogic.CurrentPlayer.Index == 1) model.gameStatistics.p2SpawnEngineSpecialMatchesIncrease++;
		}

		void OnSpecialMatchCountDecreased()
		{
			if(gameLogic.CurrentPlayer.Index == 0) model.gameStatistics.p1SpawnEngineSpecialMatchesDecrease++;
			if(gameLogic.CurrentPlayer.Index == 1) model.gameStatistics.p2SpawnEngineSpecialMatchesDecrease++;
		}

		void OnDestroyed(Responses.DestructionResponse response)
		{
			// Relies on OnPlayerMoveStart having set currentMove. Several destruction events
			// within one move accumulate here; for example, two cascades scoring 30 and 50 give
			// score 80.
			currentMove.stolen += response.stolen;
			currentMove.score += response.score;
			currentMove.meter += response.energyGivenPositions.Count;
			currentMove.combos.AddRange(response.combosToDestroy);
		}

		void OnGameEnd()
		{
			model.result = gameLogic.CurrentGameState;
			ProcessTurns (model.turnsData);

			// watch stays null if no move ever started, and elapsedTime then keeps its previous
			// value.
			if (watch != null)
			{
				watch.Stop ();
				model.gameStatistics.elapsedTime = watch.ElapsedMilliseconds;
			}


			if (dataFinishedCollecting != null)
			{
				dataFinishedCollecting (model);
			}
		}

		/// <summary>
		/// Works in place: abDataPoint is the same object as model.gameStatistics, so the totals
		/// land in the model even though OnGameEnd ignores the return value.
		/// </summary>
		Models.StatisticsModel ProcessTurns(List<TurnModel> turns)
		{
			Models.StatisticsModel abDataPoint = model.gameStatistics;

			List<float> matchAvg = new List<float> ();
			List<float> specialMatchAvg = new List<float> ();

			List<float> comboAvg = new List<float> ();
			List<float> scoreAvg = new List<float> ();

			foreach (TurnModel turn in turns)
			{
				// Per-turn totals are reset and then rebuilt from the moves.
				turn.score = 0;
				turn.comboCount = 0;
				abDataPoint.swapCount += turn.moves.Count;
				foreach (MoveModel move in turn.moves)
				{
					abDataPoint.possibleMatchesAvg += move.possibleMatchesCount;
					if(turn.playerIndex == 0) abDataPoint.p1PossibleSpecialMatchesAvg += move.possibleSpecialMatchesCount;
					if(turn.playerIndex == 1) abDataPoint.p2PossibleSpecialMatchesAvg += move.possibleSpecialMatchesCount;
					// Min and max compare against whatever the fields hold before processing
					// starts.
					abDataPoint.possibleMatchesMin = Math.Min (move.possibleMatchesCount, abDataPoint.possibleMatchesMin);
					abDataPoint.possibleMatchesMax = Math.Max (move.possibleMatchesCount, abDataPoint.possibleMatchesMax);
					abDataPoint.possibleSpecialMatchesMax = Math.Max (move.possibleSpecialMatchesCount, abDataPoint.possibleSpecialMatchesMax);

					matchAvg.Add (move.possibleMatchesCount);
					specialMatchAvg.Add (move.possibleSpecialMatchesCount);

					turn.score += move.score;

					// Rounds are matched against RoundsTotal. With RoundsTotal 5, round 5 goes to
					// TurnOne, round 4 to TurnTwo and round 3 to TurnThree, and other rounds add
					// only to the totals.
					if (turn.playerIndex == 0)
					{
						if (turn.round == gameLogic.RoundsTotal) abDataPoint.p1TurnOneScore += move.score;
						if (turn.round == gameLogic.RoundsTotal-1) abDataPoint.p1TurnTwoScore += move.score;
						if (turn.round == gameLogic.RoundsTotal-2) abDataPoint.p1TurnThreeScore += move.score;

						abDataPoint.p1Score += move.score;
					}
					else
					{
						if (turn.round == gameLogic.RoundsTotal) abDataPoint.p2TurnOneScore += move.score;
						if (turn.round == gameLogic.RoundsTotal-1) abDataPoint.p2TurnTwoScore += move.score;
						if (turn.round == gameLogic.RoundsTotal-2) abDataPoint.p2TurnThreeScore += move.score;
						
						abDataPoint.p2Score += move.score;
					}
					
					// Any index other than 0 counts toward player two here, whereas the
					// special-match sums above need index 1.
					if (turn.playerIndex == 0)
					{
						abDataPoint.p1Steal += move.stolen;
					}
					else
					{
						abDataPoint.p2Steal += move.stolen;
					}


					abDataPoint.scorePerSwapMax = Math.Max (move.score, abDataPoint.scorePerSwapMax);
					// Special combos are left out of comboCount. A move with three combos, one of
					// them Special, gets comboCount 2 and adds 1 to specialGemsActivated.
					move.comboCount = move.combos.Where (combo => combo.type != Data.ComboType.Special).Count();
					turn.comboCount += move.comboCount;
					abDataPoint.comboCountTotal += move.comboCount;

					if (move.comboCount > abDataPoint.combosPerSwapMax)
					{
						abDataPoint.combosPerSwapMax = move.comboCount;
					}

					comboAvg.Add (move.comboCount);
					scoreAvg.Add (move.score);

					abDataPoint.specialGemsCreated += move.combos.Where (combo => combo.isHighRank).Count();
					abDataPoint.specialGemsActivated += move.combos.Where (combo => combo.type == Data.ComboType.Special).Count();
				}
			}

			// The running sums become averages by dividing by the total number of moves; for
			// example, scores of 300 and 200 over 10 swaps give scorePerSwapAvg 50.
			abDataPoint.scorePerSwapAvg = (abDataPoint.p1Score + abDataPoint.p2Score) / abDataPoint.swapCount;
			abDataPoint.p1PossibleSpecialMatchesAvg /= abDataPoint.swapCount;
			abDataPoint.p2PossibleSpecialMatchesAvg /= abDataPoint.swapCount;
			abDataPoint.possibleMatchesAvg /= abDataPoint.swapCount;
			
			abDataPoint.combosPerSwapAvg = abDataPoint.comboCountTotal / abDataPoint.swapCount;

			abDataPoint.scoreDifference = Math.Abs (abDataPoint.p1Score - abDataPoint.p2Score);


			// A tie leaves winnerIndex at its previous value.
			if (abDataPoint.p1Score > abDataPoint.p2Score) abDataPoint.winnerIndex = 0; else if (abDataPoint.p1Score < abDataPoint.p2Score) abDataPoint.winnerIndex = 1;

			abDataPoint.firstTurnMoves = firstTurnMoves;
			abDataPoint.firstTurnSpecialMoves = firstTurnSpecialMoves;

			return abDataPoint;
		}
	}

	/// <summary>
	/// Filled by OnTurnStart and OnPlayerMoveStart; score and comboCount are computed only in
	/// ProcessTurns.
	/// </summary>
	public class TurnModel
	{
		public int turn;
		public int round;
		public int score;
		public int comboCount;
		public int playerIndex = 0;
		
		public List<MoveModel> moves;

		public TurnModel(int playerIndex)
		{
			this.playerIndex = playerIndex;
			moves = new List<MoveModel> ();
		}
	}

	/// <summary>
	/// meter counts energy-given positions, not an energy amount; comboCount is filled in only
	/// during ProcessTurns.
	/// </summary>
	public class MoveModel
	{
		public int comboCount;
		public int stolen;
		public int score;
		public int meter;
		public int possibleSpecialMatchesCount;
		public int possibleMatchesCount;
		public int specialGemsCount;
		public List<Models.ComboModel> combos;

		public MoveModel()
		{
			combos = new List<Models.ComboModel>();
		}
	}
}
