/*
 * Per-match counters for ability use, match shapes, and destroyed or merged pieces keyed by string
 * names.
 */
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    [System.Serializable]
    public class MatchPlayStats
    {
        public int abilityUsed = 0;
        public int matchesThrees = 0;
        public int matchesFours = 0;
        public int matchesRShapes = 0;
        public int matchesFives = 0;
        public Dictionary<string, int> colorsDestroyed;
        public Dictionary<string, int> specialsDestroyed;
        public Dictionary<string, int> mergesCount;
        public MatchPlayStats() 
        {
            colorsDestroyed = new Dictionary<string, int>();
            specialsDestroyed = new Dictionary<string, int>();
            mergesCount = new Dictionary<string, int>();
            // Only colorsDestroyed is pre-seeded, with a zero entry for each SlotColor name.
            // specialsDestroyed and mergesCount start empty, and reading a missing key throws
            // KeyNotFoundException.
            foreach (SlotColor color in System.Enum.GetValues(typeof(SlotColor))) colorsDestroyed[color.ToString()] = 0;
        }
    }
}
