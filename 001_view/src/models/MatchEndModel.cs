/*
 * Carries the data shown when a match ends: names, avatars, coins, scores, trophies, countries and
 * abilities used for the user and the opponent, plus the engine's game result. Rematch starts
 * enabled; every other field starts at its type default.
 */
using Match3Engine.Data;
using Match3Engine.Models;

namespace models
{
	/// <summary>
	/// Match end model.
	/// </summary>
	public class MatchEndModel
	{
		public bool isUnlockMessage;
		public string userName;
		public string userAvatar;
		public int userCoins;
		public int userTrophies;
		public int userScore;
		public string opponentName;
	    public bool isOpponentTutorialAvatar;
		public string opponentAvatar;
		public int opponentCoins;
		/// <summary>
		/// The opponent has old and new trophy counts, while the user has a single value.
		/// </summary>
		public int opponentOldTrophies;
		public int opponentNewTrophies;
		public MatchType matchType;
		public int opponentScore;
        public bool didUserWon;
		public bool isRematchEnabled = true;
	    public bool isConcedeWin;
		public SpecialAbilityType abilityUsed;
		public SpecialAbilityType opponentAbilityUsed;
		public string userCountry;
		public string opponentCountry;
		public GameResultModel gameResultModel;
	}
}
