// Stand-in for ExitGames.Client.Photon.LoadBalancing.ClientState (Photon LoadBalancing client): the client's connection state.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum ClientState
	{
		Uninitialized,
		PeerCreated,
		ConnectingToMasterserver,
		ConnectedToMasterserver,
		Authenticating,
		Authenticated,
		ConnectedToMaster,
		JoinedLobby,
		DisconnectingFromMasterserver,
		ConnectingToGameserver,
		ConnectedToGameserver,
		Joining,
		Joined,
		Leaving,
		DisconnectingFromGameserver,
		Disconnecting,
		Disconnected
	}
}
