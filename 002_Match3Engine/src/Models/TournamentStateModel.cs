/*
 * Plain tournament state: status, event id, opening and closing times, matches, players and an
 * incremental-mode flag.
 */
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class TournamentStateModel
	{
		public string TournamentID;
		public TournamentStatus Status;
		public string EventID;
		public int ClosingAt;
		public int StartingAt;
		public List<TournamentMatchModel> Matches;
		public List<TournamentPlayerModel> Players;
		public bool IncrementalMode;
	}
}
