// Stand-in for ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions (Photon LoadBalancing client): receivers and caching of a raised event.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class RaiseEventOptions
	{
		public static readonly RaiseEventOptions Default = new RaiseEventOptions();

		public EventCaching CachingOption;
		public byte InterestGroup;
		public int[] TargetActors;
		public ReceiverGroup Receivers;
	}
}
