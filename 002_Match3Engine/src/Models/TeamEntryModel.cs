/*
 * Holds one member's record within a team, with identity, role, help and star counters, presence
 * flags, requested items and an optional pending request, and is marked serializable so it can be
 * stored or sent as a whole. The copy constructor builds an independent duplicate, and the picture
 * URL is computed from the stored social user id rather than kept as a field.
 */
using Match3Engine.Data;
using System.Collections.Generic;
using System;

namespace Match3Engine.Models
{
	[Serializable]
	public class TeamEntryModel
	{
		public string teamEntryId;
		public string userId;
		public string teamId;
		public bool isParticipatingInTeamChest;
		public int role;
		public int totalHelpsGiven;
		public int totalStarsEarned;
		public int helpsGivenToday;
		public int nextHelpsGivenResetTime;
		public string userName;
		public int trophies;
		public string fbUserId;
		public bool isOnline;
		public bool inactive;
		public List<PrizeData> itemsToRequest;
		public TeamRequestModel teamRequest;

		public TeamEntryModel()
		{
		}

		/// <summary>
		/// Value fields are assigned directly, while the list and request get fresh instances, so
		/// edits to the copy's collections or request do not reach the source entry.
		/// </summary>
		public TeamEntryModel(TeamEntryModel tem)
		{
			teamEntryId = tem.teamEntryId;
			userId = tem.userId;
			teamId = tem.teamId;
			isParticipatingInTeamChest = tem.isParticipatingInTeamChest;
			role = tem.role;
			totalHelpsGiven = tem.totalHelpsGiven;
			totalStarsEarned = tem.totalStarsEarned;
			helpsGivenToday = tem.helpsGivenToday;
			nextHelpsGivenResetTime = tem.nextHelpsGivenResetTime;
			userName = tem.userName;
			trophies = tem.trophies;
			fbUserId = tem.fbUserId;
			isOnline = tem.isOnline;
			inactive = tem.inactive;

			// A new list is built from the source's contents, so adding or removing items on one
			// entry leaves the other's list unchanged.
			itemsToRequest = new List<PrizeData>(tem.itemsToRequest);
			// A missing request stays null in the copy instead of being created empty.
			if (tem.teamRequest != null)
				teamRequest = new TeamRequestModel(tem.teamRequest);
		}

		/// <summary>
		/// Computed on every read, returning null when no fbUserId is set.
		/// </summary>
		public string pictureUrl
		{
			get
			{
				if (fbUserId != null)
				{
					return StringUtilities.GetPicURLFromID(fbUserId);
				}

				return null;
			}
		}
	}
}
