using Match3Engine.Data;

namespace services
{
    /// <summary>A friend challenge as the game server reports it: who, its state, and the room to meet in.</summary>
    public class ChallengeDetails
    {
        public ChallengeState state;
        public ChallengeRejectionReason rejectionReason;
        public string friendId;
        public string friendName;
        public string friendFbId;
        public string roomName;
        // master server of the room, when it is not the one the client is on
        public string address;

        public UserState ToUserState()
        {
            return new UserState
            {
                userId = friendId,
                userName = friendName,
                fbUserId = friendFbId
            };
        }
    }
}
