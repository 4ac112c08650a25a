/*
 * Plain record of one finished game's outcome: result state, coins, trophies, ranks, stars, the
 * isOnFire flag and its multiplier, booster flags and display text. arenaProgressed starts false.
 */
using Match3Engine.Data;

namespace Match3Engine.Models
{
    public class GameResultModel
    {
        public GameState resultState;
        public int coinsEarned;
        public int trophiesEarned;
        public int opponentNewTrophies;
        public int starsCollected;
        public bool isOnFire;
        public int onFireMultiplier;
        public bool winnerGetBoosters;
        public int coinsFromBet;
        public int rank;
        public int lastRank;
        public string coinsEarnedText;
        public int trophiesBonus;
        public bool lostBooster;
        public bool arenaProgressed = false;
    }
}
