// Stand-in for ExitGames.Client.Photon.SendOptions (Photon client): how an operation is sent.
namespace ExitGames.Client.Photon
{
	public struct SendOptions
	{
		public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
		public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };

		public bool Reliability;
		public byte Channel;
	}
}
