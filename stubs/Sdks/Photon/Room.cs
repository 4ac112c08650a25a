// Stand-in for ExitGames.Client.Photon.LoadBalancing.Room (Photon LoadBalancing client): the room the client is in.
// No live player ever joins: the local player is alone in it (and so its master client), but for the bot that the
// room's game server (GameServer) seats.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class Room
	{
		internal int nextActorNumber = 1;
		internal GameServer Server;

		public Room(string roomName, RoomOptions options)
		{
			options = options ?? new RoomOptions();
			Name = roomName;
			IsOpen = options.IsOpen;
			IsVisible = options.IsVisible;
			MaxPlayers = options.MaxPlayers;
			PlayerTtl = options.PlayerTtl;
			EmptyRoomTtl = options.EmptyRoomTtl;
			if (options.CustomRoomProperties != null)
				SetCustomProperties(options.CustomRoomProperties);
		}

		public string Name { get; private set; }
		public bool IsOpen { get; set; }
		public bool IsVisible { get; set; }
		public byte MaxPlayers { get; set; }
		public int PlayerTtl { get; set; }
		public int EmptyRoomTtl { get; set; }
		public string[] ExpectedUsers { get; internal set; }
		public int MasterClientId { get; internal set; }
		public Hashtable CustomProperties { get; private set; } = new Hashtable();
		public Dictionary<int, Player> Players { get; private set; } = new Dictionary<int, Player>();
		public byte PlayerCount { get { return (byte)Players.Count; } }

		public Player GetPlayer(int id)
		{
			Player player;
			Players.TryGetValue(id, out player);
			return player;
		}

		public bool SetCustomProperties(Hashtable propertiesToSet)
		{
			foreach (var pair in propertiesToSet)
				CustomProperties[pair.Key] = pair.Value;
			return true;
		}

		internal void AddPlayer(Player player)
		{
			player.ActorNumber = nextActorNumber++;
			player.RoomReference = this;
			player.IsInactive = false;
			Players[player.ActorNumber] = player;
			if (MasterClientId == 0)
				MasterClientId = player.ActorNumber;
		}

		public override string ToString()
		{
			return string.Format("Room: '{0}' {1},{2} {3}/{4}", Name, IsVisible ? "visible" : "hidden", IsOpen ? "open" : "closed", PlayerCount, MaxPlayers);
		}
	}
}
