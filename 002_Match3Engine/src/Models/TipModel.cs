/*
 * Plain tip data: a name, minimum and maximum arena indices, and forceOnArenaIndexUnlocked.
 */
using Match3Engine.Data;

namespace Match3Engine.Models
{
    public class TipModel
    {
        public string name;
        public int minArenaIndex;
        public int maxArenaIndex;
        public int forceOnArenaIndexUnlocked;
    }
}
