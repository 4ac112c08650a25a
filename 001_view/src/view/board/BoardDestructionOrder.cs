/*
 * Splits a combo's positions into ordered batches for the destruction animation, each inner list
 * being one step. GetOrder picks the batching from the combo type, its origin slot type and the
 * ability type; GetRowColumn batches by distance from the origin, and the other helpers wrap
 * positions singly or as one batch.
 */
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;

namespace view.board
{
	public class BoardDestructionOrder
	{
		public static List<List<Point>> GetOrder(ComboModel combo, SlotValueType originType,
			List<ComboModel> specialCombos, SpecialAbilityType abilityType)
		{
			// Checks run in order: ColorFromBoard abilities go one position per step, and Special
			// combos with other origin types fall through to a single batch.
			if (combo.type == ComboType.Ability && abilityType == SpecialAbilityType.ColorFromBoard)
			{
				return GetFromList(combo);
			}
			if (combo.type == ComboType.Special)
			{
				if (originType == SlotValueType.Weak || originType == SlotValueType.Medium)
				{
					return GetRowColumn(combo, true);
				}
			}

			if (combo.type == ComboType.Ability && abilityType == SpecialAbilityType.PanelExplosion)
			{
				return GetRowColumn(combo, false);

			}

			return GetNormal(combo);
		}

		private static List<List<Point>> GetNormal(ComboModel combo)
		{
			return new List<List<Point>>
			{
				new List<Point>(combo.positions)
			};
		}
		
		private static List<List<Point>> GetTopDown(ComboModel combo)
		{
			List<List<Point>> order = new List<List<Point>>();
			
			order.AddRange(combo.positions.Select(position => new List<Point>{position})); 
			
			return order;
		}
		
		private static List<List<Point>> GetRowColumn(ComboModel combo, bool omitOrigin)
		{
			List<List<Point>> order = new List<List<Point>>();

			// Positions at distances 0, 1, 1, 2 give batches [0], [1, 1], [2]; the comparer never
			// returns 0, which holds because GroupBy keys are distinct. omitOrigin drops the
			// nearest batch.
			var groups = combo.positions.GroupBy(position => position.DistanceTo(combo.origin)).ToList();
			groups.Sort((group1, group2) => group1.Key < group2.Key ? -1 : 1);

			if (omitOrigin)
				groups.RemoveAt(0);
			
			foreach(var group in groups)
			{
				order.Add(group.ToList());	
			}
			
			return order;
		} 
	
		private static List<List<Point>> GetFromOrigin(ComboModel combo)
		{
			List<List<Point>> order = new List<List<Point>>();

			var groups = combo.positions.GroupBy(position => position.DistanceTo(combo.origin)).ToList();
			groups.Sort((group1, group2) => group1.Key < group2.Key ? -1 : 1);
			
			foreach(var group in groups)
			{
				order.Add(group.ToList());	
			}
			
			return order;
		} 
		
		private static List<List<Point>> GetFromList(ComboModel combo)
		{
			return combo.positions.Select(position => new List<Point> {position}).ToList();
		}
	}
}
