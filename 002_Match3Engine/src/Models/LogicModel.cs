/*
 * Holds serializable gameplay tuning: timing, scoring thresholds, chance values, nested engine
 * configs, and board and slot layouts stored as arrays of string rows. GetMatrixFromJson turns
 * such a row array into a two-dimensional grid of enum values.
 */
using System;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    /// <summary>
    /// Logic Model.
    /// ATTN: Do NOT name any variable here the same as python logic configuration.
    /// It will result in incorrect config loading
    /// Used as config variable
    /// </summary>
    [Serializable]
    public class LogicModel
    {
        public float timeAddedExtraMoveLastSeconds = 4;

        public float timeAddedExtraMove = 0.7f;

        public int lastSecondsThreshold = 3;

        public bool isPowerupCostMove = false;

        public int chainReactionChance = 20;

        public int chainReactionChanceReductionStep = 10;

        public int playerMoveCount = 1;

        public int colorScore = 1;

        public int normalScore = 1;

        public int masterfulMoveThreshold = 30;

        /// <summary>
        /// The default move thresholds descend from masterful 30 through super 28 and skillful 20
        /// to nice 12.
        /// </summary>
        public int superMoveThreshold = 28;

        public int skillfulMoveThreshold = 20;

        public int niceMoveThreshold = 12;

        public bool limitBoosterCollectEnergyAfterUse = false;

        public bool limitBoosterActivationOncePerTurn = false;

        public float timeHurryUp = 5;

        public float timeShowHint = 10;

        public float timeShowTimer = 15;

        public bool sendFullGameStateToPhoton = true;

        public float timerGrace = 1;

        public float oppoentTimerGrace = -1;

        [Serializable]
        public class Row
        {
            public string[] row;
        }

        public Row[] boardControl;

        public Row[] slotControl;

        public int turnsPerGame;

        public int maxMoves;

        public int timePerTurn;

        public SpawningEngineConfigModel spawnEngine;

        public SpecialAbilitiesModel specialAbilities;

        public BoardAbilitiesModel boardAbilities;

        /// <summary>
        /// Builds a grid indexed [column, row]: the width comes from the first row's length, the
        /// height from the row count, and each cell is data[j].row[i] parsed by enum name. For
        /// example, two rows of three names give a 3x2 matrix whose [2,1] is the third name of the
        /// second row. Empty data, a row shorter than the first, or a name not in T throws, while
        /// extra entries in longer rows are ignored.
        /// </summary>
        public static T[,] GetMatrixFromJson<T>(Row[] data)
        {
            T[,] matrix = new T[data[0].row.Length, data.Length];

            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    T val = (T)Enum.Parse(typeof(T), data[j].row[i]);
                    matrix[i, j] = val;
                }
            }
            return matrix;
        }
    }
}
