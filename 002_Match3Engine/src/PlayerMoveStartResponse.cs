/*
 * Payload handed to onPlayerMoveStart handlers, holding a single PlayerControl reference.
 */
namespace Match3Engine
{
	public class PlayerMoveStartResponse
	{
		public PlayerControl player;		
		
		public PlayerMoveStartResponse()
		{}
	}
}
