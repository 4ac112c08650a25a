using System;
using System.Collections.Generic;
using Match3Engine;
using Match3Engine.Data;

namespace Match3Engine.Example
{
	/// <summary>
	/// Runs a prepared match between BotControls: each event's callback is queued and called in turn
	/// (as a view would after its animation); when nothing is queued, the current bot acts.
	/// </summary>
	public static class BotMatch
	{
		/// <summary>Plays the match to its end; returns the winner's index, or -1 if the game stalled.</summary>
		public static int Play(GameLogic logic, Action<string> log)
		{
			var pending = new Queue<Action>();
			logic.onTurnStart += response =>
			{
				log(string.Format("Turn {0}/{1}: {2}", logic.CurrentTurn + 1, logic.TurnsTotal, response.player.Name));
				pending.Enqueue(response.onDoneCallback);
			};
			logic.onTurnEnd += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerMoveStart += response => { };
			logic.onPlayerMoveEnd += response =>
			{
				log(string.Format("  move +{0} -> Blue {1} : Red {2}", response.moveStats.score, logic.Players[0].Score, logic.Players[1].Score));
				pending.Enqueue(response.onDoneCallback);
			};
			logic.onPlayerSwappedValid += response => pending.Enqueue(response.afterSwapCallback);
			logic.onPlayerSwappedInvalid += response => pending.Enqueue(response.postRollbackCallback);
			logic.onDestroyed += response => pending.Enqueue(response.onDoneCallback);
			logic.onConvertion += response => pending.Enqueue(response.onDoneCallback);
			logic.onCellsConvertion += response => pending.Enqueue(response.onDoneCallback);
			logic.onShuffleBoard += response =>
			{
				log("  board shuffled");
				pending.Enqueue(response.onDoneCallback);
			};
			logic.onBoardEvent += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerAbilityActivate += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerBoardAbilityActivate += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerAbilityUse += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerBoardAbilityUse += response => pending.Enqueue(response.onDoneCallback);
			logic.onAbilityPassive += response => pending.Enqueue(response.onDoneCallback);
			logic.onAutoMatchPerformed += response => pending.Enqueue(response.onDoneCallback);
			logic.onPlayerAbilityDeactivate += () => { };

			logic.StartGame();
			while (logic.IsActive)
			{
				if (pending.Count > 0)
				{
					Action callback = pending.Dequeue();
					if (callback != null)
						callback();
					continue;
				}
				PlayerActionModel action = ((BotControl)logic.CurrentPlayer).Act();
				if (action == null)
					return -1;
				log(string.Format("  {0} {1}", logic.Players[action.playerIndex].Name, Describe(action)));
			}
			return logic.CurrentGameState == GameState.Player1Win || logic.CurrentGameState == GameState.Player1TechnicalWin
				|| logic.CurrentGameState == GameState.Player1ConcedeWin ? 0 : 1;
		}

		static string Describe(PlayerActionModel action)
		{
			switch (action.type)
			{
				case PlayerActionType.Swap:
					return string.Format("swaps {0} with {1}", action.a, action.b);
				case PlayerActionType.AbilityActivate:
					return "activates " + action.abilityType;
				default:
					return string.Format("uses {0} at {1}", action.abilityType, action.a);
			}
		}
	}
}
