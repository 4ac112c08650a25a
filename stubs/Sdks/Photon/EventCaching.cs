// Stand-in for ExitGames.Client.Photon.LoadBalancing.EventCaching (Photon LoadBalancing client): whether the room caches a raised event.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum EventCaching : byte
	{
		DoNotCache = 0,
		AddToRoomCache = 4,
		AddToRoomCacheGlobal = 5,
		RemoveFromRoomCache = 6
	}
}
