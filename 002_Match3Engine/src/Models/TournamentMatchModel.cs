/*
 * Plain data for one tournament match: status, players, time banks, scores, turn, winner and the
 * link to a child match.
 */
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class TournamentMatchModel
	{
		public string Id;
		public string GameId;
		public TournamentMatchStatus Status;
		public string ChildMatchId;
		public List<string> UserIds;
		public List<int> TimeBank;
		public List<int> Scores;
		public int Turn;
		public int IsPlaying;
		public int StartTime;
		public bool IsTimeout;
		public string WinnerUserId;
		public bool IsLeaf;
	}
}
