/*
 * Holds the two points of an invalid swap and an Action run after rollback.
 */
using System;
using Match3Engine.Data;

namespace Match3Engine.Responses
{
    public struct InvalidSwapResponse
    {
        public Point position1;
        public Point position2;
        public Action postRollbackCallback;
    }
}
