/*
 * Plain data for a tournament player: identity, ability type, rank and status flags.
 */
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class TournamentPlayerModel
	{
		public string UserId;
		public string FbUserId;
		public string Name;
		public string PictureUrl;
		public SpecialAbilityType AbilityType;
		public int Rank;
		public bool IsRetired;
		public bool IsDisconnected;
	}
}
