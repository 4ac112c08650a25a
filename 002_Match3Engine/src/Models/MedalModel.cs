/*
 * Record of a player's medal: id, amount, current and target progress toward the next medal, and
 * an extraData string.
 */
using System;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class MedalModel
	{
        public String medalId;
        public int amount;
		public int nextMedalCurrent;
		public int nextMedalTarget;
        public String extraData;
    }
}
