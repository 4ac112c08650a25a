/*
 * Runs a two-player, turn-based match-3 game, moving it from setup through turns and moves to a
 * win state. It works as a chain of events. Each step raises an event with a response object, and
 * the game continues only when a listener calls that response's done callback. Where the event is
 * null-checked and has no listener, the callback runs at once. A swap goes from PlayerMoveStart
 * (which wires the player's delegates) to PerformSwap, then DestroyMatches, which repeats for
 * cascades, then PlayerMoveEnd, then either the next move or EndTurn, SetNextPlayer and StartTurn.
 * The static Init must run first because configData is read throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using Match3Engine.Utils;
using Match3Engine.Match3Engine.Data;

namespace Match3Engine
{
	/// <summary>
	/// Besides the turn flow, it owns the board, both players, the match rules and the random
	/// source, and it can snapshot itself to a GameModel, rebuild from one, or clone itself for
	/// simulations.
	/// </summary>
	public class GameLogic
	{
		/// <summary>
		/// EndTurn ends the game as a technical win for the opponent when the current player's
		/// IdleTurnsCount equals this value and they did not play this turn.
		/// </summary>
		private const int MAX_IDLE_TURNS = 2;
		/// <summary>
		/// Upper bound for ShuffleBoard; if no attempt meets the wanted ranges, the board is left
		/// as the last shuffle made it.
		/// </summary>
		private const int MAX_SHUFFLE_TRIES = 100;
		public MatchRulesModel gameRules;
		List<PlayerControl> players;

		public SpawningEngine spawningEngine;

		BoardModel board;

		/// <summary>
		/// Refreshed by PlayerMoveStart and by every combo-free attempt in ShuffleBoard.
		/// </summary>
		public List<PossibleMoveModel> currentPossibleMoves { get; private set; } = new List<PossibleMoveModel>();
		int moves;
		/// <summary>
		/// Each entry is stored with its index equal to the list count when it was added; ToModel
		/// saves the list and Rebuild restores it.
		/// </summary>
		public List<PlayerActionModel> actionList { get; private set; } = new List<PlayerActionModel>();
		/// <summary>
		/// Replaced at every PlayerMoveStart; DestroyMatches adds match counts and score to it, and
		/// PlayerMoveEnd hands it to listeners.
		/// </summary>
		MoveStats currentMoveStats;
		GameState currentGameState;
		int currentPlayerIndex = 0;
		/// <summary>
		/// None means no passive ability is in force; DoubleScore doubles both per-combo and summed
		/// destruction scores.
		/// </summary>
		public SpecialAbilityType passiveAbility = SpecialAbilityType.None;
		/// <summary>
		/// Limits a move to one extra move from DestroyMatches; cleared at move start, on a
		/// move-costing valid swap and by EndCurrentTurn.
		/// </summary>
		bool gotExtraTurnDuringMove = false;

		/// <summary>
		/// When true, the chain-combo reset, timer bonuses, refills, debug logging and the
		/// move-start and turn-start board events are skipped.
		/// </summary>
		public bool isAISimulation = false;
		/// <summary>
		/// Set by a valid swap while a passive is in force; RemovePassiveAbility then calls
		/// UsePassiveAbility for abilities with DelayUse.
		/// </summary>
		bool isUsePassive = false;
		/// <summary>
		/// Keeps a Move-scoped passive alive through the move that activated it; PlayerMoveEnd
		/// clears it whenever it does not remove the passive.
		/// </summary>
		bool passiveActivatedThisMove = false;
		/// <summary>
		/// Chosen by PlayerMoveEnd and read by RemovePassiveAbility to decide whether EndTurn or
		/// PlayerMoveStart follows the removal.
		/// </summary>
		PostPassiveAction removePassiveAbilityCallback;
		/// <summary>
		/// Once a tie-breaker starts, best-round games stop clearing scores at round starts.
		/// </summary>
		bool isTieBreaker = false;

		/// <summary>
		/// Added to timePerTurn each time StartTurn starts the turn timer.
		/// </summary>
		public float TimePerTurnModifierInSeconds = 0;

		/// <summary>
		/// FIFO of combo batches; DestroyMatches takes one batch per cascade step, only after the
		/// board has no natural combos left.
		/// </summary>
		Queue<List<ComboModel>> DelayedDestruction;
		public GameRecorder gameRecorder;
		public IGameTimer turnTimer;
		/// <summary>
		/// When true, AddExtraTime adds time only while the timer still has time left.
		/// </summary>
		bool localTimer;

		public event Action<InvalidSwapResponse> onPlayerSwappedInvalid;
		public event Action<InvalidClickResponse> onPlayerClickedInvalid;
		public event Action<ValidSwapResponse> onPlayerSwappedValid;
		public event Action<AutoMatchResponse> onAutoMatchPerformed;
		public event Action<MemoryGameActivateResponse> onMemoryGameActivate;
		public event Action<AbilityUseResponse> onPlayerAbilityUse;
		public event Action<AbilityUseResponse> onPlayerBoardAbilityUse;
		public event Action<AbilityActivateResponse> onPlayerAbilityActivate;
		public event Action<AbilityActivateResponse> onPlayerBoardAbilityActivate;
		public event Action onPlayerAbilityDeactivate;
		public event Action<PlayerMoveStartResponse> onPlayerMoveStart;
		public event Action<PlayerMoveEndResponse> onPlayerMoveEnd;
		public event Action<ShuffleResponse> onShuffleBoard;
		public event Action<AbilityPassiveResponse> onAbilityPassive;
		public event Action<DestructionResponse> onDestroyed;
		public event Action<ConversionResponse> onConvertion;
		public event Action<CellsConversionResponse> onCellsConvertion;
		public event Action<StartTurnResponse> onTurnStart;
		public event Action<EndTurnResponse> onTurnEnd;
		public event Action<BoardEventResponse> onBoardEvent;
		public event Action onGameEnd;
		public event Action<TimeupResponse> onPostTimeup;
		public event Action onTimeup;
		public event Action onBoardExternalUpdate;

		/// <summary>
		/// False only in the six win states; Initializing and every in-play state count as active.
		/// </summary>
		public bool IsActive => currentGameState != GameState.Player1Win && currentGameState != GameState.Player2Win && currentGameState != GameState.Player1TechnicalWin && currentGameState != GameState.Player2TechnicalWin && currentGameState != GameState.Player1ConcedeWin && currentGameState != GameState.Player2ConcedeWin;
		public long GameIndex { get; private set; }
		/// <summary>
		/// Static, so all instances share the configuration set by Init.
		/// </summary>
		public static LogicModel configData { get; private set; }

		public List<PlayerControl> Players => players;
		public bool IsAbilityLocked => gameRules.abilityLocked;

		public int ChainReaction { get; private set; }
		public int TurnsTotal { get; private set; }
		/// <summary>
		/// Divides turns by movesPerTurn and rounds up, e.g. 7 turns with movesPerTurn 2 gives
		/// ceil(3.5) = 4.
		/// </summary>
		public int RoundsTotal => (int)Math.Ceiling(TurnsTotal / (float)gameRules.movesPerTurn);

		public bool TimerPaused { get; private set; }
		public int Turns { get; private set; }
		/// <summary>
		/// Same rounding on the remaining Turns; after a tie-breaker Turns can be negative.
		/// </summary>
		public int Rounds => (int)Math.Ceiling(Turns / (float)gameRules.movesPerTurn);
		public int AccumulatedMoveScore { get; private set; }
		public int AccumulatedTurnScore { get; private set; }
		/// <summary>
		/// Turns counts down from TurnsTotal, so with TurnsTotal 10 and Turns 7 this is 3.
		/// </summary>
		public int CurrentTurn => TurnsTotal - Turns;
		public BoardModel Board => board;
		/// <summary>
		/// Null unless a passive type is set and the current player's ability is itself passive.
		/// </summary>
		public SpecialAbility CurrentPassiveAbility => passiveAbility != SpecialAbilityType.None && CurrentPlayer.ability.IsPassiveAbility ? CurrentPlayer.ability : null;
		public int Moves { get => moves;
			// The setter clamps to 0..movesPerTurn, so with movesPerTurn 2 an increment at 2 stays
			// 2 and a decrement at 0 stays 0; Clone and Rebuild write the field directly and skip
			// the clamp.
			private set => moves = Math.Min(Math.Max(0, value), gameRules.movesPerTurn); }
		public PlayerControl CurrentPlayer => players[currentPlayerIndex];
		/// <summary>
		/// The current player's color comes first; the opponent's is added only when
		/// bothColorsChargeEnergy is set.
		/// </summary>
		public List<SlotColor> CurrentEnergyChargingColors
		{
			get
			{
				var colors = new List<SlotColor> {CurrentPlayer.SlotType};
				if(gameRules.bothColorsChargeEnergy)
					colors.Add(CurrentOpponent.SlotType);
				return colors;
			}
		}
		/// <summary>
		/// Assumes exactly two players: index 0 gives 1 and index 1 gives 0.
		/// </summary>
		public PlayerControl CurrentOpponent => players[(currentPlayerIndex + 1) % 2];
		/// <summary>
		/// Without a timer this reports the fixed timePerTurn; with the timer rule on but no timer
		/// object yet, it reports 0.
		/// </summary>
		public float RemainingTime
		{
			get
			{
				if (!gameRules.isTimer)
				{
					return gameRules.timePerTurn;
				}
				else
				{
					if (turnTimer == null)
					{
						return 0;
					}
					else
					{
						return turnTimer.RemainingTime();
					}
				}
			}
		}

		/// <summary>
		/// Energy is gained only while abilities are unlocked, no ability was used this move, and
		/// either none was used this turn or the config does not limit energy after use.
		/// </summary>
		public bool IsCanChargeAbility => (!IsAbilityLocked 
		                                   && !CurrentPlayer.IsAbilityUsedThisMove 
		                                   && (!CurrentPlayer.IsAbilityUsedThisTurn || !configData.limitBoosterCollectEnergyAfterUse));

		public SpecialAbility SpecialAbilityInPlay => CurrentPlayer.ActiveSpecialAbility != SpecialAbilityType.None ? CurrentPlayer.ability : null;
		public BoardAbility BoardAbilityInPlay => CurrentPlayer.ActiveBoardAbility != BoardAbilityType.None ? CurrentPlayer.GetBoardAbility(CurrentPlayer.ActiveBoardAbility) : null;
		public float LastMoveTimeEstimation { get; private set; }
		public GameState CurrentGameState { get => currentGameState; private set => currentGameState = value; }
		public RandomWrapper Random { get; private set; }
		public bool isPerformedSwap { get; private set; }

		/// <summary>
		/// A seed of -1 selects the unseeded RandomWrapper constructor.
		/// </summary>
		public GameLogic()
			: this(-1)
		{ }

		public GameLogic(int seed)
			: this(seed, 0)
		{ }

		/// <summary>
		/// Seed and counter together fix the random sequence; ToModel saves both so Rebuild can
		/// continue the same sequence.
		/// </summary>
		public GameLogic(int seed, int counter)
		{
			CurrentGameState = GameState.Initializing;
			if (seed == -1)
			{
				Random = new RandomWrapper();
			}
			else
			{
				Random = new RandomWrapper(seed, counter);
			}
			DelayedDestruction = new Queue<List<ComboModel>>();
			gameRecorder = new GameRecorder(this);
		}

		/// <summary>
		/// Used by Clone; the given random source is used as is and no recorder is created.
		/// </summary>
		public GameLogic(RandomWrapper random)
		{
			CurrentGameState = GameState.Initializing;
			Random = random;
			DelayedDestruction = new Queue<List<ComboModel>>();
			gameRecorder = null;
		}

		/// <summary>
		/// Reads gameRules, so PrepareGame must have run; only the turn timer is released.
		/// </summary>
		public void Dispose()
		{
			if (gameRules.isTimer)
			{
				turnTimer.Dispose();
			}
		}

		/// <summary>
		/// Changes only the index; no state change, event or player delegate wiring happens here.
		/// </summary>
		public void SetCurrentPlayerIndex(int newIndex)
		{
			currentPlayerIndex = newIndex;
		}

		/// <summary>
		/// The snapshot has everything Rebuild reads back, plus a state hash built from this
		/// instance by GameData.GetGameStateString.
		/// </summary>
		public GameModel ToModel()
		{
			GameModel model = new GameModel
			{
				seed = Random.Seed,
				randomCounter = Random.counter,

				boardSlots = board.slots,
				boardCells = board.cells,
				playerOne = players[0].ToModel(),
				playerTwo = players[1].ToModel(),
				currentPlayerIndex = currentPlayerIndex,
				turns = Turns,
				passiveAbility = passiveAbility,
				moves = Moves,
				timeDelta = turnTimer?.RemainingTime() ?? 0,
				specialComboChance = spawningEngine.SpecialComboPercent,
				currentGameState = CurrentGameState,
				arenaConfig = Board.arenaConfig,
				isPerformedSwap = isPerformedSwap,
				gotExtraTurnDuringMove = gotExtraTurnDuringMove,
				isUsePassive = isUsePassive,
				ChainReactionReduction = spawningEngine.ChainReactionReduction,
				SpawnedColors = spawningEngine.spawnedColors,
				actions = actionList,
				boardExtraData = board.extraData,
				engineStateHash = GameData.GetGameStateString(this)
			};
			return model;
		}

		/// <summary>
		/// Fields not set in the initializer keep their defaults, so the copy has no event
		/// listeners, no timer, no recorder, no passive state and an empty delayed queue; gameRules
		/// is shared by reference.
		/// </summary>
		public GameLogic Clone() {
			GameLogic GameLogicCopy = new GameLogic(Random.Clone()) {
				currentPlayerIndex = currentPlayerIndex,
				board = board.Clone(),
				moves = moves,
				Turns = Turns,
				players = players.Select(player => player.Clone()).ToList(),
				currentPossibleMoves = new List<PossibleMoveModel>(currentPossibleMoves),
				actionList = new List<PlayerActionModel>(actionList),
				isAISimulation = isAISimulation,
				gameRules = gameRules
			};

			// The cloned players must point back at the copy, or their actions would drive the
			// original game.
			foreach (var player in GameLogicCopy.players) {
				player.Logic = GameLogicCopy;
			}

			// Cloned last because it is given the finished copy.
			GameLogicCopy.spawningEngine = spawningEngine.Clone(GameLogicCopy);

			return GameLogicCopy;
		}

		/// <summary>
		/// Must run before PrepareGame and before any ability use, since configData and the ability
		/// tables it sets are read throughout.
		/// </summary>
		public static void Init(LogicModel configData)
		{
			GameLogic.configData = configData;
			SpecialAbility.Init(configData.specialAbilities);
			BoardAbility.Init(configData.boardAbilities);
		}

		/// <summary>
		/// Merges match-rule extraData into the arena's extraData, with rule values overwriting
		/// equal keys, builds the board from the rules' matrices or the config defaults, and sets
		/// the turn counters. A timer is created only when the rules use one.
		/// </summary>
		public void PrepareGame(ArenaItemConfig arenaConfig, bool isLocalTimer = false)
		{
			gameRules = arenaConfig.matchRules;
			if(gameRules.extraData != null) {
				if(arenaConfig.extraData == null)
					arenaConfig.extraData = new Dictionary<string, object>();
				foreach(var keyValuePair in gameRules.extraData) {
					if(arenaConfig.extraData.ContainsKey(keyValuePair.Key))
						arenaConfig.extraData[keyValuePair.Key] = keyValuePair.Value;
					else
						arenaConfig.extraData.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
			// GameCount is static and pre-incremented, so the first game created in a process gets
			// index 1.
			GameIndex = ++GameCount;

			spawningEngine = new SpawningEngine(this);

			SlotColor[,] boardSettings = LogicModel.GetMatrixFromJson<SlotColor>(gameRules.slotControl ?? configData.slotControl);
			SlotValueType[,] valueSettings = LogicModel.GetMatrixFromJson<SlotValueType>(gameRules.boardControl ?? configData.boardControl);
			// The board is fully built from the chosen matrices here; the Fill below runs only in
			// the isFixFill case.
			board = CreateBoard(arenaConfig, boardSettings, valueSettings);
			// checks to see if setting given for game rules, was undefined
			if (configData.spawnEngine.isFixFill && (gameRules.slotControl == null || gameRules.boardControl == null))
				board.Fill(this);
			// TurnsTotal and Turns start equal, so CurrentTurn starts at 0.
			TurnsTotal = gameRules.turnsPerGame;
			Turns = gameRules.turnsPerGame; 
			localTimer = isLocalTimer;
			if (gameRules.isTimer)
			{
				turnTimer = new TurnTimer();
			}
		}

		/// <summary>
		/// The starting index is taken as Math.Abs(firstPlayer) % 2, so -3 gives 1 and 4 gives 0.
		/// </summary>
		public void PreparePlayers(List<PlayerControl> players, int firstPlayer = 0)
		{
			currentPlayerIndex = Math.Abs(firstPlayer) % 2;
			this.players = players;

			foreach (PlayerControl player in players)
			{
				player.Logic = this;
			}
		}

		/// <summary>
		/// Replaces the board while keeping its arena config; board extra data is not passed on, so
		/// the new board gets none.
		/// </summary>
		public void UpdateBoard(LogicModel.Row[] slotsColor, LogicModel.Row[] slotValue)
		{
			if (board == null)
			{
				throw new Exception("Trying to update a non existing board");
			}
			SlotColor[,] boardSettings = LogicModel.GetMatrixFromJson<SlotColor>(slotsColor);
			SlotValueType[,] valueSettings = LogicModel.GetMatrixFromJson<SlotValueType>(slotValue);
			board = CreateBoard(board.arenaConfig, boardSettings, valueSettings);
			onBoardExternalUpdate?.Invoke();
		}

		/// <summary>
		/// Forwards to onTimeup only when a listener is attached.
		/// </summary>
		void OnInnerTimeup()
		{
			if (onTimeup != null)
			{
				onTimeup();
			}
		}

		/// <summary>
		/// Does nothing unless the rules use a timer; TimerPaused is left untouched in that case.
		/// </summary>
		public void TogglePause(bool val)
		{
			if (!gameRules.isTimer)
			{
				return;
			}
			TimerPaused = val;
			if (val)
			{
				turnTimer.Pause();
			}
			else
			{
				turnTimer.Resume();
			}
		}

		/// <summary>
		/// For an activated MemoryGame or TapTime ability, the Point.MinValue click makes
		/// OnPlayerAbilityClick use the ability at once instead of filling a position. The turn
		/// then ends, after the onPostTimeup listener calls back if one is attached.
		/// </summary>
		public void TimeUp()
		{
			if (CurrentPlayer.ability?.IsActivated == true && (CurrentPlayer.ability.Type == SpecialAbilityType.MemoryGame || CurrentPlayer.ability.Type == SpecialAbilityType.TapTime)) OnPlayerAbilityClick(Point.MinValue);

			CurrentPlayer.DeactivateAbility();
			CurrentPlayer.DisconnectEvents();

			if (onPostTimeup != null)
			{
				TimeupResponse timeupResponse = new TimeupResponse();
				timeupResponse.onDoneCallback = EndCurrentTurn;
				onPostTimeup(timeupResponse);
			}
			else
			{
				EndCurrentTurn();
			}
		}

		/// <summary>
		/// Restores saved state onto an instance whose rules and spawning engine are already
		/// prepared, then returns an action that resumes play from the saved state. Nothing resumes
		/// until the caller invokes that action.
		/// </summary>
		public Action Rebuild(GameModel model)
		{
			if (gameRules.isTimer)
			{
				turnTimer.Stop();
			}

			// A fresh random source at the saved seed and counter continues the saved sequence.
			Random = new RandomWrapper((int)model.seed, model.randomCounter);

			board = CreateBoard(model.arenaConfig, model.boardSlots, model.boardCells,model.boardExtraData);
			currentPlayerIndex = model.currentPlayerIndex;
			Turns = model.turns;
			passiveAbility = model.passiveAbility;
			moves = model.moves;
			isUsePassive = model.isUsePassive;
			isPerformedSwap = model.isPerformedSwap;
			gotExtraTurnDuringMove = model.gotExtraTurnDuringMove;
			actionList = model.actions;
			spawningEngine.SpecialComboPercent = model.specialComboChance;
			spawningEngine.ChainReactionReduction = model.ChainReactionReduction;
			spawningEngine.spawnedColors = model.SpawnedColors;
			CurrentGameState = model.currentGameState;

			return () =>
			{
				switch (CurrentGameState)
				{
					case GameState.Initializing:
						break;
					case GameState.StartingGame:
						// False skips the game-start board event, which already ran before the
						// snapshot.
						StartGame(false);
						break;
					case GameState.Player1Win:
					case GameState.Player2Win:
					case GameState.Player1TechnicalWin:
					case GameState.Player2TechnicalWin:
					case GameState.Player1ConcedeWin:
					case GameState.Player2ConcedeWin:
						EndGame(CurrentGameState);
						break;
					case GameState.WaitingToStartTurn:
						// False skips the turn-start board event and the per-turn reshuffle.
						StartTurn(false);
						break;
					case GameState.MoveEnd:
					case GameState.MoveProcessing:
					case GameState.MovePlaying:
					case GameState.TurnPlaying:
						// Every in-move state resumes at a move start with the saved remaining
						// time. A board ability in play is re-activated in preference to a special
						// one.
						CurrentPlayer.IsMyTurn = true;
						CurrentOpponent.IsMyTurn = false;
						if (gameRules.isTimer)
						{
							turnTimer.Start(model.timeDelta);
						}
						PlayerMoveStart();
						if (BoardAbilityInPlay != null)
						{
							PerformBoardAbilityActivated(BoardAbilityInPlay);
						}
						else if (SpecialAbilityInPlay != null)
						{
							PerformAbilityActivated(SpecialAbilityInPlay);
						}
						break;
				}
			};
		}

		/// <summary>
		/// Each attempt that still contains a ready-made combo is rejected before counting.
		/// Otherwise the attempt is accepted when the number of possible moves, and of moves with a
		/// high-rank outcome, fall inside the config's min and max.
		/// </summary>
		public void ShuffleBoard()
		{
			int tries = 0;
			while (tries++ < MAX_SHUFFLE_TRIES)
			{
				board.Shuffle(Random);
				var combos = BoardAnalyzer.GetAllCombos(this);
				if (combos.Count > 0)
				{
					continue;
				}
				currentPossibleMoves = BoardAnalyzer.GetPossibleMoves(board);
				int moveCount = currentPossibleMoves.Count;
				// Counts moves that have at least one high-rank outcome, not the outcomes
				// themselves.
				int boardSpecialCount = currentPossibleMoves.Count(move => move.outcomes.Any(outcome => outcome.isHighRank));
				if (moveCount <= configData.spawnEngine.initialWantedPossibleMatchesMax
					&& moveCount >= configData.spawnEngine.initialWantedPossibleMatchesMin
					&& boardSpecialCount <= configData.spawnEngine.initialWantedPossibleSpecialMatchesMax
					&& boardSpecialCount >= configData.spawnEngine.initialWantedPossibleSpecialMatchesMin
					)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Players are started first. When a game-start board event exists and has a listener, the
		/// first turn starts only from that event's done callback, after the board's own callback.
		/// </summary>
		public void StartGame(bool runBoardEvents = true)
		{
			CurrentGameState = GameState.StartingGame;
			foreach ( PlayerControl player in players ) {
				player.StartGame();
			}

			var boardEventData = runBoardEvents ? board.onGameStart(this) : null;
			if(boardEventData != null && onBoardEvent != null) {
				var response = new BoardEventResponse {
					boardEventData = boardEventData, 
					onDoneCallback = () => {
						if(boardEventData.callback != null)
							boardEventData.callback();
						StartTurn();
					}
				};
				onBoardEvent(response);
			} else {
				StartTurn();
			}
		}

		/// <summary>
		/// Index 0 gives a Player1 win and any other index a Player2 win; concede picks the concede
		/// variant over the technical one.
		/// </summary>
		public void SetTechnicalWin(int playerIndex, bool concede)
		{
			if(playerIndex == 0)
				CurrentGameState = concede ? GameState.Player1ConcedeWin : GameState.Player1TechnicalWin;
			else
				CurrentGameState = concede ? GameState.Player2ConcedeWin : GameState.Player2TechnicalWin;

			if (gameRules.isTimer)
			{
				turnTimer.Dispose();
			}

			EndGame(CurrentGameState);
		}

		/// <summary>
		/// Sets the result, ends the game for both players, stops the timer and notifies onGameEnd.
		/// </summary>
		void EndGame(GameState result)
		{
			CurrentGameState = result;
			foreach (PlayerControl player in players)
			{
				player.EndGame();
			}
			if (gameRules.isTimer)
			{
				turnTimer.Stop();
			}

			if (onGameEnd != null)
			{
				onGameEnd();
			}
		}

		/// <summary>
		/// With Moves at 0, a move in progress ends as a turn end. Outside MovePlaying, the
		/// EndingTurn state makes the next PlayerMoveEnd force Moves to 0 as well.
		/// </summary>
		public void EndCurrentTurn()
		{
			Moves = 0;
			gotExtraTurnDuringMove = false;
			if (CurrentGameState == GameState.MovePlaying)
			{
				PlayerMoveEnd();
			}
			else
			{
				CurrentGameState = GameState.EndingTurn;
			}
		}

		/// <summary>
		/// Validates and applies a swap, collects the resulting combos, may spend a move, and hands
		/// off to the swap listener. Destruction or the end of the move follows through the
		/// response callback.
		/// </summary>
		public void PerformSwap(Point position1, Point position2, bool isPlayerMove = true)
		{
			if(!isAISimulation && spawningEngine != null)
				spawningEngine.ResetChainComboReduction();
			CurrentGameState = GameState.MoveEnd;
			List<ComboModel> combosToDestroy = new List<ComboModel>();

			// True means the swap is rejected: the rules do not allow any swap and the analyzer
			// finds no valid match.
			bool isMatchSwapRequired = !(gameRules.anySwapValid || BoardAnalyzer.IsValidMove(board, position1, position2));

			if (!isMatchSwapRequired)
			{
				isPerformedSwap = true;
				actionList.Add(new PlayerActionModel(currentPlayerIndex, actionList.Count, PlayerActionType.Swap, position1, position2));

				// Computed on the board before the swap is applied.
				SlotValueType? specialSlotType = BoardAnalyzer.GetSpecialOutcome(board, position1, position2);

				board.Swap(position1, position2);

				List<Point> comboCheckPositions;

				if (specialSlotType == null)
				{
					comboCheckPositions = new List<Point> {position1, position2};
				}
				else
				{
					// For a special outcome, position1 becomes a normal slot, position2 takes the
					// special type, and a SpecialSwap combo covering both cells is queued with
					// position2 as origin. Only position2 is then scanned for more combos.
					var swappedPositions = new List<Point>() {position1, position2};
					board[position1] = board[position1].ToSpecial(SlotValueType.Normal);
					board[position2] = board[position2].ToSpecial(specialSlotType.Value);
					combosToDestroy.Add(new ComboModel(ComboType.SpecialSwap, swappedPositions, position2));
					comboCheckPositions = new List<Point> {position2};
				}

				combosToDestroy.AddRange(BoardAnalyzer.GetAllCombos(this, comboCheckPositions));

				// Every combo records the swap that caused it.
				foreach (var combo in combosToDestroy)
					combo.swap = new Point[] {position1, position2};

				// Under explosionOnMatch, each straight row or column combo is replaced by an
				// Ability combo over the plus shape around its center.
				if (gameRules.explosionOnMatch)
				{
					for (int i = 0; i < combosToDestroy.Count; i++)
					{
						var combo = combosToDestroy[i];
						if (combo.type == ComboType.ComboRow || combo.type == ComboType.ComboColumn)
						{
							var center = combo.GetCenter();
							combosToDestroy[i] = new ComboModel(ComboType.Ability, Board.GetPlus(center, true, true), center, SpecialAbilityType.None);
							combo.swap = null;
						}
					}
				}

				// Only player moves cost a move, and only under reduceMoveOnValidSwap; clearing
				// the flag lets this move earn a new extra move.
				if (isPlayerMove && gameRules.reduceMoveOnValidSwap)
				{
					Moves--;
					gotExtraTurnDuringMove = false;
				}

				var response = new ValidSwapResponse();
				response.position1 = position1;
				response.position2 = position2;
				response.specialResult = specialSlotType;
				// A swap that makes no combo ends the move after the swap; otherwise destruction
				// starts at chain level 0.
				if (combosToDestroy.Count == 0)
				{
					response.afterSwapCallback = () => PlayerMoveEnd();
				} 
				else
				{
					response.combosToDestroy = combosToDestroy;
					response.afterSwapCallback = () => DestroyMatches(combosToDestroy, 0);
				}

				if (passiveAbility != SpecialAbilityType.None)
				{
					isUsePassive = true;
				}

				// A listener must call afterSwapCallback for the game to continue.
				if (onPlayerSwappedValid != null)
				{
					onPlayerSwappedValid(response);
				}
				else
				{
					response.afterSwapCallback();
				}
			}
			else
			{
				// The board is not changed, no action is recorded and Moves stays the same; after
				// the rollback PlayerMoveEnd starts a new move while moves remain.
				InvalidSwapResponse response = new InvalidSwapResponse();
				response.position1 = position1;
				response.position2 = position2;
				response.postRollbackCallback = PlayerMoveEnd;
				if (onPlayerSwappedInvalid != null)
				{
					onPlayerSwappedInvalid(response);
				}
				else
				{
					response.postRollbackCallback();
				}
			}
		}

		/// <summary>
		/// A raw swap for abilities: no validity check, no combo scan and no action record here.
		/// </summary>
		public void PerformAbilitySwap(Point position1, Point position2)
		{
			CurrentGameState = GameState.MoveEnd;
			isPerformedSwap = true;
			board.Swap(position1, position2);
		}

		/// <summary>
		/// Without a listener the done callback runs at once.
		/// </summary>
		public void PerformAutoMatch(AutoMatchResponse response)
		{
			if (onAutoMatchPerformed != null)
				onAutoMatchPerformed(response);
			else response.onDoneCallback();
		}

		/// <summary>
		/// There is no fallback here: without a listener nothing calls back and the flow waits.
		/// </summary>
		public void ActivateMemoryGame(MemoryGameActivateResponse response) {
			if (onMemoryGameActivate != null)
				onMemoryGameActivate(response);
		}

		/// <summary>
		/// Sets the passive, re-attaches the swap handler and clears isUsePassive. onAbilityPassive
		/// is invoked without a null check, and its done callback ends the move.
		/// </summary>
		public void PerformPassiveAbility(SpecialAbility ability)
		{
			CurrentPlayer.swapped = OnPlayerPlayedSwap;
			passiveAbility = ability.Type;
			passiveActivatedThisMove = true;
			isUsePassive = false;
			onAbilityPassive(new AbilityPassiveResponse()
			{
				onDoneCallback = PlayerMoveEnd,
				player = CurrentPlayer,
				ability = ability
			});
		}

		/// <summary>
		/// Sets the passive without raising an event or re-wiring the player.
		/// </summary>
		public void SetPassiveAbility(SpecialAbility ability)
		{
			passiveAbility = ability.Type;
			passiveActivatedThisMove = true;
		}

		/// <summary>
		/// Runs as PlayerMoveEnd's done callback. It applies a delayed passive use when a swap
		/// consumed the passive, then removes the ability with EndTurn or PlayerMoveStart as the
		/// follow-up, and resets both fields. With no passive set it does nothing.
		/// </summary>
		void RemovePassiveAbility()
		{
			if (passiveAbility != SpecialAbilityType.None)
			{
				if (isUsePassive)
				{
					if (CurrentPassiveAbility.DelayUse)
					{
						CurrentPlayer.UsePassiveAbility();
					}
				}

                // NoAction leaves the follow-up null.
                Action afterUseAction = null;
                switch (removePassiveAbilityCallback)
                {
                    case PostPassiveAction.EndTurn:
                        afterUseAction = EndTurn;
                        break;
                    case PostPassiveAction.PlayerMoveStart:
                        afterUseAction = PlayerMoveStart;
                        break;
                }

                CurrentPlayer.ability.Remove(this, afterUseAction);
				passiveAbility = SpecialAbilityType.None;
				removePassiveAbilityCallback = PostPassiveAction.NoAction;
			}
		}

		/// <summary>
		/// The in-play check runs before ability.Activate. Once the listener calls back, position
		/// abilities wait for clicks, swap abilities wait for swaps, and abilities that need
		/// neither are used at once.
		/// </summary>
		public void PerformAbilityActivated(SpecialAbility ability)
		{
			if(!isAISimulation && spawningEngine != null)
				spawningEngine.ResetChainComboReduction();
			if(!isAISimulation && gameRules.isTimer) {
				// if a special ability is already in play no extra time will be added to the timer from this activation
				if(SpecialAbilityInPlay == null) {
					AddExtraTime(configData.specialAbilities.GetConfig(ability.Type).timeAdditionOnActivate);
				}
			}

			ability.Activate(this);
			LastMoveTimeEstimation += TimeEstimation.AbilityActivateTime(ability.Type);
			var response = new AbilityActivateResponse();
			CurrentPlayer.abilityDeactivated = OnPlayerAbilityDeactivated;
			response.player = CurrentPlayer;
			response.ability = ability;
			response.onDoneCallback = () =>
			{
				// An ability needing both a position and a swap gets both handlers.
				if (ability.IsRequiredPosition()) CurrentPlayer.clicked = OnPlayerAbilityClick;
				if (ability.IsRequiredSwap()) CurrentPlayer.swapped = OnPlayerAbilitySwap;
				if (!ability.IsRequiredPosition() && !ability.IsRequiredSwap()) PerformUseAbility(ability);
			};
			onPlayerAbilityActivate(response);
		}

		/// <summary>
		/// Same flow as PerformAbilityActivated, but a board ability needs either a click or
		/// nothing. The onPlayerBoardAbilityActivate event is invoked without a null check.
		/// </summary>
		public void PerformBoardAbilityActivated(BoardAbility ability)
		{
			if(!isAISimulation && spawningEngine != null)
				spawningEngine.ResetChainComboReduction();
			ability.Activate(this);
			CurrentPlayer.abilityDeactivated = OnPlayerAbilityDeactivated;
			LastMoveTimeEstimation += TimeEstimation.AbilityActivateTime(ability.Type);

			var response = new AbilityActivateResponse() {
				player = CurrentPlayer, 
				ability = ability,
				onDoneCallback = () => {
					if(ability.IsRequiredPosition()) {
						// Each click is routed to OnPlayerBoardAbilityUse with the ability
						// captured here.
						CurrentPlayer.clicked = position => {
							OnPlayerBoardAbilityUse(ability, position);
						};
					} else {
						PerformUseBoardAbility(ability);
					}
				}
			};

			if(!isAISimulation && gameRules.isTimer) {
				// if a board ability is already in play no extra time will be added to the timer from this activation
				if (BoardAbilityInPlay == null){
					AddExtraTime(configData.boardAbilities.GetConfig(ability.Type).timeAdditionOnActivate);
				}
			}

			onPlayerBoardAbilityActivate(response);
		}

		/// <summary>
		/// onPlayerAbilityDeactivate is invoked without a null check, then the move ends.
		/// </summary>
		public void PerformAbilityDectivated()
		{
			onPlayerAbilityDeactivate();
			PlayerMoveEnd();
		}

		/// <summary>
		/// Use-time bonus is added at once. The ability itself runs only in the done callback,
		/// followed by a step bonus of Steps × timeAdditionOnStep, e.g. 3 steps at 0.5 s add 1.5 s.
		/// </summary>
		public void PerformUseAbility(SpecialAbility ability)
		{
			if(!isAISimulation && spawningEngine != null)
				spawningEngine.ResetChainComboReduction();
			CurrentGameState = GameState.MoveEnd;
			LastMoveTimeEstimation += TimeEstimation.AbilityUseTime(ability.Type);

			var response = new AbilityUseResponse();
			response.ability = ability;
			response.onDoneCallback = () => {
				ability.Use(this);
				if(!isAISimulation && gameRules.isTimer) {
					AddExtraTime(ability.Steps * configData.specialAbilities.GetConfig(ability.Type).timeAdditionOnStep);
				}
			};

			if(!isAISimulation && gameRules.isTimer) {
				AddExtraTime(configData.specialAbilities.GetConfig(ability.Type).timeAdditionOnUse);
			}

			CurrentPlayer.UseSpecialAbility(ability);
			onPlayerAbilityUse(response);
		}

		/// <summary>
		/// Abilities without a position run Use at once and end the move in the callback. Position
		/// abilities run Use only in the callback and do not end the move here.
		/// </summary>
		public void PerformUseBoardAbility(BoardAbility ability)
		{
			if(!isAISimulation && spawningEngine != null)
				spawningEngine.ResetChainComboReduction();
			CurrentGameState = GameState.MoveEnd;
			LastMoveTimeEstimation += TimeEstimation.AbilityUseTime(ability.Type);

			var response = new AbilityUseResponse();
			response.ability = ability;
			if(!ability.IsRequiredPosition()) ability.Use(this);
			response.onDoneCallback = () =>
			{
				if (ability.IsRequiredPosition()) ability.Use(this);
				else
				{
					PlayerMoveEnd();
				}
			};

			if(!isAISimulation && gameRules.isTimer) {
				AddExtraTime(configData.boardAbilities.GetConfig(ability.Type).timeAdditionOnUse);
			}

			CurrentPlayer.UseBoardAbility(ability);
			onPlayerBoardAbilityUse(response);
		}

		/// <summary>
		/// Wraps a single combo so it takes the list path.
		/// </summary>
		public void DestroyMatches(ComboModel comboToDestroy, int chainReaction = 0, Action onDoneCallback = null) {
			DestroyMatches(new List<ComboModel> { comboToDestroy }, chainReaction, onDoneCallback);
		}

		/// <summary>
		/// Destroys one batch of combos and scores it. It adds energy, creates specials, may grant
		/// an extra move, drops and refills slots, then rescans. The response callback chains to
		/// the next cascade step, a delayed batch, or the end of the move.
		/// </summary>
		public void DestroyMatches(List<ComboModel> combosToDestroy, int chainReaction = 0, Action onDoneCallback = null)
		{
			// In cascades, each non-special combo's origin is re-drawn at random among its
			// positions that are not BoardSpecial and have the same hit points as the current
			// origin.
			if (chainReaction > 0)
			{
				if(!isAISimulation)
					GameDebugger.Log("chain reaction");

				// Gravity/Flip does a poor job when combo origins overlap one combo might be turned into a special for an overlapping one, this will correct that
				foreach (var combo in combosToDestroy)
				{
					if (!combo.isSpecialRank)
					{
						combo.isChainReaction = true;

						List<Point> comboPositionClone = combo.positions.Where(p => board[p].value != SlotValueType.BoardSpecial && board[p].hitPoints == board[combo.origin].hitPoints).ToList();
						if (comboPositionClone.Count > 0)
							combo.origin = comboPositionClone.Sample(Random);
					}
				}
			}

			var response = new DestructionResponse();
			response.slotsDestroyed = new List<SlotModel>();
			// Counted before area-of-effect combos are appended, so only the batch given in is
			// counted.
			currentMoveStats.matches += combosToDestroy.Count;

			// Keeps positions whose slot is damageable and has more than one hit point or
			// auto-destructs; Manual combos keep all their positions. Shared cells appear once.
			List<Point> combosPositions = combosToDestroy.SelectMany(combo => combo.positions.Where(p => (Board[p].damageable && (Board[p].hitPoints > 1 || Board[p].autoDestruct)) || combo.type == ComboType.Manual)).Distinct().ToList();
			List<SlotValueType> specialsDestroyed = new List<SlotValueType>();
			// Specials hit by this batch add their own area combos and fill specialsDestroyed.
			List<ComboModel> areaOfEffectCombosDestroyed = BoardAnalyzer.GetAreaOfEffectDestructionSlots(board, combosPositions, currentPlayerIndex, this, specialsDestroyed);
			combosToDestroy.AddRange(areaOfEffectCombosDestroyed);
			combosPositions.AddRange(areaOfEffectCombosDestroyed.SelectMany(combo => combo.positions));

			// The board may replace the combo list and decides deferFallPieces.
			combosToDestroy = Board.BeforeCombosDestroy(this, combosToDestroy, out response.deferFallPieces);
            CurrentPlayer.BeforeCombosDestroy(combosToDestroy);

			// Deduplicated again because area combos can overlap the original positions.
			combosPositions = combosPositions.Distinct().ToList();
			foreach (Point position in combosPositions)
			{
				response.slotsDestroyed.Add(Board[position]);
			}

			// DoubleScore doubles each combo's Score here; the summed slot score is doubled
			// separately in CalculateDestructionScoreAndMeter.
			if(passiveAbility != SpecialAbilityType.None && passiveAbility == SpecialAbilityType.DoubleScore) {
				foreach(var combo in combosToDestroy) {
					combo.Score *= 2;
				}
			}
			// Runs before DamageSlots, so scores and hit points are read before damage.
			CalculateDestructionScoreAndMeter(combosToDestroy, combosPositions, out response.score, out response.energyGivenPositions);

			board.DamageSlots(combosPositions, isAISimulation);

			// Runs after damage, so a special is placed only where the origin slot is down to one
			// hit point or fewer.
			List<Point> newSpecialItemsAdded = MakeSpecialSlots(combosToDestroy);
			bool gotExtraMove = false;
			// An extra move needs no ability used this move, none already earned, the rule enabled
			// and fewer moves left than the turn's maximum.
			if (!CurrentPlayer.IsAbilityUsedThisMove && !gotExtraTurnDuringMove && gameRules.extraMoveEnabled && Moves < gameRules.movesPerTurn)
			{
				var specialCombo = GetExtraMoveCombo(combosToDestroy);
				if (specialCombo == null) specialCombo = Board.GetExtraMoveCombo(this, combosToDestroy);

				if (specialCombo != null)
				{
					gotExtraTurnDuringMove = true;
					gotExtraMove = true;
					specialCombo.isExtraMove = true;
					Moves++;
					if(!isAISimulation && gameRules.isTimer) {
						// Near the end of the timer the bonus tops time up to a fixed value: with
						// 2 s left and a 5 s setting, 3 s are added.
						if(gameRules.conditionalTimeBonus) {
							if(turnTimer.RemainingTime() < configData.lastSecondsThreshold)
								AddExtraTime(configData.timeAddedExtraMoveLastSeconds - turnTimer.RemainingTime());
							else
								AddExtraTime(configData.timeAddedExtraMove);
						}
						else {
							AddExtraTime(configData.timeAddedExtraMove);
						}
					}
				}
			}

			// Slots fall first; refills are skipped in simulation, which returns an empty list.
			List<SlotMove> moveList = board.DropSlotsDown();

			List<Point> refillPositions = !isAISimulation ? Board.RefillSlots(this, chainReaction > 0) : new List<Point>();

			// Under specialsAutoExplode, every special on the board except temporary ability
			// specials is queued as a one-cell combo.
			List<ComboModel> moreCombosToDestroy = BoardAnalyzer.GetAllCombos(this);
			if (gameRules.specialsAutoExplode) {
				var specials = Board.Where(p => p.IsSpecial && p.status != SlotStatusType.AbilityTempSpecial);
				foreach (var pos in specials) {
					moreCombosToDestroy.Add(new ComboModel(ComboType.Normal, new List<Point> { pos }, pos));
				}
			}
			response.isMoreToDestroy = moreCombosToDestroy.Count > 0;

			// More combos recurse at the next chain level. Otherwise, with an empty delayed queue,
			// the caller's callback or PlayerMoveEnd runs. Failing both, one delayed batch is
			// destroyed next.
			if (response.isMoreToDestroy)
			{
				response.onDoneCallback = () =>
					DestroyMatches(moreCombosToDestroy, chainReaction + 1, onDoneCallback);
			} else if (DelayedDestruction.Count == 0) {
				if (onDoneCallback == null)
					response.onDoneCallback = PlayerMoveEnd;
				else
					response.onDoneCallback = onDoneCallback;
			} else {
				response.onDoneCallback = () => DestroyMatches(DelayedDestruction.Dequeue(), chainReaction + 1, onDoneCallback);
			}

			response.stolen = combosToDestroy.Count(combo => combo.isStolen);
			response.combosToDestroy = combosToDestroy;
			response.positionsToDestroy = combosPositions;
			response.newSpecialItemsAdded = newSpecialItemsAdded;
			response.gotExtraMove = gotExtraMove;
			response.board = board;
			response.moveList = moveList;
			response.refillPositions = refillPositions;
			response.chainReaction = chainReaction;
			response.specialsDestroyed = specialsDestroyed;

			LastMoveTimeEstimation += TimeEstimation.DestroyTime(combosToDestroy, CurrentPlayer.ability?.Type ?? SpecialAbilityType.None);
			// Invoked without a null check; the cascade continues only when the listener calls
			// onDoneCallback.
			onDestroyed(response);
		}

		/// <summary>
		/// Queued batches wait until a cascade step finds no natural combos.
		/// </summary>
		public void AddDelayedDestruction(ComboModel combosToDestroy)
		{
			DelayedDestruction.Enqueue(new List<ComboModel> { combosToDestroy });
		}

		public void AddDelayedDestruction(List<ComboModel> combosToDestroy)
		{
			DelayedDestruction.Enqueue(combosToDestroy);
		}

		/// <summary>
		/// Each target cell gets a fresh SlotModel. With no given callback, ability-activated
		/// conversions end the move; other origins get no callback.
		/// </summary>
		public void ConvertSlots(ConversionModel conversionModel)
		{
			foreach (ConvertSlotModel conversion in conversionModel.conversions)
			{
				board[conversion.position] = new SlotModel(conversion.target);
			}
			var response = new ConversionResponse();
			if(conversionModel.doneCallback != null)
				response.onDoneCallback = conversionModel.doneCallback;
			else if(conversionModel.origin == ConversionOrigin.AbilityActivated)
				response.onDoneCallback = PlayerMoveEnd;
			response.conversionModel = conversionModel;

			if (onConvertion != null) onConvertion(response);
			else if (response.onDoneCallback != null) response.onDoneCallback();
		}

		/// <summary>
		/// Cells are replaced in place; the done callback is only the one supplied, if any.
		/// </summary>
		public void ConvertCells(CellsConversionModel cellsConversionModel)
		{
			foreach (ConvertCellModel conversion in cellsConversionModel.conversions)
				board.SetCell(conversion.position, new CellModel(conversion.newCell));
			var response = new CellsConversionResponse();
			if (cellsConversionModel.doneCallback != null)
				response.onDoneCallback = cellsConversionModel.doneCallback;

			response.cellsConversionModel = cellsConversionModel;

			if (onCellsConvertion != null) onCellsConvertion(response);
			else if (response.onDoneCallback != null) response.onDoneCallback();
		}

		/// <summary>
		/// Bound to the player's swapped delegate at move start.
		/// </summary>
		void OnPlayerPlayedSwap(Point position1, Point position2)
		{
			OnPlayerAction();
			PerformSwap(position1, position2, true);
		}

		/// <summary>
		/// The action is recorded before the player's events are disconnected and the ability
		/// activates.
		/// </summary>
		void OnPlayerAbilityActivated()
		{
			actionList.Add(new PlayerActionModel(currentPlayerIndex, actionList.Count, PlayerActionType.AbilityActivate, CurrentPlayer.ability.Type));
			OnPlayerAction();
			PerformAbilityActivated(CurrentPlayer.ability);
		}

		/// <summary>
		/// Records a deactivation with ability type None, then ends the move.
		/// </summary>
		void OnPlayerAbilityDeactivated()
		{
			actionList.Add(new PlayerActionModel(currentPlayerIndex, actionList.Count, PlayerActionType.AbilityDeactivate, SpecialAbilityType.None));
			OnPlayerAction();
			PerformAbilityDectivated();
		}

		void OnPlayerBoardAbilityActivated(BoardAbility boardAbility)
		{
			actionList.Add(new PlayerActionModel(currentPlayerIndex, actionList.Count, PlayerActionType.BoardAbilityActivate, boardAbility.Type));
			OnPlayerAction();
			PerformBoardAbilityActivated(boardAbility);
		}

		/// <summary>
		/// Point.MinValue forces use without filling a position. An invalid click is reported, but
		/// the action count is still checked, so the click handler is re-attached until enough
		/// valid input arrives.
		/// </summary>
		void OnPlayerAbilityClick(Point position)
		{
			actionList.Add(new PlayerActionModel(currentPlayerIndex, actionList.Count, PlayerActionType.AbilityUse, CurrentPlayer.ability.Type, position));
			OnPlayerAction();
			if (position == Point.MinValue)
			{
				PerformUseAbility(CurrentPlayer.ability);
				return;
			}
			if (!CurrentPlayer.ability.FillPosition(this, position))
			{
				if (onPlayerClickedInvalid != null)
				{
					onPlayerClickedInvalid(new InvalidClickResponse() { position1 = position });
				}
			}
			bool gotEnoughActions = CurrentPlayer.ability.GotEnoughUserActions();
			if (gotEnoughActions)
			{
				PerformUseAbility(CurrentPlayer.ability);
			}
			else
			{
				CurrentPlayer.clicked = OnPlayerAbilityClick;
			}
		}

		/// <summary>
		/// Valid and invalid ability swaps both finish through afterSwapCallback, which uses the
		/// ability or waits for another swap. Only valid ones change the board.
		/// </summary>
		void OnPlayerAbilitySwap(Point a, Point b)
		{
			actionList.Add(new PlayerActionModel(currentPlayerIndex, actionList.Count, PlayerActionType.Swap, a, b));
			OnPlayerAction();
			Action afterSwapCallback = () =>
			{
				if (CurrentPlayer.ability.GotEnoughUserActions())
				{
					PerformUseAbility(CurrentPlayer.ability);
				}
				else
				{
					CurrentPlayer.swapped = OnPlayerAbilitySwap;
				}
			};
			if (CurrentPlayer.ability.FillSwap(this,a,b))
			{
				PerformAbilitySwap(a, b);
				var response = new ValidSwapResponse() { position1 = a, position2 = b, afterSwapCallback = afterSwapCallback };
				if (onPlayerSwappedValid != null)
				{
					onPlayerSwappedValid(response);
				}
				else
				{
					response.afterSwapCallback();
				}
			}
			else
			{
				var response = new InvalidSwapResponse() { position1 = a, position2 = b, postRollbackCallback = afterSwapCallback };
				if (onPlayerSwappedInvalid != null)
				{
					onPlayerSwappedInvalid(response);
				}
				else
				{
					response.postRollbackCallback();
				}
			}
		}

		/// <summary>
		/// Like OnPlayerAbilityClick for board abilities; while waiting it re-attaches both the
		/// click and the deactivate handlers.
		/// </summary>
		void OnPlayerBoardAbilityUse(BoardAbility boardAbility, Point position)
		{
			actionList.Add(new PlayerActionModel(currentPlayerIndex, actionList.Count, PlayerActionType.BoardAbilityUse, boardAbility.Type, position));
			OnPlayerAction();
			if(!boardAbility.FillPosition(this, position)) {
				if (onPlayerClickedInvalid != null) {
					onPlayerClickedInvalid(new InvalidClickResponse() {position1 = position });
				}
			}

			bool gotEnoughActions = boardAbility.GotEnoughUserActions();
			if (gotEnoughActions) {
				PerformUseBoardAbility(boardAbility);
			} else {
				CurrentPlayer.abilityDeactivated = OnPlayerAbilityDeactivated;
				CurrentPlayer.clicked = p => {
					OnPlayerBoardAbilityUse(boardAbility, p);
				};
			}
		}

		/// <summary>
		/// Disconnecting means each handler must be re-wired to receive the next input; the time
		/// estimate restarts for each action.
		/// </summary>
		void OnPlayerAction()
		{
			CurrentPlayer.MadeMove();
			CurrentPlayer.DisconnectEvents();
			LastMoveTimeEstimation = 0;
		}

		/// <summary>
		/// Picks the board subclass named by the arena config and builds it from color and value
		/// matrices; unknown names fall back to the base BoardModel.
		/// </summary>
		BoardModel CreateBoard(ArenaItemConfig showConfig, SlotColor[,] boardSettings, SlotValueType[,] valueSettings, Dictionary<string, object> boardExtraData = null) {
			switch(showConfig.GetBoardModelName()) {
				case BoardModelName.FrozenFeudBoard:
					return new FrozenFeudBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.DustvilleDuelBoard:
					return new DustvilleDuelBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.PlunderPiratesBoard:
					return new PlunderPiratesBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.SombreroSlamBoard:
					return new SombreroSlamBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.JungleRumbleBoard:
					return new JungleRumbleBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.CandyWorldBoard:
					return new CandyWorldBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.CrystalCaveBoard:
					return new CrystalCaveBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.VegasViewsBoard:
					return new VegasViewsBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.FireworksFestivalBoard:
					return new FireworksFestivalBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.RocketRiotBoard:
					return new RocketRiotBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.DuckSeasonBoard:
					return new DuckSeasonBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.FunkyTilesBoard:
					return new FunkyTilesBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.BottomRowDisappearBoard:
					return new BottomRowDisappearBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.BullseyeBoard:
					return new BullseyeBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.BombsAwayBoard:
					return new BombsAwayBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.ExtraMovesBoard:
					return new ExtraMovesBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.TetrisBoard:
					return new TetrisBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.BuriedTreasureBoard:
					return new BuriedTreasureBoard(boardSettings, valueSettings, showConfig, boardExtraData);
				case BoardModelName.ColorBombBoard:
					return new ColorBombBoard(boardSettings, valueSettings, showConfig, boardExtraData);
			}
			return new BoardModel(boardSettings, valueSettings, showConfig, boardExtraData);
		}

		/// <summary>
		/// Same mapping as above, but built from saved slot and cell arrays, as Rebuild needs.
		/// </summary>
		BoardModel CreateBoard(ArenaItemConfig showConfig, SlotModel[,] slots, CellModel[,] cells, Dictionary<string, object> boardExtraData = null) {
			switch(showConfig.GetBoardModelName()) {
				case BoardModelName.FrozenFeudBoard:
					return new FrozenFeudBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.DustvilleDuelBoard:
					return new DustvilleDuelBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.PlunderPiratesBoard:
					return new PlunderPiratesBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.SombreroSlamBoard:
					return new SombreroSlamBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.JungleRumbleBoard:
					return new JungleRumbleBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.CandyWorldBoard:
					return new CandyWorldBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.CrystalCaveBoard:
					return new CrystalCaveBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.VegasViewsBoard:
					return new VegasViewsBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.FireworksFestivalBoard:
					return new FireworksFestivalBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.RocketRiotBoard:
					return new RocketRiotBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.DuckSeasonBoard:
					return new DuckSeasonBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.FunkyTilesBoard:
					return new FunkyTilesBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.BottomRowDisappearBoard:
					return new BottomRowDisappearBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.BullseyeBoard:
					return new BullseyeBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.BombsAwayBoard:
					return new BombsAwayBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.ExtraMovesBoard:
					return new ExtraMovesBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.TetrisBoard:
					return new TetrisBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.BuriedTreasureBoard:
					return new BuriedTreasureBoard(slots, cells, showConfig, boardExtraData);
				case BoardModelName.ColorBombBoard:
					return new ColorBombBoard(slots, cells, showConfig, boardExtraData);
			}
			return new BoardModel(slots, cells, showConfig, boardExtraData);
		}

		/// <summary>
		/// When possible moves are at or below boardMatchesForReshuffle, the board is shuffled and
		/// this method runs again from the shuffle callback, which re-checks the new board.
		/// Otherwise per-move state is reset, the player's handlers are wired and the move is
		/// announced.
		/// </summary>
		void PlayerMoveStart()
		{
			isPerformedSwap = false;
			gotExtraTurnDuringMove = false;
			currentPossibleMoves = BoardAnalyzer.GetPossibleMoves(board);
			// With boardMatchesForReshuffle 0, a reshuffle happens only when no move at all
			// exists.
			if (currentPossibleMoves.Count <= gameRules.boardMatchesForReshuffle)
			{
				ShuffleBoard();
				var shuffleResponse = new ShuffleResponse();
				shuffleResponse.board = board;
				shuffleResponse.onDoneCallback = PlayerMoveStart;
                shuffleResponse.shuffleReason = global::Match3Engine.Match3Engine.Data.ShuffleReason.NoMoreMoves;
				if (onShuffleBoard != null)
				{
					onShuffleBoard(shuffleResponse);
				}
				else
				{
					shuffleResponse.onDoneCallback();
				}
				return;
			}

			AccumulatedMoveScore = 0;
			currentMoveStats = new MoveStats();
			CurrentPlayer.StartMove();
			CurrentPlayer.swapped = OnPlayerPlayedSwap;
			CurrentPlayer.abilityActivated = OnPlayerAbilityActivated;
			CurrentPlayer.boardAbilityActivated = OnPlayerBoardAbilityActivated;

			var response = new PlayerMoveStartResponse();
			response.player = CurrentPlayer;

			// Set before the board hook runs, so EndCurrentTurn during the event already sees a
			// move in progress.
			CurrentGameState = GameState.MovePlaying;

			var boardEventData = Board.onMoveStart(this);
			if(boardEventData != null && onBoardEvent != null && !isAISimulation) {
				var boardEventResponse = new BoardEventResponse {
					boardEventData = boardEventData, 
					onDoneCallback = () => {
						if(boardEventData.callback != null)
							boardEventData.callback();
						onPlayerMoveStart(response);
					}
				};
				onBoardEvent(boardEventResponse);
			} else {
				onPlayerMoveStart(response);
			}
		}

		/// <summary>
		/// Public entry to the private end-of-move step.
		/// </summary>
		public void EndMove()
		{
			PlayerMoveEnd();
		}

		/// <summary>
		/// Decides between the next move and EndTurn, or first removes the passive. A move-start
		/// board event delays onPlayerMoveStart. A move-end board event takes the place of
		/// onPlayerMoveEnd, and its done callback runs only the board's own callback.
		/// </summary>
		void PlayerMoveEnd()
		{
			if(CurrentGameState == GameState.EndingTurn)
				Moves = 0;
			else
				CurrentGameState = GameState.MoveEnd;

			// The turn ends when no moves remain, e.g. after the last move-costing swap or after
			// EndCurrentTurn.
			bool turnEnded = Moves <= 0;
			CurrentPlayer.DisconnectEvents();
			CurrentPlayer.EndMove();
			var response = new PlayerMoveEndResponse();
			response.player = CurrentPlayer;
			response.turnEnded = turnEnded;
			response.moveStats = currentMoveStats;
			// The passive is removed at turn end, or after a later move for Move-scoped passives;
			// in the move that set it, passiveActivatedThisMove keeps it.
			if (passiveAbility != SpecialAbilityType.None && (turnEnded || (!passiveActivatedThisMove && CurrentPassiveAbility.Scope == SpecialAbility.PassiveAbilityScope.Move)))
			{
				response.onDoneCallback = RemovePassiveAbility;
				removePassiveAbilityCallback = turnEnded ? PostPassiveAction.EndTurn : PostPassiveAction.PlayerMoveStart;
			}
			else
			{
				passiveActivatedThisMove = false;
				response.onDoneCallback = turnEnded ? EndTurn : (Action)PlayerMoveStart;
			}

			BoardEventModel boardEventData = Board.onMoveEnd(this);
			if(boardEventData != null && onBoardEvent != null) {
				var boardEventResponse = new BoardEventResponse() {
					boardEventData = boardEventData,
					onDoneCallback = () => {
						if(boardEventData.callback != null)
							boardEventData.callback();
					}
				};
				onBoardEvent(boardEventResponse);
			} else {
				onPlayerMoveEnd(response);
			}
		}

		/// <summary>
		/// Returns the first combo of type Five, RShape, FourRow or FourColumn, or null.
		/// </summary>
		public ComboModel GetExtraMoveCombo(List<ComboModel> combosToDestroy)
		{
			return combosToDestroy.Find(combo => combo.type == ComboType.Five || combo.type == ComboType.RShape || combo.type == ComboType.FourRow || combo.type == ComboType.FourColumn);
		}

		/// <summary>
		/// Only combos carrying a special value create one, and only where the origin slot has at
		/// most one hit point; the new slot is tagged with the current player's index.
		/// </summary>
		List<Point> MakeSpecialSlots(List<ComboModel> combosToDestroy)
		{
			var combosWithScvOrigin = combosToDestroy.Where(combo => combo.specialValueCreated.HasValue).ToList();
			List<Point> positions = new List<Point>();
			foreach(var combo in combosWithScvOrigin) {
				if(board[combo.origin].hitPoints <= 1) {
					board[combo.origin] = new SlotModel(combo.specialValueCreated.Value) { relatedPlayerIndex = (byte)CurrentPlayer.Index };
					positions.Add(combo.origin);
				}
			}

			return positions;
		}

		/// <summary>
		/// Adds energyMult per energy-giving position until the player's maximum is reached. The
		/// last step can pass it: at 8 of 10 with energyMult 3, one position gives 11. Score sums
		/// slot scores of cells with hit points left, doubled on Double cells.
		/// </summary>
		void CalculateDestructionScoreAndMeter(List<ComboModel> combosToDestroy, List<Point> positionsToDestroy, out int score, out List<Point> energyGivenPositions)
		{
			energyGivenPositions = new List<Point>();
			int maxEnergy = CurrentPlayer.EnergyToAbility;

			if (IsCanChargeAbility)
			{
				if (CurrentPlayer.Energy < maxEnergy)
				{
					foreach (Point position in board.GetEnergyGivenPositions(this, combosToDestroy, positionsToDestroy))
					{
						energyGivenPositions.Add(position);
						CurrentPlayer.Energy += gameRules.energyMult;
						if (CurrentPlayer.Energy >= maxEnergy)
						{
							break;
						}
					}
				}
			}

			// E.g. two slots worth 10, one on a Double cell, give 30, or 60 with DoubleScore.
			score = positionsToDestroy.Sum(position => 
				Board[position].hitPoints > 0 
					? (board.cells[position.x, position.y].cellType == CellType.Double ? Board[position].score * 2 : Board[position].score) 
					: 0);
			if(passiveAbility != SpecialAbilityType.None && passiveAbility == SpecialAbilityType.DoubleScore) {
				score = score * 2;
			}
			CurrentPlayer.Score += score;
			currentMoveStats.score += score;
			AccumulatedTurnScore += score;
			AccumulatedMoveScore += score;
		}

		/// <summary>
		/// Turns is decremented at each turn end, so an even Turns marks the first turn of a round;
		/// with 6 turns, resets happen at 6, 4 and 2.
		/// </summary>
		void StartTurn(bool runBoardEvents = true)
		{
			CurrentGameState = GameState.WaitingToStartTurn;
			AccumulatedTurnScore = 0;
			// At the start of a new round reset both scores
			if (Math.Abs(Turns) % 2 == 0 && (gameRules.winByRounds || (gameRules.winByBestRound && !isTieBreaker)))
				players[0].Score = players[1].Score = 0;
			CurrentPlayer.TakeTurn();
			// The turn always starts with the full movesPerTurn.
			Moves = gameRules.movesPerTurn;
			StartTurnResponse response = new StartTurnResponse();
			response.player = CurrentPlayer;
			// The timer starts only here, after listeners finish the turn-start presentation.
			response.onDoneCallback = () =>
			{
				CurrentGameState = GameState.TurnPlaying;
				if (gameRules.isTimer)
				{
					turnTimer.Start(gameRules.timePerTurn + TimePerTurnModifierInSeconds);
				}
				PlayerMoveStart();
			};
			// After a board event the method re-enters with false, so turn setup runs again but
			// the board event and reshuffle are skipped.
			BoardEventModel boardEventData = runBoardEvents ? Board.onTurnStart(this) : null;
			if (boardEventData != null && onBoardEvent != null && !isAISimulation)
			{
				var boardEventResponse = new BoardEventResponse()
				{
					boardEventData = boardEventData,
					onDoneCallback = () =>
					{
						if (boardEventData.callback != null)
							boardEventData.callback();
						StartTurn(false);
					}
				};
				onBoardEvent(boardEventResponse);
			}
			else if (gameRules.reshuffleEveryTurn & runBoardEvents)
			{
				ShuffleBoard();
				var shuffleResponse = new ShuffleResponse();
				shuffleResponse.board = board;
				shuffleResponse.onDoneCallback = () =>
				{
					onTurnStart(response);
				};
                shuffleResponse.shuffleReason = global::Match3Engine.Match3Engine.Data.ShuffleReason.MatchRule;
				if (onShuffleBoard != null)
				{
					onShuffleBoard(shuffleResponse);
				}
				else
				{
					shuffleResponse.onDoneCallback();
				}
			}
			else
			{
				onTurnStart(response);
			}
		}

		/// <summary>
		/// Checks idle play first, then counts the turn and applies the rule set's win checks. The
		/// default follow-up is the next player's turn. A decided game ends through
		/// CalculateEndGame, and a tie on the last turn sets the tie-breaker flag instead.
		/// </summary>
		void EndTurn()
		{
			// Logs through the debugger assert; this method itself does not stop when the state
			// differs.
			GameDebugger.Assert(CurrentGameState == GameState.MoveEnd, "Logic -> Ending turn while Move not ended! [CurrentGameState: {0}]", CurrentGameState);
			Moves = 0;
			CurrentGameState = GameState.EndingTurn;
			if (gameRules.isTimer)
			{
				turnTimer.Stop();
			}
			CurrentPlayer.EndTurn();
			EndTurnResponse response = new EndTurnResponse();
			if (CurrentPlayer.IdleTurnsCount == MAX_IDLE_TURNS && !CurrentPlayer.HasPlayedThisTurn) {
				var result = CurrentPlayer == players[0] ? GameState.Player2TechnicalWin : GameState.Player1TechnicalWin;
				GameDebugger.Log($"Game ended due to max idle turns reached (idle turn count is {CurrentPlayer.IdleTurnsCount}, max is {MAX_IDLE_TURNS})");
				response.onDoneCallback = () => EndGame(result);
			} else {
				Turns--;
				response.onDoneCallback = SetNextPlayer;
				if (gameRules.winByRounds)
				{
					// A round closes when Turns becomes even; on equal scores both players win the
					// round.
					if (Math.Abs(Turns) % 2 == 0)
					{
						if ((players[0].Score >= players[1].Score))
							players[0].RoundsWon += 1;
						if ((players[1].Score >= players[0].Score))
							players[1].RoundsWon += 1;

						if (Turns > 0)
						{
							// The game ends early when the leader cannot be caught: with Turns 4,
							// two rounds remain, and a 3-0 lead ends it.
							int roundDiff = Math.Abs(players[0].RoundsWon - players[1].RoundsWon);
							int roundsLeft = Turns / 2;

							if (roundsLeft < roundDiff)
								response.onDoneCallback = CalculateEndGame;
						}
						else if (players[0].RoundsWon == players[1].RoundsWon)
						{
							// A tie with Turns at 0 starts a tie-breaker; play continues with
							// Turns going negative, which is why Math.Abs is used above.
							response.isTieBreaker = Turns == 0;
							isTieBreaker = response.isTieBreaker;
						}
						else
							response.onDoneCallback = CalculateEndGame;
					}
				}
				else if (gameRules.winByBestRound)
				{
					// Best-round games keep each player's highest per-round score and compare
					// those when turns run out.
					CurrentPlayer.MaxRoundScore = Math.Max(CurrentPlayer.MaxRoundScore, CurrentPlayer.Score);
					if (Math.Abs(Turns) % 2 == 0)
					{
						if (Turns <= 0)
						{
							if (players[0].MaxRoundScore == players[1].MaxRoundScore)
							{
								response.isTieBreaker = Turns == 0;
								isTieBreaker = response.isTieBreaker;
							}
							else
								response.onDoneCallback = CalculateEndGame;
						}
					}
				}
				else if (Math.Abs(Turns) % 2 == 0 && Turns <= 0)
				{
					// Score games end once turns are used up and scores differ; a tie at exactly 0
					// starts a tie-breaker.
					if (players[0].Score == players[1].Score)
					{
						response.isTieBreaker = Turns == 0;
						isTieBreaker = response.isTieBreaker;
					}
					else
						response.onDoneCallback = CalculateEndGame;
				}
			}
			onTurnEnd(response);
		}

		/// <summary>
		/// Comparisons are strict, so equal values give Player2Win.
		/// </summary>
		void CalculateEndGame()
		{
			GameState result = gameRules.winByRounds
				? players[0].RoundsWon > players[1].RoundsWon ? GameState.Player1Win : GameState.Player2Win
				: gameRules.winByBestRound
					? players[0].MaxRoundScore > players[1].MaxRoundScore
						? GameState.Player1Win
						: GameState.Player2Win
					: players[0].Score > players[1].Score ? GameState.Player1Win : GameState.Player2Win;
			GameDebugger.Log("Game ended due to calculateEndGame call");
			EndGame(result);
		}

		/// <summary>
		/// Only the index changes before StartTurn; the round and tie logic lives in EndTurn.
		/// </summary>
		void SetNextPlayer()
		{
			LastMoveTimeEstimation += TimeEstimation.NextTurn();
			currentPlayerIndex = (currentPlayerIndex + 1) % 2;
			StartTurn();
		}

		/// <summary>
		/// Walks backward and stops at the first action by a different player, then reverses. This
		/// returns the most recent player's unbroken run in order, or an empty list.
		/// </summary>
		public List<PlayerActionModel> GetLastPlayerActions()
		{
			List<PlayerActionModel> actions = new List<PlayerActionModel>();
			int? lastPlayerIndex = null;
			for (int i = actionList.Count - 1; i >= 0; --i)
			{
				PlayerActionModel action = actionList[i];
				if(lastPlayerIndex != null && lastPlayerIndex != action.playerIndex)
				{
					break;
				}
				lastPlayerIndex = action.playerIndex;
				actions.Add(action);
			}
			actions.Reverse();
			return actions;
		}

		/// <summary>
		/// Needs a turn timer to exist. With a non-local timer, time is added even after it has run
		/// out.
		/// </summary>
		public void AddExtraTime(float timeAdded)
		{
			if(turnTimer.RemainingTime() > 0 || !localTimer) {
				turnTimer.Add(timeAdded);
			}
		}

		/// <summary>
		/// Combines the score lead with an estimate for moves. With scores 100 and 80, odd Turns,
		/// Moves 2 and an estimate of 10, the result is 20 + 20 = 40. The sign flips when the
		/// player asked about is not the current player.
		/// </summary>
		public int GetScoreDifference(int playerIndex)
		{
			PlayerControl player = players[playerIndex];
			PlayerControl opponent = players[playerIndex == 0 ? 1 : 0];
			int scoreDiff = player.Score - opponent.Score;
			int moveScoreEstimate = configData.spawnEngine.moveScoreEstimate;
			int movesScore = Turns % 2 == 0 ? -(gameRules.movesPerTurn - Moves) * moveScoreEstimate : Moves * moveScoreEstimate;
			int result = scoreDiff + movesScore;
			result *= CurrentPlayer.Index == playerIndex ? 1 : -1;
			return result;
		}

		/// <summary>
		/// Shared by all instances and read by PrepareGame to number games.
		/// </summary>
		public static long GameCount = 0;
	}
}
