/*
 * Reports the end of a player's move: whether the turn ended, its move stats and a callback.
 */
using System;
using Match3Engine.Data;

namespace Match3Engine.Responses
{
    public struct PlayerMoveEndResponse
    {
        public PlayerControl player;
        public bool turnEnded;
        public MoveStats moveStats;
        public Action onDoneCallback;
    }
}
