// Stand-in for ExitGames.Client.Photon.LoadBalancing.OperationCode (Photon LoadBalancing client): codes of operations.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class OperationCode
	{
		public const byte Authenticate = 230;
		public const byte JoinLobby = 229;
		public const byte LeaveLobby = 228;
		public const byte CreateGame = 227;
		public const byte JoinGame = 226;
		public const byte JoinRandomGame = 225;
		public const byte Leave = 254;
		public const byte RaiseEvent = 253;
		public const byte SetProperties = 252;
	}
}
