/*
 * Holds the tunable rules of a match, with field initializers as defaults, and can layer one rule
 * set onto another. Merge clones the incoming rules and copies a chosen subset of fields into this
 * instance, each under its own condition. Clone is a memberwise copy that gives the dictionaries,
 * the gem weights and the row arrays their own containers. ToString formats a subset of fields on
 * one line.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class MatchRulesModel
	{
        public string id;
        /// <summary>
        /// These defaults are 2 moves per turn, 10 turns, a timePerTurn of 30, 6 colors and a board
        /// size of 7.
        /// </summary>
        public int movesPerTurn = 2;
        public int turnsPerGame = 10;
        public int timePerTurn = 30;
        public bool abilityLocked;
        public bool isTimer = true;
        /// <summary>
        /// DefaultValue is metadata only, for tools that read it; the initializer is what sets the
        /// field to true.
        /// </summary>
        [DefaultValue(true)] public bool extraMoveEnabled = true;
        public int colorsCount = 6;
        public int energyMult = 1;
        public bool bothColorsChargeEnergy = false;
        public bool explosionOnMatch = false;
        public bool specialsAutoExplode = false;
        [DefaultValue(true)] public bool conditionalTimeBonus = true;
        public bool reshuffleEveryTurn = false;
        public int boardSize = 7;
        public bool hintsEnabled = false;
        [DefaultValue(true)] public bool reduceMoveOnValidSwap = true;
        public LogicModel.Row[] customCells;
        public int hintIntervalBetweenHints;
        public int hintIntervalToFirstHint;
        public Dictionary<BoardAbilityType, int> boardAbilities;
        public Dictionary<SlotColor, int> colorScoreOverride;
        public GemsWeightsModel gemWeights;
        public bool disableMatchPrevention;
        public RefillLogicOverrideModel refillLogicOverride;
        public bool humanAlwaysFirst;
        public int increaseSpecialAbilityCostEveryUseBy = 0;
        public bool allSpecialsLightning;
        public BoardModelName boardModelName;
        public int specialAbilityCostOverride = 0;
        public Dictionary<string, object> extraData;
        public bool anySwapValid;
        public bool winByRounds;
        public bool winByBestRound;
        public Gravity gravity;
        public string tipId;
        public List<SpecialAbilityType> preventedBoosters;
        public int boardMatchesForReshuffle;
        public LogicModel.Row[] boardControl;
        public LogicModel.Row[] slotControl;

        public void Merge(MatchRulesModel rules)
        {
            // Working on a clone means the dictionaries and arrays taken below are not shared with
            // the rules argument.
            MatchRulesModel rulesToMerge = rules.Clone();
            // Counts are merged only when positive, so merging a movesPerTurn of 0 onto 2 leaves
            // 2.
            if (rulesToMerge.movesPerTurn > 0) movesPerTurn = rulesToMerge.movesPerTurn;
            if (rulesToMerge.turnsPerGame > 0) turnsPerGame = rulesToMerge.turnsPerGame;
            if (rulesToMerge.timePerTurn > 0) timePerTurn = rulesToMerge.timePerTurn;
            // Each compare-then-assign line ends with the incoming value in place, so hint
            // intervals are overwritten even when they are 0.
            if (rulesToMerge.abilityLocked != abilityLocked) abilityLocked = rulesToMerge.abilityLocked;
            if (rulesToMerge.hintsEnabled != hintsEnabled) hintsEnabled = rulesToMerge.hintsEnabled;
            if (rulesToMerge.hintIntervalBetweenHints != hintIntervalBetweenHints) hintIntervalBetweenHints = rulesToMerge.hintIntervalBetweenHints;
            if (rulesToMerge.hintIntervalToFirstHint != hintIntervalToFirstHint) hintIntervalToFirstHint = rulesToMerge.hintIntervalToFirstHint;
            // Reference fields are taken only when non-null, so a rule set without gem weights
            // keeps the current ones.
            if (rulesToMerge.gemWeights != null) gemWeights = rulesToMerge.gemWeights;
            if (rulesToMerge.boardAbilities != null) boardAbilities = rulesToMerge.boardAbilities;
            if (rulesToMerge.slotControl != null) slotControl = rulesToMerge.slotControl;
            if (rulesToMerge.boardControl != null) boardControl = rulesToMerge.boardControl;
            // These five fields are copied unconditionally, so the incoming defaults overwrite the
            // current values. Fields not listed, such as colorsCount, boardSize or extraData, are
            // never merged.
            isTimer = rulesToMerge.isTimer;
            allSpecialsLightning = rulesToMerge.allSpecialsLightning;
            winByRounds = rulesToMerge.winByRounds;
            winByBestRound = rulesToMerge.winByBestRound;
            gravity = rulesToMerge.gravity;
        }

        public MatchRulesModel Clone()
        {
            // MemberwiseClone shares every reference. The lines below replace only the listed
            // containers, and Array.Clone copies just the element references. customCells,
            // refillLogicOverride and preventedBoosters stay shared with the original.
            MatchRulesModel clone = this.MemberwiseClone() as MatchRulesModel;
            if (boardAbilities != null)
                clone.boardAbilities = new Dictionary<BoardAbilityType, int>(boardAbilities);
            if (colorScoreOverride != null)
                clone.colorScoreOverride = new Dictionary<SlotColor, int>(colorScoreOverride);
            if (extraData != null)
                clone.extraData = new Dictionary<string, object>(extraData);
            if (gemWeights != null)
                clone.gemWeights = gemWeights.Clone();
            if (boardControl != null)
                clone.boardControl = (LogicModel.Row[])boardControl.Clone();
            if (slotControl != null)
                clone.slotControl = (LogicModel.Row[])slotControl.Clone();
            return clone;
        }

        public override string ToString()
        {
            // Covers eleven scalar fields and leaves out every list, dictionary and array.
            return string.Format("MovesPerTurn:{0} TurnsPerGame:{1} TimePerTurn:{2} AbilityLocked:{3} IsTimer:{4} ExtraMoveEnabled:{5} colorsCount:{6} energyMult:{7} winByTurns:{8} winByBestTurn:{9} gravity:{10}", 
                movesPerTurn, turnsPerGame, timePerTurn, abilityLocked, isTimer, extraMoveEnabled, colorsCount, energyMult, winByRounds, winByBestRound, gravity);
        }
	}
}
