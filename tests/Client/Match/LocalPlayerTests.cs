using System.Collections.Generic;
using controls;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using UnityEngine;
using Xunit;

namespace Tests.Client.Match
{
	public class LocalPlayerTests : MatchTestBase
	{
		readonly GameLogic logic = new GameLogic(7);
		readonly PlayerLocalControl local;
		readonly PlayerLocalControl opponent;

		public LocalPlayerTests()
		{
			logic.PrepareGame(Arena(4, 30));
			local = new PlayerLocalControl(new PlayerModel(0, "Me", SurfaceType.None, SlotColor.Blue, SpecialAbilityType.Magic), MainUser.Instance.GetUserState(), logic);
			opponent = new PlayerLocalControl(new PlayerModel(1, "You", SurfaceType.None, SlotColor.Red, SpecialAbilityType.Magic), MainUser.Instance.GetUserState(), logic);
			logic.PreparePlayers(new List<PlayerControl> { local, opponent });
			logic.onTurnStart += response => response.onDoneCallback();
			logic.onPlayerMoveStart += response => ((PlayerClientControl)response.player).InteractWithBoard();
			logic.onPlayerAbilityActivate += response => response.onDoneCallback();
			logic.StartGame();
		}

		[Fact]
		public void TheLocalPlayerSwapsOnlyOnItsTurnWithTheBoardOpenToIt()
		{
			ValidSwapResponse? swapped = null;
			logic.onPlayerSwappedValid += response => swapped = response;
			PossibleMoveModel move = logic.currentPossibleMoves[0];

			Assert.False(opponent.TryToPerformSwap(move.a, move.b));
			local.DisableInteractionWithBoard();
			Assert.False(local.TryToPerformSwap(move.a, move.b));
			Assert.Null(swapped);

			local.InteractWithBoard();
			Assert.True(local.TryToPerformSwap(move.a, move.b));
			Assert.Equal(move.a, swapped.Value.position1);
			Assert.Equal(move.b, swapped.Value.position2);
		}

		[Fact]
		public void AClickCountsOnlyWhileAnActivatedBoosterWaitsForAPosition()
		{
			AbilityUseResponse? used = null;
			logic.onPlayerAbilityUse += response => used = response;
			Point target = logic.currentPossibleMoves[0].a;

			Assert.False(local.TryToPerformClickOnPosition(target));
			local.ActivateSpecialAbility(SpecialAbilityType.Magic);
			Assert.False(local.IsCanClick);

			local.Energy = local.EnergyToAbility;
			local.ActivateSpecialAbility(SpecialAbilityType.Magic);
			Assert.True(local.IsCanClick);
			PlayerLoop.RunFrames(60);
			Assert.True(local.TryToPerformClickOnPosition(target));
			Assert.NotNull(used);
		}
	}
}
