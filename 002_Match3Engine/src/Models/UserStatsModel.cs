/*
 * Serializable player statistics. Win and loss counts, streaks, the skip count and star prizes are
 * plain ints; the other totals are nullable, so an unset value stays distinct from zero.
 */
using System;

namespace Match3Engine.Models
{
    [Serializable]
	public class UserStatsModel
	{
        public int gamesWon;
        public int gamesLost;
        public int currentLossStreak;
        public int currentWinStreak;
        public int? longestWinStreak;
        public int? highestGameScore;
        public int? highestTurnScore;
        public float? averageScorePerGame;
        public int? laudedMoves;
        public int? matchesMade;
        public int? outOfBoosters;
        public int dailyBoosterSkipCount;
        public int starPrizesClaimed;
        public int? spins;
    }
}
