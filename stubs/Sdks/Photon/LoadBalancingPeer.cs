// Stand-in for ExitGames.Client.Photon.LoadBalancing.LoadBalancingPeer (Photon LoadBalancing client): the connection's
// timing as the client reads it. Server and client share this process, so the round trip takes no time.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class LoadBalancingPeer
	{
		public int ServerTimeInMilliSeconds { get { return System.Environment.TickCount; } }
		public int RoundTripTime { get { return 0; } }
		public int RoundTripTimeVariance { get { return 0; } }
	}
}
