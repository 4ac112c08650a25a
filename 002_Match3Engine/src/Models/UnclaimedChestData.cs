using System;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    /// <summary>
    /// Required data to indetify an unclaimed chest
    /// </summary>
	public class UnclaimedChestData
	{
        public String id;
        public ChestTier tier;
		public bool free;
		public ChestSource source;
    }
}
