using System;

namespace Match3Engine.Data
{
	/// <summary>A friend of the user (UserState.friendsData) with the record of their games.</summary>
	[Serializable]
	public class FriendUserState
	{
		public string userId;
		public string userName;
		public string fbUserId;
		public string picUrl;
		public string country;
		public string skinId;
		public int trophies;
		public bool isOnline;
		public int wonAgainst;
		public int playedAgainst;
		public int lastRewardTrophies;

		public UserState ToUserState()
		{
			return new UserState
			{
				userId = userId,
				userName = userName,
				fbUserId = fbUserId,
				picUrl = picUrl,
				country = country,
				skinId = skinId,
				trophies = trophies
			};
		}
	}
}
