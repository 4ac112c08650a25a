/*
 * Serializable team request tracking progress (current) toward a target for a named item, along
 * with the team entries that helped. The copy constructor gives the copy its own helpers list, and
 * IsClaimable tells whether the reward can still be claimed.
 */
using Match3Engine.Data;
using System.Collections.Generic;
using System;

namespace Match3Engine.Models
{
	[Serializable]
	public class TeamRequestModel
	{
		public string teamRequestId;
		public List<string> helpedTeamEntryIds;
		public int target;
		public int current;
		public PrizeType itemType;
		public string itemName;
		public int requestedTime;
		public bool claimed;

		public TeamRequestModel()
		{
		}

		public TeamRequestModel(TeamRequestModel trm)
		{
			teamRequestId = trm.teamRequestId;
			// A new list, so changes to the copy's helpers do not touch the source.
			helpedTeamEntryIds = new List<string>(trm.helpedTeamEntryIds);
			target = trm.target;
			current = trm.current;
			itemType = trm.itemType;
			itemName = trm.itemName;
			requestedTime = trm.requestedTime;
			claimed = trm.claimed;
		}

		/// <summary>
		/// True only while unclaimed and progress has reached the target: current 5 with target 5
		/// gives true.
		/// </summary>
		public bool IsClaimable()
		{
			return !claimed && current >= target;
		}
	}
}
