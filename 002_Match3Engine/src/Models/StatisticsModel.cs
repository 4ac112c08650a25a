/*
 * Collects per-game figures as numbers, with per-player pairs prefixed p1 and p2, and formats them
 * as text. StatisticsModel holds the figures, and its ToString prints a selected subset of them.
 * GameStatisticsModel wraps one StatisticsModel together with the game result and a list of
 * per-turn records. Its ToString prints the result and the statistics text, but leaves turnsData
 * out.
 */
using System;
using Match3Engine.Data;
using System.Collections.Generic;
using System.Text;

namespace Match3Engine.Models
{
    /// <summary>
    /// Statistics model.
    /// ATTN: Do NOT name any variable here the same as python logic configuration.
    /// It will result in incorrect config loading
    /// Used as config variable
    /// </summary>
    [Serializable]
    public class StatisticsModel
    {
        /// <summary>
        /// Besides the two Int32.MaxValue minimums below, this .5f is the only field that does not
        /// start at 0.
        /// </summary>
        public float winnerIndex = .5f;
        public float p1Score = 0;

        public float p2Score = 0;

        public float p1Steal = 0;

        public float p2Steal = 0;

        public float scoreDifference = 0;

        public float scoreDifferenceMax = 0;

        public float scoreDifferenceMin = 0;

        public float scoreDifferenceStdDev = 0;

        public float swapCount = 0;

        public float comboCountTotal = 0;

        /// <summary>
        /// Int32.MaxValue, 2147483647, cannot be held exactly in a float and is stored as
        /// 2147483648; possibleMatchesMin below starts the same way.
        /// </summary>
        public float comboCountTotalMin = Int32.MaxValue;

        public float comboCountTotalMax = 0;

        public float possibleMatchesMin = Int32.MaxValue;

        public float possibleMatchesMax = 0;

        public float possibleSpecialMatchesMax = 0;

        public float specialGemsCreated = 0;

        public float specialGemsActivated = 0;

        public float scoreTurnAvg = 0;

        public float scoreTurnMin = 0;

        public float scoreTurnMax = 0;

        public float combosPerSwapAvg = 0;

        public float combosPerSwapMax = 0;

        public float combosPerSwapMin = 0;

        public float scorePerSwapAvg = 0;

        public float scorePerSwapMax = 0;

        public float scorePerSwapStdDev = 0;

        public float p1SpawnEngineSpecialMatchesIncrease = 0;

        public float p2SpawnEngineSpecialMatchesIncrease = 0;

        public float p1SpawnEngineSpecialMatchesDecrease = 0;

        public float p2SpawnEngineSpecialMatchesDecrease = 0;

        public float spawnEngineMatchesTweaks = 0;

        public float firstTurnSpecialMoves = 0;

        public float firstTurnMoves = 0;

        public float p1BoardAbilityUsed = 0;

        public float p2BoardAbilityUsed = 0;

        /// <summary>
        /// elapsedTime and totalElapsedTime are doubles, unlike every other field here, and
        /// ToString prints only totalElapsedTime.
        /// </summary>
        public double elapsedTime = 0;

        public double totalElapsedTime = 0;

        public float p1TurnOneScore = 0;

        public float p2TurnOneScore = 0;

        public float p1TurnTwoScore = 0;

        public float p2TurnTwoScore = 0;

        public float p1TurnThreeScore = 0;

        public float p2TurnThreeScore = 0;

        //---------------------------MULTI SLOTS---------------------------
        public float possibleMatchesAvg = 0;

        public float possibleMatchesStdDev = 0;

        //----------------------------------Possible Special Matches in Board----------------------------------
        public float p1PossibleSpecialMatchesAvg = 0;

        public float p2PossibleSpecialMatchesAvg = 0;

        public float possibleSpecialMatchesStdDev = 0;

        /// <summary>
        /// string.Format fills placeholders {0} to {27} from the 28 arguments in order, with {0}
        /// coming from swapCount. Adding a printed field therefore needs both a labeled placeholder
        /// with the next index and an argument at the matching position. Fields such as
        /// winnerIndex, the steal counts and possibleMatchesMin, Max and Avg are not printed.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
@"[StatisticsModel: " +
"moveCount: {0}, " +
"P1Score: {1}, " +
"P2Score: {2}, " +
"totalElapsedTime: {3}, " +
"scoreDifference: {4}, " +
"scoreDifferenceMin: {5}, " +
"scoreDifferenceMax: {6}, " +
"scoreDifferenceStddev: {7}, " +
"scoreTurnAvg: {8}, " +
"scoreTurnMin: {9}, " +
"scoreTurnMax: {10}, " +
"combosPerSwapAvgAvg: {11}, " +
"combosPerSwapAvgMin: {12}, " +
"combosPerSwapAvgMax: {13}, " +
"p1BoardAbilityUsed: {14}, " +
"p2BoardAbilityUsed: {15}, " +
"p1SpecialMatchesIncrease: {16}, " +
"p2SpecialMatchesIncrease: {17}, " +
"p1SpecialMatchesDecrease: {18}, " +
"p2SpecialMatchesDecrease: {19}, " +
"p1TurnOneScore: {20}, " +
"p2TurnOneScore: {21}, " +
"p1TurnTwoScore: {22}, " +
"p2TurnTwoScore: {23}, " +
"p1TurnThreeScore: {24}, " +
"p2TurnThreeScore: {25}, " +
"p1PossibleSpecialMatchesAvg: {26} , " +
"p2PossibleSpecialMatchesAvg: {27} , " +
"]",
swapCount,
p1Score,
p2Score,
totalElapsedTime,
scoreDifference,
scoreDifferenceMin,
scoreDifferenceMax,
scoreDifferenceStdDev,
scoreTurnAvg,
scoreTurnMin,
scoreTurnMax,
combosPerSwapAvg,
combosPerSwapMin,
combosPerSwapMax,
p1BoardAbilityUsed,
p2BoardAbilityUsed,
p1SpawnEngineSpecialMatchesIncrease,
p2SpawnEngineSpecialMatchesIncrease,
p1SpawnEngineSpecialMatchesDecrease,
p2SpawnEngineSpecialMatchesDecrease,
p1TurnOneScore,
p2TurnOneScore,
p1TurnTwoScore,
p2TurnTwoScore,
p1TurnThreeScore,
p2TurnThreeScore,
p1PossibleSpecialMatchesAvg,
p2PossibleSpecialMatchesAvg);
        }
    }

    [Serializable]
    public class GameStatisticsModel
    {
        public GameState result;
        public StatisticsModel gameStatistics;
        public List<TurnModel> turnsData;

        /// <summary>
        /// Both reference fields start non-null: turnsData as an empty list and gameStatistics as a
        /// StatisticsModel with default values, while result keeps GameState's default.
        /// </summary>
        public GameStatisticsModel()
        {
            turnsData = new List<TurnModel>();
            gameStatistics = new StatisticsModel();
        }

        /// <summary>
        /// result and gameStatistics are joined by string concatenation, so each uses its own
        /// ToString; a null gameStatistics would print as empty text after "All: ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Result: " + result);
            sb.AppendLine("All: " + gameStatistics);
            return sb.ToString();
        }
    }
}
