// Stand-in for ExitGames.Client.Photon.LoadBalancing.ParameterCode (Photon LoadBalancing client): keys of event/operation parameters.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class ParameterCode
	{
		public const byte RoomName = 255;
		public const byte ActorNr = 254;
		public const byte CustomEventContent = 245;
		public const byte Data = 245;
		public const byte Code = 244;
	}
}
