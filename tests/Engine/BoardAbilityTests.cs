using System.Linq;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Xunit;

namespace Tests.Engine
{
	public class BoardAbilityTests : EngineTestBase
	{
		[Fact]
		public void HammerDestroysTheClickedTile()
		{
			Start();
			Point target = new Point(2, 2);
			Current.boardAbilityActivated(Current.GetBoardAbility(BoardAbilityType.Hammer));
			Current.clicked(target);

			Assert.Contains("boardAbilityUse", events);
			Assert.Contains("destroyed", events);
			Assert.True(players[0].Model.IsBoardAbilityUsed(BoardAbilityType.Hammer));
			Assert.Equal(PlayerActionType.BoardAbilityUse, logic.actionList.Last().type);
			Assert.Equal(target, logic.actionList.Last().a);
		}

		[Fact]
		public void ShufflerRearrangesTheSameTiles()
		{
			Start();
			var before = logic.Board.Select(slot => slot.color).OrderBy(c => c).ToList();
			string state = logic.Board.GetStateString();
			Current.boardAbilityActivated(Current.GetBoardAbility(BoardAbilityType.Shuffler));

			Assert.Contains("boardAbilityUse", events);
			Assert.NotEqual(state, logic.Board.GetStateString());
			Assert.Equal(before, logic.Board.Select(slot => slot.color).OrderBy(c => c).ToList());
			Assert.Empty(BoardAnalyzer.GetAllCombos(logic));
		}

		[Fact]
		public void TeleportSwapsTwoFarTiles()
		{
			Start();
			Point a = new Point(0, 0), b = new Point(6, 6);
			SlotModel slotA = logic.Board[a], slotB = logic.Board[b];
			int starts = moveStarts;
			Current.boardAbilityActivated(Current.GetBoardAbility(BoardAbilityType.Teleport));
			Current.clicked(a);
			Current.clicked(b);

			Assert.Contains("boardAbilityUse", events);
			Assert.True(moveStarts > starts);
			if (!events.Contains("destroyed"))
			{
				Assert.Equal(slotA.color, logic.Board[b].color);
				Assert.Equal(slotB.color, logic.Board[a].color);
			}
		}

		[Fact]
		public void TeleportPickCanBeUndoneAndTheAbilityDeactivated()
		{
			Start();
			Point a = new Point(1, 1);
			SlotModel slotA = logic.Board[a];
			Current.boardAbilityActivated(Current.GetBoardAbility(BoardAbilityType.Teleport));
			Current.clicked(a);
			Current.clicked(a);
			Assert.Equal(BoardAbilityType.Teleport, Current.ActiveBoardAbility);

			Current.DeactivateAbility();
			Current.abilityDeactivated();
			Assert.Contains("abilityDeactivate", events);
			Assert.Equal(BoardAbilityType.None, Current.ActiveBoardAbility);
			Assert.Equal(slotA, logic.Board[a]);
			Assert.False(players[0].Model.IsBoardAbilityUsed(BoardAbilityType.Teleport));
		}
	}
}
