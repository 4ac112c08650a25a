/*
 * Plain result record returned by board hooks; DustvilleDuelBoard fills only convertedSlots and
 * leaves the other fields at their defaults.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    public class BoardEventModel
    {
        public List<Point> convertedSlots;
        public CellsConversionModel convertedCells;
        public int scoreGain;
        public int energyGain;
        public Action callback;
    }
}
