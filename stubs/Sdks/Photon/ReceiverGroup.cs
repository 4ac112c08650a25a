// Stand-in for ExitGames.Client.Photon.LoadBalancing.ReceiverGroup (Photon LoadBalancing client): who gets a raised event.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum ReceiverGroup : byte
	{
		Others = 0,
		All = 1,
		MasterClient = 2
	}
}
