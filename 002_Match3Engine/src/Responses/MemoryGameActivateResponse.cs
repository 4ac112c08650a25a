using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Responses
{
    public class MemoryGameActivateResponse
    {
        public List<Point> pointsToRemember = new List<Point>();
        public List<Point> clickedPositions = new List<Point>();
    }
}
