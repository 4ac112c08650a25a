/*
 * Describes a batch of cell changes for the board: each entry pairs a replacement cell with its
 * point, and the batch can carry a completion callback.
 */
using System;
using System.Collections.Generic;

using Match3Engine;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    [Serializable]
    public class ConvertCellModel
    {
        public CellModel newCell;
        public Point position;
        public ConvertCellModel(CellModel newCell, Point position)
        {
            this.newCell = newCell;
            this.position = position;
        }
    }

    [Serializable]
    public class CellsConversionModel
    {
        public List<ConvertCellModel> conversions;
        /// <summary>
        /// This is null when the constructor gets no callback.
        /// </summary>
        public Action doneCallback;

        public CellsConversionModel(List<ConvertCellModel> conversions, Action doneCallback = null) {
            this.conversions = conversions;
            this.doneCallback = doneCallback;
        }
    }
}
