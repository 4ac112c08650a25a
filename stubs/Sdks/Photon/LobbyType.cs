// Stand-in for ExitGames.Client.Photon.LoadBalancing.LobbyType (Photon LoadBalancing client): the kinds of lobby.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum LobbyType : byte
	{
		Default = 0,
		SqlLobby = 2,
		AsyncRandomLobby = 3
	}
}
