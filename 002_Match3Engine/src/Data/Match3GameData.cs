using System;
using System.Collections.Generic;
using Match3Engine.Models;

namespace Match3Engine.Data
{
	/// <summary>
	/// What a game is built from: the match type, the arena (rules and show), the seed and the two players;
	/// for a game restored after a crash, its saved state.
	/// </summary>
	[Serializable]
	public class Match3GameData
	{
		public MatchType MatchType;
		public bool IsTutorial;
		public int Seed;
		public ArenaItemConfig ShowSettings;
		public GameModel CrashRecoveryGameModel;
		public List<MatchPlayerData> Players = new List<MatchPlayerData>();

		public void AddPlayer(UserState userState, SpecialAbilityType abilityType, Dictionary<BoardAbilityType, int> boardAbilities)
		{
			Players.Add(new MatchPlayerData
			{
				UserState = userState,
				AbilityType = abilityType,
				BoardAbilities = boardAbilities
			});
		}

		public MatchPlayerData GetPlayer(int index)
		{
			return Players[index];
		}

		public MatchPlayerData GetPlayer(string userId)
		{
			return Players.Find(player => player.UserState.userId == userId);
		}

		public MatchPlayerData GetOtherPlayer(string userId)
		{
			return Players.Find(player => player.UserState.userId != userId);
		}
	}
}
