/*
 * Holds the full state of one match as public serializable fields: the board as two 2D grids, both
 * players with the index of whose turn it is, turn and move counters, per-move flags, the action
 * list and a state hash.
 */
using System;
using Match3Engine.Data;
using System.Collections.Generic;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
    [Serializable]
    public class GameModel
    {
        public uint seed;
        public int randomCounter;
        public SlotModel[,] boardSlots;
        public CellModel[,] boardCells;
        public PlayerModel playerOne;
		public PlayerModel playerTwo;
		public int currentPlayerIndex;
        public int turns;
        public float timeDelta;
		public SpecialAbilityType passiveAbility;
        public int moves;
        public int specialComboChance;
        public GameState currentGameState;
        public ArenaItemConfig arenaConfig;
        public bool isPerformedSwap;
        public bool gotExtraTurnDuringMove;
        public bool isUsePassive;
        public int ChainReactionReduction;
        /// <summary>
        /// These collection fields have no initializer, so they stay null until something assigns
        /// them.
        /// </summary>
        public Dictionary<SlotColor, int> SpawnedColors;
        public List<PlayerActionModel> actions;
        public Dictionary<string, object> boardExtraData;
        public string engineStateHash;
    }
}
