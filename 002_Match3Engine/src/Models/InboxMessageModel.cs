/*
 * Defines a chain of inbox message types. The base holds an id and a send time. A reward layer
 * adds four currency amounts and a claimed flag. Subclasses extend it with gift sender details and
 * send-back flags, a show name, or a weekly competition type and final ranking.
 */
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class InboxMessageModel
	{
		public string id { get; set; }
		public long sentTime { get; set; }
	}

	public class InboxRewardMessageModel : InboxMessageModel
	{
		public int coinsAmount { get; set; }
		public int gemsAmount { get; set; }
		public int tokensAmount { get; set; }
		public int vipPointsAmount { get; set; }
		public bool isClaimed { get; set; }
	}

	public class InboxGiftMessageModel : InboxRewardMessageModel
	{
		public string friendFbUserId { get; set; }
		public string friendUserId { get; set; }
		public string friendUserName { get; set; }
		public bool didSendGiftBack { get; set; }
		public GiftSource giftSource { get; set; }
		public string customTitle { get; set; }
		public string customSubtitle { get; set; }
		public bool disallowSendBack { get; set; }
	}

	/// <summary>
	/// Adds no members, so only the runtime type tells a level-up reward apart from other reward
	/// messages.
	/// </summary>
	public class InboxLevelUpMessageModel : InboxRewardMessageModel
	{

	}

	public class InboxMatchMasterMessageModel : InboxRewardMessageModel
	{
		public string showName { get; set; }
	}


	public class InboxWeeklyCompetitionRewardMessageModel : InboxRewardMessageModel
	{
		public WeeklyCompetitionType weeklyCompetitionType;
		public int finalRanking {get; set; }
	}

}
