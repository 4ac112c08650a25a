/*
 * Pairs the player whose turn starts with an Action callback.
 */
using System;

namespace Match3Engine.Responses
{
    public struct StartTurnResponse
    {
        public PlayerControl player;
        public Action onDoneCallback;
    }
}
