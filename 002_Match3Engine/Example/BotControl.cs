using System;
using Match3Engine;
using Match3Engine.AI;
using Match3Engine.Models;

namespace Match3Engine.Example
{
	/// <summary>
	/// The caller's part of a player: an AIAnalyzer picks each action and the bot raises it through
	/// the delegates that GameLogic connected for the input it waits for.
	/// </summary>
	public class BotControl : PlayerControl
	{
		public AIAnalyzer analyzer;

		public BotControl(PlayerModel model) : base(model)
		{
		}

		public void Connect(AnalyzerType analyzerType)
		{
			analyzer = new AIAnalyzer(this, 1f, Logic, analyzerType);
		}

		/// <summary>
		/// Plays the analyzer's next action if the game waits for it; returns the action, or null.
		/// </summary>
		public PlayerActionModel Act()
		{
			PlayerActionModel action = analyzer.CalculateNextMove(true);
			Action input = null;
			if (action != null && action.type == PlayerActionType.Swap && swapped != null)
				input = () => swapped(action.a, action.b);
			else if (action != null && action.type == PlayerActionType.AbilityActivate && abilityActivated != null)
				input = abilityActivated;
			else if (action != null && action.type == PlayerActionType.AbilityUse && clicked != null)
				input = () => clicked(action.a);
			if (input == null)
				return null;
			input();
			return action;
		}
	}
}
