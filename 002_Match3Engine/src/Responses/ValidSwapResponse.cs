using System;
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine.Responses
{
    public struct ValidSwapResponse
    {
        public Point position1;
        public Point position2;
        public SlotValueType? specialResult;
        public List<ComboModel> combosToDestroy;
        public Action afterSwapCallback;
    }
}
