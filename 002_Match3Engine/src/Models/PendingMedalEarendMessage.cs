/*
 * Medal award message whose chest reward is stored as a tier name string and turned into a
 * ChestTier by GetChestTier.
 */
using Match3Engine.Data;
using Match3Engine.Utils;
using System;

namespace Match3Engine.Models
{
	public class PendingMedalEarendMessage : PendingServerMessage
	{	
		public string medalId;
		public int coinReward;
		public int gemReward;
		public int starReward;
		public int amount;
		public int value;
		public string chestTierReward;

        public bool HasChest()
        {
		    return !string.IsNullOrEmpty(chestTierReward);
		}

		/// <summary>
		/// Enum.Parse throws on a name that matches no ChestTier; with no chest the result is Free,
		/// so Free alone cannot show whether a chest exists.
		/// </summary>
		public ChestTier GetChestTier()
		{
			if (HasChest())
            {
				return (ChestTier)Enum.Parse(typeof(ChestTier), chestTierReward);
			}
			else
            {
				return ChestTier.Free;
            }
		}
    }
}
