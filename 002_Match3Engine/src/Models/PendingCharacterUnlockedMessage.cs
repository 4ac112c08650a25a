/*
 * Pending message carrying only the id of an unlocked character.
 */
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
	public class PendingCharacterUnlockedMessage : PendingServerMessage
	{
		public string characterId;
    }
}
