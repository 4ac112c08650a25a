// Stand-in for ExitGames.Client.Photon.LoadBalancing.TypedLobby (Photon LoadBalancing client), with the
// project's own lobbies (MatchMakingLobby, TournamentsLobby, ChallengesLobby) as statics.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class TypedLobby
	{
		public static readonly TypedLobby Default = new TypedLobby();
		public static readonly TypedLobby MatchMakingLobby = new TypedLobby("matchmaking", LobbyType.Default);
		public static readonly TypedLobby TournamentsLobby = new TypedLobby("tournaments", LobbyType.Default);
		public static readonly TypedLobby ChallengesLobby = new TypedLobby("challenges", LobbyType.Default);

		public string Name;
		public LobbyType Type;

		public TypedLobby()
		{
			Name = string.Empty;
			Type = LobbyType.Default;
		}

		public TypedLobby(string name, LobbyType type)
		{
			Name = name;
			Type = type;
		}

		public bool IsDefault { get { return string.IsNullOrEmpty(Name) && Type == LobbyType.Default; } }

		public override string ToString()
		{
			return string.Format("lobby '{0}'[{1}]", Name, Type);
		}
	}
}
