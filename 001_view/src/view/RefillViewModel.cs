using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Models;

namespace view
{
    /// <summary>
    /// The board after a destruction: slots that moved down and the new slots that drop in
    /// </summary>
    public class RefillViewModel
    {
        public BoardModel board;
        public List<SlotMove> moveList;
        public List<Point> refillPositions;
    }
}
