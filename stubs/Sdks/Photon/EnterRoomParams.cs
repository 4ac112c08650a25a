// Stand-in for ExitGames.Client.Photon.LoadBalancing.EnterRoomParams (Photon LoadBalancing client): what to create or join.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class EnterRoomParams
	{
		public string RoomName;
		public RoomOptions RoomOptions;
		public TypedLobby Lobby;
		public Hashtable PlayerProperties;
		public bool CreateIfNotExists;
		public bool RejoinOnly;
		public string[] ExpectedUsers;
	}
}
