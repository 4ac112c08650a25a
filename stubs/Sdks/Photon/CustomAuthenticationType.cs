// Stand-in for ExitGames.Client.Photon.LoadBalancing.CustomAuthenticationType (Photon LoadBalancing client).
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum CustomAuthenticationType : byte
	{
		Custom = 0,
		Facebook = 2,
		None = byte.MaxValue
	}
}
