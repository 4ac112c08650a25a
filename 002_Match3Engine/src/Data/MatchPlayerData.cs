using System;
using System.Collections.Generic;

namespace Match3Engine.Data
{
	/// <summary>A player of a room: the user, the booster and board abilities they play with, and their connection.</summary>
	[Serializable]
	public class MatchPlayerData
	{
		public UserState UserState;
		public SpecialAbilityType AbilityType;
		public Dictionary<BoardAbilityType, int> BoardAbilities;
		public bool IsConnected = true;
		// milliseconds left to reconnect
		public double TimeBank;
	}
}
