/*
 * Holds a player's profile figures, namely level, experience bounds, league points and game
 * totals. A new instance already shows the non-zero defaults until fields are set;
 * lastLeaguePoints starts at zero.
 */
namespace models
{
	/// <summary>
	/// Player profile stats model
	/// </summary>
	public class PlayerProfileStats
	{
		public string name = "Unknown";
		public int level = 13;
		public int nextLevelExperience = 20;
		public int lastLevelExperience = 10;
		public int experience = 17;
		public int nextLeaguePoints = 10;
		public int lastLeaguePoints;
		public int leaguePoints = 3;
		public int gamesWon = 1230;
		public int gamesPlayed = 1001;
		public int moneyWon = 50000;
		public int highestScore = 50;
		public int longestWinStreak = 50;
		public int bestMoveScore = 50;
	}
}
