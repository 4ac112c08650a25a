// Stand-in for ExitGames.Client.Photon.LoadBalancing.EventCode (Photon LoadBalancing client): codes of the server's
// own events (network/EventTranslate.cs reflects over these constants to name codes in the log).
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class EventCode
	{
		public const byte GameList = 230;
		public const byte GameListUpdate = 229;
		public const byte QueueState = 228;
		public const byte Match = 227;
		public const byte AppStats = 226;
		public const byte LobbyStats = 224;
		public const byte AzureNodeInfo = 210;
		public const byte Join = 255;
		public const byte Leave = 254;
		public const byte PropertiesChanged = 253;
		public const byte Disconnect = 252;
		public const byte ErrorInfo = 251;
		public const byte CacheSliceChanged = 250;
		public const byte AuthEvent = 223;
	}
}
