using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	[Serializable]
	public class ComboModel : IEnumerable<Point>
	{
		public ComboType type;
		public List<Point> positions;
		public Point origin;
		public Point[] swap;
		public int Score;
		public SlotModel? specialValueCreated;
		public List<Point> fireworksPositions;
		public List<ComboModel> blazeOriginCombos;
		public bool isStolen;
		public bool isChainReaction;
		public bool isExtraMove;
		public bool explodeImidiate = true;
		List<Point> previousPositions;

		public SpecialAbilityType specialAbilityType { get; private set; }
		public BoardAbilityType boardAbilityType { get; private set; }

		public bool isHighRank => type == ComboType.FourRow || type == ComboType.FourColumn || type == ComboType.RShape || type == ComboType.Five;
		public bool isSpecialRank => type == ComboType.Special || type == ComboType.SpecialSwap || type == ComboType.Ability || type == ComboType.Manual;
		public bool isAbility => type == ComboType.Ability;
		public bool isRow => positions.TrueForAll(p => p.y == origin.y);
		public List<Point> PreviousPositions => previousPositions ?? positions;

		public ComboModel(ComboType type, List<Point> positions, Point origin)
		{
			this.positions = positions;
			this.origin = origin;
			Score = positions.Count;
			this.type = type == ComboType.Normal ? GetMatchType() : type;
		}

		public ComboModel(ComboType type, List<Point> positions, Point origin, SpecialAbilityType specialAbilityType)
			: this(type, positions, origin)
		{
			this.specialAbilityType = specialAbilityType;
		}

		public ComboModel(ComboType type, List<Point> positions, Point origin, BoardAbilityType boardAbilityType)
			: this(type, positions, origin)
		{
			this.boardAbilityType = boardAbilityType;
		}

		ComboType GetMatchType()
		{
			if (positions.Count < 3)
				return ComboType.Normal;
			int longestRow = positions.GroupBy(p => p.y).Max(g => g.Count());
			int longestColumn = positions.GroupBy(p => p.x).Max(g => g.Count());
			if (longestRow >= 5 || longestColumn >= 5)
				return ComboType.Five;
			if (longestRow == positions.Count)
				return longestRow == 4 ? ComboType.FourRow : ComboType.ComboRow;
			if (longestColumn == positions.Count)
				return longestColumn == 4 ? ComboType.FourColumn : ComboType.ComboColumn;
			return ComboType.RShape;
		}

		public Point GetCenter()
		{
			return new Point((int)Math.Round(positions.Average(p => p.x)), (int)Math.Round(positions.Average(p => p.y)));
		}

		public SlotColor GetComboColor(GameLogic logic)
		{
			SlotModel slot = logic.Board[origin];
			if (slot.color2 != SlotColor.None && positions.TrueForAll(p => logic.Board[p].MatchesWithColor(slot.color2)))
				return slot.color2;
			return slot.color;
		}

		public void SetPreviousPosition(Point from, Point to)
		{
			previousPositions = positions.Select(p => p == from ? to : p == to ? from : p).ToList();
		}

		public bool CheckRShape()
		{
			return positions.Select(p => p.x).Distinct().Count() > 1 && positions.Select(p => p.y).Distinct().Count() > 1;
		}

		public IEnumerator<Point> GetEnumerator()
		{
			return positions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
