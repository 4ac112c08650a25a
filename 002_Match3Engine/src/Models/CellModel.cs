/*
 * Holds a board cell's type and color as a serializable value, with a constructor that copies both
 * fields from another cell.
 */
using System;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models {
    [Serializable]
    public struct CellModel {
        public CellType cellType;
        public SlotColor cellColor;

        public CellModel(CellModel cell) {
            this.cellType = cell.cellType;
            this.cellColor = cell.cellColor;
        }
    }
}
