/*
 * Show unlock message: coin reward, chest tier, the show's index and id, and ids of an unlocked
 * special ability and character.
 */
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
	public class PendingShowUnlockedMessage : PendingServerMessage
	{		
		public int coinReward;
		public ChestTier chestTierReward;
		public int showIndex;
		public string showId;
		public string unlockedSpecialAbilityId;
		public string unlockedCharacterId;				
	}
}
