/*
 * Holds a team's settings, trophy and chest progress, activity figures and member list, and is
 * marked serializable so the whole team can be stored or sent at once. The copy constructor
 * duplicates the team together with its collections, producing a snapshot that can be changed
 * without altering the original object.
 */
using Match3Engine.Data;
using System.Collections.Generic;
using System;

namespace Match3Engine.Models
{
	[Serializable]
	public class TeamModel
	{
		public string teamId;
		public string name;
		public string token;
		public string description;
		public string icon;
		public bool isOpen;
		public int trophiesRequired;
		public int trophies;
		public int nextChestTime;
		public int currentChestCounter;
		public int currentChestEndTime;
		public string messagesChannel;
		public bool wonLastSeason;
		public int memberCount;
		public List<TeamEntryModel> teamEntries;
		public int onlineUsers;
		public int helpsThisWeek;
		public List<int> chestStarsPerLevel;
		public bool currentChestActivated;
		public float activityMeasure;

		public TeamModel()
		{
		}

		public TeamModel(TeamModel tm)
		{
			teamId = tm.teamId;
			name = tm.name;
			token = tm.token;
			description = tm.description;
			icon = tm.icon;
			isOpen = tm.isOpen;
			trophiesRequired = tm.trophiesRequired;
			trophies = tm.trophies;
			nextChestTime = tm.nextChestTime;
			currentChestCounter = tm.currentChestCounter;
			currentChestEndTime = tm.currentChestEndTime;
			messagesChannel = tm.messagesChannel;
			wonLastSeason = tm.wonLastSeason;
			memberCount = tm.memberCount;
			onlineUsers = tm.onlineUsers;
			helpsThisWeek = tm.helpsThisWeek;
			// The per-level star values go into a new list, so editing the copy's list leaves the
			// source's untouched.
			chestStarsPerLevel = new List<int>(tm.chestStarsPerLevel);
			currentChestActivated = tm.currentChestActivated;
			activityMeasure = tm.activityMeasure;

			// A null member list stays null rather than becoming empty; otherwise each entry goes
			// through the TeamEntryModel copy constructor, so member lists and requests are
			// duplicated too.
			if (tm.teamEntries != null)
			{
				teamEntries = new List<TeamEntryModel>();
				foreach (var tem in tm.teamEntries)
					teamEntries.Add(new TeamEntryModel(tem));
			}
		}
	}
}
