/*
 * Pairs a board event's data with an Action callback in one struct.
 */
using System;
using Match3Engine.Models;

namespace Match3Engine.Responses
{
    public struct BoardEventResponse
    {
        public Action onDoneCallback;
        public BoardEventModel boardEventData;
    }
}
