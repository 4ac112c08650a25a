/*
 * Carries whether the ending turn is a tie breaker, plus an Action callback.
 */
using System;

namespace Match3Engine.Responses
{
    public struct EndTurnResponse
    {
        public bool isTieBreaker;
        public Action onDoneCallback;
    }
}
