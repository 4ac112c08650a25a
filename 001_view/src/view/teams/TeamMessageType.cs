/*
 * Enumerates team message kinds; None is first, so it is the enum's default value.
 */
using UnityEngine;

namespace view.teams
{
    public enum TeamMessageType
    {
        None,
        InfoMessage,
        KickMessage,
        RequestMessage,
        UserMessage,
        MatchMessage,
        HighScoreMessage,
        WinStreakMessage,
        TeamCreatedMessage
    }

}
