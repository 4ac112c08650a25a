/*
 * PlayerModel holds one player's state for a match: identity, scores, ability flags, energy,
 * per-type board ability charges and a history of destroyed positions. Board abilities are charge
 * counts per type. IsBoardAbilityUsed treats a type as used when it is missing or its count is
 * zero, and SetBoardAbilityUsed takes one charge away. The public constructor sets up the map and
 * history containers. Clone builds a copy through the private constructor, putting the dictionary
 * and lists into new containers while sharing the Positions and Swaps arrays by reference.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    /// <summary>
    /// Player model.
    /// ATTN: Do NOT name any variable here the same as python logic configuration.
    /// It will result in incorrect config loading
    /// Used as config variable
    /// </summary>
    [Serializable]
    public class PlayerModel
    {
        public Point[] Positions { get; set; }

        public int index;
        public string name;
        public int score;
        public int bonusTilesCollected;
        public int turnScore;
        public int maxRoundScore;
        public int roundsWon;
        public SlotColor slotType;
        public int spawnBonus;
        public SpecialAbilityType specialAbilityType;
        public SpecialAbilityType activeSpecialAbilityType;

        /// <summary>
        /// Remaining charges per board ability type. After the public constructor or the
        /// BoardAbilities setter this is never null.
        /// </summary>
        Dictionary<BoardAbilityType, int> boardAbilities;
        public BoardAbilityType activeBoardAbilityType; //BoardAbilityType.None when no board ability used

        List<List<Point>> destroyedPositionsHistory;

        public int currentPositionFilled;
        public int currentSwapFilled;
        public int specialAbilityUsed;
        public bool isAbilityUsedThisMove;
        public bool isAbilityUsedThisTurn;
        public bool isBoardAbilityUsedThisMove;
        public bool isPassiveAbility;

        int energy;

        public int IdleTurnsCount;
        public Point[][] Swaps { get; set; }
        public bool HasPlayedThisTurn;

        public List<Point> Positions2 { get; set; }

        /// <summary>
        /// Only the constructor or Clone sets this, because the setter is private.
        /// </summary>
        public SurfaceType surfaceType { get; private set; }

        public int Energy
        {
            get { return energy; }
            set { energy = value; }
        }

        public Dictionary<BoardAbilityType, int> BoardAbilities
        {
            get
            {
                return boardAbilities;
            }
            set
            {
                // A null map becomes an empty one, so IsBoardAbilityUsed and SetBoardAbilityUsed
                // can read it without null checks. With an empty map, IsBoardAbilityUsed reports
                // every type as used.
                if (value == null)
                    boardAbilities = new Dictionary<BoardAbilityType, int>();
                else
                    boardAbilities = value;
            }
        }

        public List<List<Point>> DestroyedPositionsHistory
        {
            get
            {
                return destroyedPositionsHistory;
            }
            set
            {
                destroyedPositionsHistory = value;
            }
        }

        List<int> collected;
        public List<int> Collected

        {
            get
            {
                // Created on first read, so the getter never returns null. Clone reads through
                // Collected for this reason.
                if (collected == null)
                    collected = new List<int>();
                return collected;
            }
            set
            {
                collected = value;
            }
        }

        public bool IsBoardAbilityUsed(BoardAbilityType type)
        {
            // Example: with a type mapped to 1 this returns false. After one SetBoardAbilityUsed
            // call the count is 0 and it returns true. A type absent from the map also returns
            // true.
            return (!boardAbilities.ContainsKey(type)
                || (boardAbilities.ContainsKey(type) && boardAbilities[type] == 0));
        }

        public void SetBoardAbilityUsed(BoardAbilityType type)
        {
            // The type must already be a key in the map, because the dictionary indexer throws
            // KeyNotFoundException for a missing key. The count is not checked against zero before
            // it is decremented.
            boardAbilities[type] -= 1;
        }

        /// <summary>
        /// Used by Clone's object initializer. It leaves boardAbilities and
        /// destroyedPositionsHistory null until they are assigned.
        /// </summary>
        private PlayerModel() { }

        public PlayerModel(int index, string name, SurfaceType playerType, SlotColor slotType, SpecialAbilityType specialAbilityType, Dictionary<BoardAbilityType, int> boardAbilities = null, int spawnBonus = 0)
        {
            this.index = index;
            this.name = name;
            surfaceType = playerType;
            this.slotType = slotType;
            this.specialAbilityType = specialAbilityType;
            BoardAbilities = boardAbilities;
            // Starts empty. Each entry is one list of points.
            destroyedPositionsHistory = new List<List<Point>>();
            this.spawnBonus = spawnBonus;
            score = 0;
            maxRoundScore = 0;
            roundsWon = 0;
        }

        public PlayerModel Clone()
        {
            // The copied list holds the same inner point lists as the original. Fields not set
            // here, such as IdleTurnsCount, HasPlayedThisTurn and Positions2, keep their default
            // values in the copy.
            return new PlayerModel
            {
                name = name,
                score = score,
                maxRoundScore = maxRoundScore,
                roundsWon = roundsWon,
                bonusTilesCollected = bonusTilesCollected,
                turnScore = turnScore,
                slotType = slotType,
                specialAbilityType = specialAbilityType,
                activeSpecialAbilityType = activeSpecialAbilityType,
                specialAbilityUsed = specialAbilityUsed,
                isAbilityUsedThisMove = isAbilityUsedThisMove,
                isBoardAbilityUsedThisMove = isBoardAbilityUsedThisMove,
                energy = energy,
                index = index,
                isAbilityUsedThisTurn = isAbilityUsedThisTurn,
                boardAbilities = new Dictionary<BoardAbilityType, int>(boardAbilities),
                activeBoardAbilityType = activeBoardAbilityType,
                currentPositionFilled = currentPositionFilled,
                Positions = Positions,
                destroyedPositionsHistory = new List<List<Point>>(destroyedPositionsHistory),
                collected = new List<int>(Collected),
                spawnBonus = spawnBonus,
                surfaceType = surfaceType,
                isPassiveAbility = isPassiveAbility,
                currentSwapFilled = currentSwapFilled,
                Swaps = Swaps
            };
        }
    }
}
