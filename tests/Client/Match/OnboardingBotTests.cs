using System.Linq;
using controls;
using Match3Engine;
using Match3Engine.Models;
using onboarding;
using UnityEngine;
using Xunit;

namespace Tests.Client.Match
{
	public class OnboardingBotTests : MatchTestBase
	{
		// A phase with the given steps, on a running game (as a tutorial phase is once its game is ready)
		class Phase : OnboardingPhaseBase
		{
			public bool done;

			public Phase(GameClientSide game, params OnboardingStep[] steps) : base(null, steps)
			{
				onDoneCallback = () => done = true;
				this.game = game;
				ProceedToNextStep();
			}
		}

		static bool BotSwapped(GameClientSide game)
		{
			return game.Logic.actionList.Any(a => a.playerIndex == game.RemotePlayer.Index && a.type == PlayerActionType.Swap);
		}

		// The local player plays its moves as the board offers them, until the bot's turn
		static void PlayLocalTurn(GameClientSide game)
		{
			Assert.True(PlayerLoop.RunUntil(() =>
			{
				if (game.Logic.CurrentPlayer != game.LocalPlayer)
				{
					return true;
				}
				if (game.LocalPlayer.IsCanPlay && game.LocalPlayer.IsCanSwap)
				{
					PossibleMoveModel move = game.Logic.currentPossibleMoves[0];
					game.LocalPlayer.TryToPerformSwap(move.a, move.b);
				}
				return false;
			}, 3000), "the local turn did not end");
		}

		[Fact]
		public void AnOnboardingPhaseHoldsTheBotUntilItLetsItPlay()
		{
			GameClientSide game = BuildMatch(BotMatch(Arena(4, 60), 3));
			var bot = (PlayerAIControl)game.RemotePlayer;
			var phase = new Phase(game, new OnboardingStep { functionName = "DisableAI" });
			Assert.True(phase.done);
			Assert.True(bot.Override);

			PlayLocalTurn(game);
			PlayerLoop.RunFrames(600);
			Assert.False(BotSwapped(game));

			bot.Override = false;
			bot.InteractWithBoard();
			Assert.True(PlayerLoop.RunUntil(() => BotSwapped(game), 600));
		}
	}
}
