using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine;
using Match3Engine.Data;
using Xunit;

namespace Tests.Engine
{
	public class AbilityTests : EngineTestBase
	{
		public static IEnumerable<object[]> SpecialAbilityTypes =>
			Config.logic.specialAbilities.abilities.Where(a => !a.isSuspended).Select(a => new object[] { a.ToType() });

		/// <summary>Answers what an ability asks for: positions to click or swaps to make, one board cell after another.</summary>
		void FeedAbility(Func<bool> waiting)
		{
			var cells = logic.Board.Where((x, y) => true);
			for (int i = 0; i < cells.Count && waiting(); i++)
			{
				if (Current.clicked != null)
					Current.clicked(cells[i]);
				else if (Current.swapped != null && cells[i].x + 1 < logic.Board.Columns)
					Current.swapped(cells[i], cells[i] + new Point(1, 0));
			}
		}

		[Theory]
		[MemberData(nameof(SpecialAbilityTypes))]
		public void EverySpecialAbilityActivatesAndIsUsed(SpecialAbilityType type)
		{
			Start(ability: type);
			Assert.Equal(type, SpecialAbility.GetByType(Current, type).Type);
			Current.Energy = Current.EnergyToAbility;
			if (type == SpecialAbilityType.ReplayExplosions)
				PlayPossibleMove();
			if (!Current.ability.CheckAvailability(logic))
				logic.Board[new Point(3, 3)] = logic.Board[new Point(3, 3)].ToSpecial(SlotValueType.Bomb);
			Assert.True(Current.ability.CheckAvailability(logic));
			int starts = moveStarts;

			Current.abilityActivated();
			Assert.Contains("abilityActivate", events);
			FeedAbility(() => !events.Contains("abilityUse"));
			if (!events.Contains("abilityUse"))
				logic.TimeUp();
			if (events.Contains("passive"))
				PlayPossibleMove();

			Assert.Contains("abilityUse", events);
			Assert.True(moveStarts > starts || gameEnded || events.Contains("memoryGame"));
		}
	}
}
