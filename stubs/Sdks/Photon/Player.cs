// Stand-in for ExitGames.Client.Photon.LoadBalancing.Player (Photon LoadBalancing client): a player in a room.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class Player
	{
		public Player(string nickName, int actorNumber, bool isLocal)
		{
			NickName = nickName;
			ActorNumber = actorNumber;
			IsLocal = isLocal;
		}

		public int ActorNumber { get; internal set; }
		public bool IsLocal { get; private set; }
		public string NickName { get; set; }
		public string UserId { get; internal set; }
		public bool IsInactive { get; internal set; }
		public Hashtable CustomProperties { get; internal set; } = new Hashtable();
		internal Room RoomReference { get; set; }

		public bool IsMasterClient { get { return RoomReference != null && RoomReference.MasterClientId == ActorNumber; } }

		public bool SetCustomProperties(Hashtable propertiesToSet)
		{
			foreach (var pair in propertiesToSet)
				CustomProperties[pair.Key] = pair.Value;
			return true;
		}

		public override string ToString()
		{
			return string.Format("#{0:00} '{1}'", ActorNumber, NickName);
		}
	}
}
