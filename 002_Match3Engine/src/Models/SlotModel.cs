using System;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	[Serializable]
	public struct SlotModel
	{
		public SlotColor color;
		public SlotColor color2;
		public SlotValueType value;
		public SlotValueType originalValue;
		public byte score;
		public byte hitPoints;
		public bool damageable;
		public bool autoDestruct;
		public bool movable;
		public bool canBeMatched;
		public byte relatedPlayerIndex;
		public SlotStatusType status;

		public static SlotModel blank = new SlotModel(SlotColor.Empty) { score = 0, hitPoints = 0, movable = false, canBeMatched = false };

		public SlotModel(SlotColor color)
		{
			this.color = color;
			color2 = SlotColor.None;
			value = SlotValueType.Normal;
			originalValue = SlotValueType.Normal;
			score = 1;
			hitPoints = 1;
			damageable = true;
			autoDestruct = true;
			movable = true;
			canBeMatched = true;
			relatedPlayerIndex = 255;
			status = SlotStatusType.None;
		}

		public SlotModel(SlotModel copy)
		{
			this = copy;
		}

		public bool IsSpecial => value != SlotValueType.Normal && value != SlotValueType.BoardSpecial;

		public bool IsExplodeOnHit => value >= SlotValueType.Column && value <= SlotValueType.FireworksColumn;

		public bool IsSpecialSwap => value >= SlotValueType.Cross && value <= SlotValueType.FireworksColumn;

		public bool IsImmovable => !movable;

		public bool CanParticipateInMatches()
		{
			return canBeMatched && hitPoints > 0 && color != SlotColor.Empty && color != SlotColor.None;
		}

		public bool MatchesWithColor(SlotColor matchColor)
		{
			return matchColor != SlotColor.Empty && matchColor != SlotColor.None && CanParticipateInMatches() && (color == matchColor || color2 == matchColor);
		}

		public bool MatchesWithSlot(SlotModel slot)
		{
			return MatchesWithColor(slot.color) || MatchesWithColor(slot.color2);
		}

		public bool IsSameSlotColors(SlotModel slot)
		{
			return color == slot.color && color2 == slot.color2;
		}

		public SlotModel ToSpecial(SlotValueType specialValue)
		{
			return new SlotModel(this) { originalValue = value, value = specialValue };
		}

		public SlotModel ToColor(SlotColor newColor)
		{
			return new SlotModel(this) { color = newColor };
		}

		public override string ToString()
		{
			return string.Format("{0}{1}{2}", (char)('A' + (int)color), (char)('a' + (int)value), hitPoints);
		}

		// The same tile as the view shows it (the fields ToStringDetailed prints; not who made a special)
		public override bool Equals(object obj)
		{
			return obj is SlotModel slot && ToStringDetailed() == slot.ToStringDetailed();
		}

		public override int GetHashCode()
		{
			return ToStringDetailed().GetHashCode();
		}

		public string ToStringDetailed()
		{
			return string.Format("[color: {0}, color2: {1}, value: {2}, score: {3}, hitPoints: {4}, status: {5}]", color, color2, value, score, hitPoints, status);
		}
	}
}
