using Match3Engine.Data;

namespace ui.boosterChallenge
{
    /// <summary>A player on the booster challenge list, with the record of the games against them.</summary>
    public class ChallengeData
    {
        public string userId;
        public string fbUserId;
        public string userName;
        public string picUrl;
        public bool isOnline;
        public int wonAgainst;
        public int playedAgainst;

        public UserState ToUserState()
        {
            return new UserState
            {
                userId = userId,
                fbUserId = fbUserId,
                userName = userName,
                picUrl = picUrl
            };
        }
    }
}
