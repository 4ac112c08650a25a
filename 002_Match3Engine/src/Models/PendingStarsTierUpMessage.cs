/*
 * Pending message for reaching a new stars tier, with its coin reward.
 */
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
	public class PendingStarsTierUpMessage : PendingServerMessage
	{
		public int starsTier;
		public int coinReward;
    }
}
