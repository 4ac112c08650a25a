using System;
using System.Collections.Generic;
using Match3Engine.Models;

namespace Match3Engine.Responses
{
    public class AutoMatchResponse
    {
        public List<PossibleMoveModel> moves = new List<PossibleMoveModel>();
        public List<ComboModel> combos;
        public Action onDoneCallback;
    }
}
