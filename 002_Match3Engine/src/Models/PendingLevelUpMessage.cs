/*
 * Pending message holding the coin and token rewards for a level up.
 */
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
	public class PendingLevelUpMessage : PendingServerMessage
	{
		public int coinReward;
		public int tokensReward;		
    }
}
