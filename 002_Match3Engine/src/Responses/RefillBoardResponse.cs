/*
 * Carries the board with its slot moves and refill positions, a flag for more destruction, and a
 * callback, matching those DestructionResponse fields.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine.Responses
{
    public struct RefillBoardResponse
    {
        public BoardModel board;
        public List<SlotMove> moveList;
        public List<Point> refillPositions;
        public bool isMoreToDestroy;
        public Action onDoneCallback;
    }
}
