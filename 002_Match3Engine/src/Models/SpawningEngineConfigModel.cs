/*
 * Serializable spawning tuning: gem weights, a fix-fill flag, min and max targets for initial and
 * ongoing possible matches and special matches, prevention chances and limits, rubber banding, a
 * move score estimate and a priority factor.
 */
using System;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    [Serializable]
    public class SpawningEngineConfigModel
    {
        public GemsWeightsModel gemsWeights;
        public bool isFixFill = true;
        public int initialMinWantedUserColorSlots = 3;
        public int initialMaxWantedUserColorSlots = 8;
        public int initialWantedPossibleMatchesMin = 4;
        public int initialWantedPossibleMatchesMax = 6;
        public int initialWantedPossibleSpecialMatchesMin = 0;
        public int initialWantedPossibleSpecialMatchesMax = 1;
        /// <summary>
        /// The initializers apply whenever an instance is built through the constructor; for
        /// example, the ongoing possible-match target defaults to a range of 3 to 6.
        /// </summary>
        public int wantedPossibleMatchesMin = 3;
        public int wantedPossibleMatchesMax = 6;
        public int wantedPossibleSpecialMatchesMin = 1;
        public int wantedPossibleSpecialMatchesMax = 2;

        public int maxDifferenceForPrevent = 30;
        public int preventMatchBaselineChance = 50;
        public int preventComboBaselineChance = 50;

		public int preventComboMinimumChance = 0;
		public int preventMatchMinimumChance = 0;
        public bool rubberBanding = true;
		public int moveScoreEstimate = 10;
		public float priorityFactor = 1.2f;
    }
}
