/*
 * Inherits all DisconnectSign behaviour unchanged and declares no members of its own.
 */
namespace view.disconnectSign
{
	using services;
	using UnityEngine;

	public class TournamentTreeDisconnectSign :  DisconnectSign
	{
	}
}
