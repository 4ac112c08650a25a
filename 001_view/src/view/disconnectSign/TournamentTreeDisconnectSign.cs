namespace view.disconnectSign
{
	using loader;
	using services;
	using UnityEngine;

	public class TournamentTreeDisconnectSign :  DisconnectSign
	{
	}
}
