/*
 * Writes one debug line for each GameLogic event it listens to. The constructor subscribes
 * handlers to the logic's events, and every handler ignores its response argument. Each handler
 * passes only its own name to ToDebug. ToDebug tags that name with the prefix, the logic's
 * GameIndex and the current player's name before handing it to GameDebugger.Log.
 */
using Match3Engine.SpecialAbilities;

namespace Match3Engine
{
	// Helper / Debug tool
	public class GameLog
	{
		public GameLogic logic;
		public string prefix;
		
		/// <summary>
		/// Subscribes immediately, so logging starts as soon as the object exists. The logic
		/// argument must not be null, because its events are dereferenced here.
		/// </summary>
		public GameLog (GameLogic logic, string prefix = "")
		{
			this.prefix = prefix;
			this.logic = logic;
			
			logic.onPlayerSwappedValid += OnPlayerSwappedValid;
			logic.onPlayerSwappedInvalid += OnPlayerSwappedInvalid;
			logic.onPlayerClickedInvalid += OnPlayerClickedInvalid;
			
			logic.onPlayerAbilityActivate += OnPlayerAbilityActivate;
			logic.onPlayerBoardAbilityActivate += OnPlayerBoardAbilityActivate;
			logic.onPlayerAbilityUse += OnPlayerAbilityUse;
			logic.onPlayerBoardAbilityUse += OnPlayerBoardAbilityUse;
			logic.onPlayerAbilityDeactivate += OnPlayerAbilityDeactivate;
			
			// Board shuffles are routed to OnNoMoreMoves, so they appear in the log under that
			// name rather than as a shuffle.
			logic.onShuffleBoard += OnNoMoreMoves;
			
			logic.onGameEnd += OnGameEnd;
			logic.onDestroyed += OnSlotsDestroyed;

			logic.onPostTimeup += OnTimeup;

			logic.onPlayerMoveStart += OnPlayerMoveStart;
			logic.onPlayerMoveEnd += OnPlayerMoveEnd;
			logic.onTurnStart += OnTurnStart;
			logic.onTurnEnd += OnTurnEnd;
		}

		void OnNoMoreMoves(ShuffleResponse response)
		{
			ToDebug ("OnNoMoreMoves");
		}

		void OnTurnStart (Responses.StartTurnResponse response)
		{
			ToDebug ("OnTurnStart");
		}

		void OnTurnEnd (Responses.EndTurnResponse response)
		{
			ToDebug ("OnTurnEnd");
		}

		void OnPlayerMoveStart (PlayerMoveStartResponse response)
		{
			ToDebug ("OnPlayerMoveStart");
		}

		void OnPlayerMoveEnd (Responses.PlayerMoveEndResponse response)
		{
			ToDebug ("OnPlayerMoveEnd");
		}

		void OnPlayerSwappedValid (Responses.ValidSwapResponse response)
		{
			ToDebug ("OnPlayerSwappedValid");
		}
		
		void OnPlayerSwappedInvalid (Responses.InvalidSwapResponse response)
		{
			ToDebug ("OnPlayerSwappedInvalid");
		}
		
		void OnPlayerClickedInvalid (Responses.InvalidClickResponse response)
		{
			ToDebug ("OnPlayerClickedInvalid");
		}
		
		void AfterPlayerPlayedClick(Responses.AbilityUseResponse response)
		{
			ToDebug ("AfterPlayerPlayedClick");
		}

		void OnSlotsDestroyed (Responses.DestructionResponse response)
		{
			ToDebug ("OnSlotsDestroyed");
		}
		
		void OnPlayerAbilityActivate (Responses.AbilityActivateResponse response)
		{
			ToDebug ("OnPlayerAbilityActivate");
		}
		
		void OnPlayerBoardAbilityActivate (Responses.AbilityActivateResponse response)
		{
			ToDebug ("OnPlayerBoardAbilityActivate");
		}
		
		void OnPlayerAbilityUse (Responses.AbilityUseResponse response)
		{
			ToDebug ("OnPlayerAbilityUse");
		}
		
		void OnPlayerBoardAbilityUse (Responses.AbilityUseResponse response)
		{
			ToDebug ("OnPlayerBoardAbilityUse");
		}
		
		void OnPlayerAbilityDeactivate ()
		{
			ToDebug ("OnPlayerAbilityDeactivate");
		}
		
		void OnRefill (Responses.RefillBoardResponse response)
		{
			ToDebug ("OnRefill");
		}

		void OnTimeup(TimeupResponse response)
		{
			ToDebug ("OnTimeup");
		}
		
		void OnGameEnd ()
		{
			ToDebug ("OnGameEnd");
		}

		void ToDebug (string str)
		{
			// Reads logic.CurrentPlayer on every call, so it must be non-null whenever an event
			// fires. For example, prefix "A", GameIndex 3 and a player named X give "A Game - 3 -
			// X - OnTurnEnd". With the default empty prefix, the line begins with a space.
			GameDebugger.Log (string.Format (prefix + " Game - {0} - {1} - {2}", logic.GameIndex, logic.CurrentPlayer.Name, str));
		}
	}
}
