// Stand-in for ExitGames.Client.Photon.LoadBalancing.OpJoinRandomRoomParams (Photon LoadBalancing client): filter of a random join.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class OpJoinRandomRoomParams
	{
		public Hashtable ExpectedCustomRoomProperties;
		public byte ExpectedMaxPlayers;
		public TypedLobby TypedLobby;
		public string SqlLobbyFilter;
		public string[] ExpectedUsers;
	}
}
