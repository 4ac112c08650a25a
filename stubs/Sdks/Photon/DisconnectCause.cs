// Stand-in for ExitGames.Client.Photon.LoadBalancing.DisconnectCause (Photon LoadBalancing client): why the client got disconnected.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum DisconnectCause
	{
		None,
		DisconnectByClientLogic,
		DisconnectByServerLogic,
		ExceptionOnConnect,
		Exception,
		ClientTimeout,
		ServerTimeout
	}
}
