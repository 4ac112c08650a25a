// Stand-in for ExitGames.Client.Photon.LoadBalancing.RoomOptions (Photon LoadBalancing client): settings of a room to create.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class RoomOptions
	{
		public bool IsVisible = true;
		public bool IsOpen = true;
		public byte MaxPlayers;
		public int PlayerTtl;
		public int EmptyRoomTtl;
		public bool PublishUserId;
		public Hashtable CustomRoomProperties;
		public string[] CustomRoomPropertiesForLobby = new string[0];
		public string[] Plugins;
	}
}
