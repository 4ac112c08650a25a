/*
 * Holds a square match-three board as parallel slot and cell grids indexed [x, y], where x is the
 * column, and offers queries, mutation and gravity over it. Slot writes go through the indexers,
 * which clear the cached possible-moves list so the next read of PossibleMoves runs the analysis
 * again. The area-of-effect helpers combine static offset tables with either fixed single-step
 * shapes or rays that run to the board edge, then filter by damageability. Filling and refilling
 * hand the board to the spawning engine held by GameLogic in a fixed order of calls. Virtual hooks
 * that return null, or return their input unchanged, let overriding boards change turn, combo and
 * special-effect handling.
 */
using Match3Engine.Data;
using Match3Engine.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Match3Engine.Models
{
    /// <summary>
    /// Enumerating the board yields SlotModel entries only; cells are reached through GetCell and
    /// SetCell.
    /// </summary>
    [Serializable]
    public class BoardModel : IEnumerable<SlotModel>
    {
        /// <summary>
        /// Slot grid indexed [x, y]. The setter is private, but the array itself is exposed, so
        /// elements written directly into it skip the possible-moves cache reset that the indexers
        /// perform.
        /// </summary>
        public SlotModel[,] slots { get; private set; }
        /// <summary>
        /// Cell grid parallel to slots. SetCell writes here without clearing the possible-moves
        /// cache.
        /// </summary>
        public CellModel[,] cells { get; private set; }
        /// <summary>
        /// Rows is the length of dimension 1 (y) and Columns the length of dimension 0 (x); both
        /// are fixed at construction.
        /// </summary>
        public int Rows { get; private set; }
        public int Columns { get; private set; }
        /// <summary>
        /// Supplies the gravity. In the first constructor it also supplies the board size and the
        /// optional custom cell layout. Clone passes the same instance on to the copy.
        /// </summary>
        internal ArenaItemConfig arenaConfig;
        /// <summary>
        /// The current gravity on the board.
        /// </summary>
        public Gravity Gravity {
            get {
                // Read from the config on every access, so it follows any change made to the
                // config's match rules.
                return arenaConfig.matchRules.gravity;
            }
        }
        /// <summary>
        /// Extra-data used for story that shouldn't broadcast to other players
        /// </summary>
        internal Dictionary<string, object> extraData;
        /// <summary>
        /// Cached result of BoardAnalyzer.GetPossibleMoves, where null means it must be computed
        /// again. Both indexer setters reset it, and Clone hands the same list instance to the
        /// copy.
        /// </summary>
        List<PossibleMoveModel> possibleMoves;
        public List<PossibleMoveModel> PossibleMoves
        {
            get
            {
                // Lazy: the analysis runs only while the cache is null, and its result is kept
                // until an indexer write clears it.
                if (possibleMoves == null)
                {
                    possibleMoves = BoardAnalyzer.GetPossibleMoves(this, false);
                }
                return possibleMoves;
            }
        }
        public bool IsBoardSpecialExplodeImidiate = true;

        /// <summary>
        /// Store special board shapes.
        /// </summary>
        static Point[] smallBombDirections = new Point[]
        {
            new Point(-1,-1),
            new Point(0,-1),
            new Point(1,-1),
            new Point(1,0),
            new Point(1,1),
            new Point(0,1),
            new Point(-1,1),
            new Point(-1,0)
        };

        /// <summary>
        /// Offsets are (dx, dy) values added to a centre position. This table has the eight
        /// neighbours plus the four positions two steps away orthogonally, 12 in all; the centre
        /// itself is handled by isInclude.
        /// </summary>
        static Point[] bombDirections = new Point[]
        {
            new Point(-1,-1),
            new Point(0,-1),
            new Point(1,-1),
            new Point(1,0),
            new Point(1,1),
            new Point(0,1),
            new Point(-1,1),
            new Point(-1,0),
            new Point(-2,0),
            new Point(0,-2),
            new Point(2,0),
            new Point(0,2)
        };

        /// <summary>
        /// Twenty offsets: the 5x5 square around the centre without its four corners and without
        /// the centre.
        /// </summary>
        static Point[] starDirections = new Point[]
        {
            new Point(-1,-1),
            new Point(0,-1),
            new Point(1,-1),
            new Point(1,0),
            new Point(1,1),
            new Point(0,1),
            new Point(-1,1),
            new Point(-1,0),
            new Point(-2,-1),
            new Point(-2,0),
            new Point(-2,1),
            new Point(-1,-2),
            new Point(0,-2),
            new Point(1,-2),
            new Point(2,-1),
            new Point(2,0),
            new Point(2,1),
            new Point(-1,2),
            new Point(0,2),
            new Point(1,2),
        };

        /// <summary>
        /// Four orthogonal single steps, used as a fixed shape by GetPlus.
        /// </summary>
        static Point[] plusDirections = new Point[]
        {
            new Point(-1,0),
            new Point(1,0),
            new Point(0,-1),
            new Point(0,1)
        };

        /// <summary>
        /// Horizontal unit steps that GetRow walks as rays, so they reach every column of the row.
        /// </summary>
        static Point[] rowDirections = new Point[]
        {
            new Point(-1,0),
            new Point(1,0)
        };

        /// <summary>
        /// Up to three steps each way horizontally, used as a fixed shape. Near an edge, the
        /// offsets that fall off the board are dropped by Exists.
        /// </summary>
        static Point[] shortRowDirections = new Point[]
        {
            new Point(-3,0),
            new Point(-2,0),
            new Point(-1,0),
            new Point(1,0),
            new Point(2,0),
            new Point(3,0)
        };

        /// <summary>
        /// Vertical unit steps that GetColumn walks as rays across the whole column.
        /// </summary>
        static Point[] columnDirections = new Point[]
        {
            new Point(0,-1),
            new Point(0,1)
        };

        /// <summary>
        /// Up to three steps each way vertically, used as a fixed shape.
        /// </summary>
        static Point[] shortColumnDirections = new Point[]
        {
            new Point(0,-3),
            new Point(0,-2),
            new Point(0,-1),
            new Point(0,1),
            new Point(0,2),
            new Point(0,3)
        };

        /// <summary>
        /// Diagonal unit steps that GetSlopes walks as rays, covering both full diagonals through
        /// the centre.
        /// </summary>
        static Point[] slopesDirections = new Point[]
        {
            new Point(1,1),
            new Point(1,-1),
            new Point(-1,1),
            new Point(-1,-1)
        };

        /// <summary>
        /// Same offsets as plusDirections, but GetBolt walks them as rays, so a bolt covers the
        /// whole row and column while a plus covers only the four neighbours.
        /// </summary>
        static Point[] boltDirections = new Point[]
        {
            new Point(-1,0),
            new Point(1,0),
            new Point(0,-1),
            new Point(0,1)
        };
        /// <summary>
        /// Same eight neighbours as smallBombDirections, listed in a different order. Both are used
        /// as fixed shapes, so the order only changes the order of the returned points.
        /// </summary>
        static Point[] squareDirections = new Point[]
        {
            new Point(-1,-1),
            new Point(-1,0),
            new Point(-1,1),
            new Point(0,1),
            new Point(1,1),
            new Point(1,0),
            new Point(1,-1),
            new Point(0,-1)
        };

        /// <summary>
        /// Construct a new board model with the given slots and specific game type.
        /// </summary>
        public BoardModel(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary<string, object> extraData)
        {
            arenaConfig = config;
            // Both dimensions come from boardSize, so this constructor always builds a square
            // board whatever the sizes of the input arrays.
            int dim1 = config.matchRules.boardSize;
            int dim2 = config.matchRules.boardSize;

            slots = new SlotModel[dim1, dim2];
            cells = new CellModel[dim1, dim2];

            // Dimension 0 is x (columns) and dimension 1 is y (rows); every access in this class
            // uses [x, y].
            Rows = slots.GetLength(1);
            Columns = slots.GetLength(0);

            var customCellTypes = default(CellType[,]);
            // A custom cell layout is used only if its parsed matrix matches the board exactly.
            // Any size mismatch discards it, and every cell then falls back to a default
            // CellModel.
            if (config.matchRules.customCells != null)
            {
                customCellTypes = LogicModel.GetMatrixFromJson<CellType>(config.matchRules.customCells);
                if (customCellTypes.GetLength(0) != dim1 || customCellTypes.GetLength(1) != dim2)
                {
                    customCellTypes = null;
                }
            }

            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    SlotColor color = SlotColor.Empty;
                    // Input arrays smaller than the board are allowed and larger ones are cropped.
                    // Positions outside slotColors get Empty and positions outside slotValues get
                    // Normal. For example, a 6x6 slotColors on an 8x8 board leaves columns and
                    // rows 6 and 7 Empty.
                    if (x < slotColors.GetLength(0) && y < slotColors.GetLength(1))
                    {
                        color = slotColors[x, y];
                    }
                    SlotValueType value = SlotValueType.Normal;
                    if (x < slotValues.GetLength(0) && y < slotValues.GetLength(1))
                    {
                        value = slotValues[x, y];
                    }
                    // Writes go straight to the arrays instead of through the indexer; the cache
                    // field is still null at this point.
                    slots[x, y] = new SlotModel(color) { value = value };
                    cells[x, y] = customCellTypes == null ? new CellModel() : new CellModel() { cellType = customCellTypes[x, y] };
                }
            }
            // extraData is never null after construction, so later code can use it without a null
            // check.
            if (extraData == null)
            {
                this.extraData = new Dictionary<string, object>();
            }
            else
            {
                this.extraData = extraData;
            }
        }

        /// <summary>
        /// Construct a new board model with the given slots and specific game type.
        /// </summary>
        public BoardModel(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary<string, object> extraData)
        {
            arenaConfig = config;
            // The given arrays are stored as they are, not copied, so later writes through either
            // reference show up in both. Rows and Columns follow the slot array, and the cells
            // array is not checked against it.
            this.slots = slots;
            this.cells = cells;

            Rows = slots.GetLength(1);
            Columns = slots.GetLength(0);

            if (extraData == null)
            {
                this.extraData = new Dictionary<string, object>();
            }
            else
            {
                this.extraData = extraData;
            }
        }
        /// <summary>
        /// Get the default and immovable slots to make it ignore in the shuffle function.
        /// </summary>
        /// <returns></returns>
        protected virtual List<Point> DefaultShuffleIgnorePoints()
        {
            // This base board pins no positions; an override can return positions that Shuffle
            // must leave in place.
            return new List<Point>();
        }

        /// <summary>
        /// Shuffles the current board.
        /// </summary>
        public void Shuffle(RandomWrapper random, List<Point> ignoreList = null)
        {
            List<SlotModel> slotsCopy = new List<SlotModel>();
            // When a caller passes a list, the default points are appended to that same list, so
            // it grows by those points on every call.
            if (ignoreList == null)
                ignoreList = new List<Point>();
            ignoreList.AddRange(DefaultShuffleIgnorePoints());
            for (int y = 0; y < Rows; y++)
                for (int x = 0; x < Columns; x++)
                {
                    // First pass collects every movable, non-ignored slot in row order (y outer, x
                    // inner).
                    if (!slots[x, y].IsImmovable && !ignoreList.Contains(new Point(x, y)))
                        slotsCopy.Add(slots[x, y]);
                }

            // Second pass visits positions with the same test and in the same order, taking the
            // next shuffled slot for each position that qualifies. At (x, y) the test still sees
            // the original slot, because earlier writes touched only earlier positions.
            slotsCopy = slotsCopy.Shuffle(random);
            for (int y = 0; y < Rows; y++)
                for (int x = 0; x < Columns; x++)
                    if (!slots[x, y].IsImmovable && !ignoreList.Contains(new Point(x, y)))
                    {
                        // Writing through the indexer clears the possible-moves cache.
                        this[x, y] = slotsCopy[0]; 
                        slotsCopy.RemoveAt(0);
                    }
        }

        /// <summary>
        /// Gets or sets the slot at the point (x,y).
        /// </summary>
        public SlotModel this[int x, int y]
        {
            get { return slots[x, y]; }
            // Every write clears the possible-moves cache, even when the same slot is written
            // back.
            set { possibleMoves = null;  slots[x, y] = value; }
        }

        /// <summary>
        /// Gets or sets the slot on the given position.
        /// </summary>
        public SlotModel this[Point position]
        {
            get { return slots[position.x, position.y]; }
            set { possibleMoves = null;  slots[position.x, position.y] = value; }
        }

        /// <summary>
        /// Get the slot at the given point.
        /// </summary>
        public SlotModel GetSlot(int x, int y)
        {
            // No check beyond the array's own bounds: a position off the board throws
            // IndexOutOfRangeException.
            return slots[x, y];
        }

        /// <summary>
        /// Gets the slot on the given position.
        /// </summary>
        public SlotModel GetSlot(Point position)
        {
            return slots[position.x, position.y];
        }

        /// <summary>
        /// Get the cell at the given point.
        /// </summary>
        public CellModel GetCell(int x, int y)
        {
            return cells[x, y];
        }

        /// <summary>
        /// Gets the cell on the given position.
        /// </summary>
        public CellModel GetCell(Point position)
        {
            return GetCell(position.x, position.y);
        }

        /// <summary>
        /// Sets the cell at the given position
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="cell"></param>
        public void SetCell(int x, int y, CellModel cell)
        {
            // Cells are replaced without clearing the possible-moves cache.
            cells[x, y] = cell;
        }

        /// <summary>
        /// Sets the cell at the given position
        /// </summary>
        /// <param name="position"></param>
        /// <param name="cell"></param>
        public void SetCell(Point position, CellModel cell)
        {
            SetCell(position.x, position.y, cell);
        }

        /// <summary>
        /// Determines if the given position is on the board.
        /// </summary>
        public bool Exists(Point position)
        {
            // Valid positions are 0 to Columns-1 for x and 0 to Rows-1 for y. For example, on an
            // 8x8 board (8, 3) is off the board.
            if (position.x < 0 || position.y < 0 || position.x >= Columns || position.y >= Rows)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Check if the point on edge of the board.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool Edge(Point position)
        {
            // True for any position in the outer ring, such as (0, 5) or (7, 2) on an 8x8 board.
            // It does not call Exists, so (-1, 0) also returns true because its y is 0.
            if (position.x == 0 || position.y == 0 || position.x == Columns - 1 || position.y == Rows - 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines if the given position is on the board.
        /// </summary>
        public bool Exists(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Columns || y >= Rows)
                return false;
            else
                return true;
        }

        /// <summary>
        /// return an enumerator that iterates through the slots array (left to right, top to bottom)
        /// </summary>
        public IEnumerator<SlotModel> GetEnumerator()
        {
            // Cast flattens the 2D array in storage order, where the last index varies fastest.
            // Slots therefore come column by column: [0,0], [0,1] and so on, then [1,0].
            return slots.Cast<SlotModel>().GetEnumerator();
        }

        /// <summary>
        /// returns an enumerator that iterates through the collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Non-generic path, yielding the same order as the generic one.
            return slots.GetEnumerator();
        }
 
        /// <summary>
        /// Clone the current board deeply using the copy constructor so it wont pass by reference.
        /// </summary>
        public virtual BoardModel Clone()
        {
            // Fresh arrays let positions in the copy be replaced without affecting this board;
            // each element is assigned as it is.
            var slotsCopy = new SlotModel[Columns, Rows];
            var cellsCopy = new CellModel[Columns, Rows];

            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    slotsCopy[x, y] = slots[x, y];
                    cellsCopy[x, y] = cells[x, y];
                }
            }

            // The copy gets its own dictionary with the same entries, so adding or removing keys
            // in the copy leaves this board's data alone.
            var extraDataCopy = new Dictionary<string, object>(extraData);
            var boardCopy = new BoardModel(slotsCopy, cellsCopy, arenaConfig, extraDataCopy);

            // The copy starts with the same cached list instance. Its first indexer write drops
            // only its own reference and leaves this board's cache alone.
            boardCopy.possibleMoves = possibleMoves;
            return boardCopy;
        }

        /// <summary>
        /// Swaps the given slot with another one.
        /// </summary>
        public void Swap(int x1, int y1, int x2, int y2)
        {
            // Two indexer writes, each clearing the cache. Passing the same position for both ends
            // leaves the board unchanged.
            SlotModel slot1 = this[x1, y1];
            this[x1, y1] = this[x2, y2];
            this[x2, y2] = slot1;
        }

        /// <summary>
        /// Swaps the given slot with another one.
        /// </summary>
        public void Swap(Point pos1, Point pos2)
        {
            SlotModel slot1 = this[pos1];
            this[pos1] = this[pos2];
            this[pos2] = slot1;
        }

        /// <summary>
        /// Damage one strength of the slots at the given positions, blanking those that run out of strength.
        /// </summary>
        public void DamageSlots(List<Point> slotsPositions, bool aiSimulation)
        {
            foreach (var slotPosition in slotsPositions)
            {
                // A slot at 1 hit point or less is replaced by the blank slot; otherwise a copy
                // with one fewer hit point takes its place. For example, 3 becomes 2, and the slot
                // is blanked only on the call after it reaches 1. A position listed twice is
                // damaged twice.
                if (this[slotPosition].hitPoints <= 1)
                {
                    this[slotPosition] = SlotModel.blank;
                }
                else
                {
                    // A new slot built from the current one is stored instead of changing the
                    // existing one. The write goes through the indexer, so the cache is cleared.
                    SlotModel destroyedSlot = new SlotModel(this[slotPosition])
                    {
                        hitPoints = (byte)(this[slotPosition].hitPoints - 1)
                    };
                    this[slotPosition] = destroyedSlot;
                }
            }
        }

        /// <summary>
        /// Destroys the slot at the given location by setting it to the blank texture.
        /// </summary>
        public void DestroySlot(Point position)
        {
            this[position] = SlotModel.blank;
        }

        /// <summary>
        /// Drops the slots to their lowests positions.
        /// </summary>
        /// <returns>A list of SlotMove to indicate exactly how far each slot has moved.</returns>
        public List<SlotMove> DropSlotsDown()
        {
            List<SlotMove> slotMoves = new List<SlotMove>();

            // With Up gravity the scan starts at the last row and steps -1 towards row 0; with any
            // other gravity value it starts at row 0 and steps +1. rowEnd + rowDir is one past the
            // final row in the walking direction and serves as the loop bound.
            int rowStep = (Gravity == Gravity.Up ? Rows - 1 : 0);
            int rowDir = Gravity == Gravity.Up ? -1 : 1;
            int rowEnd = (Gravity == Gravity.Up ? 0 : Rows - 1);

            for (int x = 0; x < Columns; x++)
            {
                for (int y = rowStep; y != rowEnd + rowDir; y += rowDir) // from bottom row to top row
                {
                    // Each column is handled from its first hole in scan order. The break after
                    // the inner loop ends the column scan, because that loop has already walked
                    // the rest of the column.
                    if (this[x, y].color == SlotColor.Empty) // if hole
                    {
                        // The target position starts at the hole itself.
                        int lowestEmptySpotInColumn = y;
                        // go up the column and move every movable slot into the lowest empty spot
                        for (int i = y + rowDir; i != rowEnd + rowDir; i += rowDir)
                        {
                            SlotModel slotUpTheColumn = this[x, i];
                            // Immovable slots stay where they are and are stepped over, so the
                            // next movable slot lands in the current target instead.
                            if (slotUpTheColumn.IsImmovable)
                            {
                                continue;
                            }

                            // Every non-immovable slot after the hole moves to the target, empty
                            // ones included, and each move is recorded with its from and to
                            // positions.
                            this[x, lowestEmptySpotInColumn] = slotUpTheColumn;
                            this[x, i] = SlotModel.blank;

                            slotMoves.Add(new SlotMove()
                            {
                                slot = slotUpTheColumn,
                                from = new Point(x, i),
                                to = new Point(x, lowestEmptySpotInColumn)
                            });
                            // Skip over cells (that do not go through gravity)
                            for (int ii = lowestEmptySpotInColumn + rowDir; ii != rowEnd; ii += rowDir)
                            {
                                // After each move, the target advances along the column until it
                                // reaches an empty position; this walk stops before rowEnd.
                                // Example with non-Up gravity and 3 rows, column Empty, A, B: A
                                // moves from 1 to 0 and the target advances to 1; B moves from 2
                                // to 1; the result is A, B, Empty with two moves.
                                lowestEmptySpotInColumn = ii;
                                var cell = this[x, lowestEmptySpotInColumn];
                                if (cell.color == SlotColor.Empty)
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
            }
            // Moves are listed column by column, in the order they were made.
            return slotMoves;
        }

        public override int GetHashCode()
        {
            // Built from each slot's text in array storage order (x outer, y inner), so boards
            // whose slots print the same hash the same. Cells, config and extraData do not
            // contribute.
            string s = "";
            foreach (var item in slots)
                s += item.ToString();

            return s.GetHashCode();
        }

        /// <summary>
        /// returns a string representation of the board
        /// </summary>
        public override string ToString()
        {
            // Prints row by row (y outer, x inner) using the first two characters of each slot's
            // text. A slot whose text is shorter than two characters makes the indexing throw.
            StringBuilder stringRepresantion = new StringBuilder();
            stringRepresantion.Append("[");
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Columns; j++)
                {
                    stringRepresantion.Append(this[j, i].ToString()[0].ToString() + this[j, i].ToString()[1].ToString() + ", ");
                }
                stringRepresantion.Append("\n ");
            }
            stringRepresantion.Append("]");
            return stringRepresantion.ToString();
        }

        /// <summary>
        ///  Generates the player's occupation array for the given occupation settings. 
        ///  If the preconfigured levels mode is on, every position gets an empty occupation;
        ///  otherwise the occupation settings are copied.
        /// </summary>
        public static SurfaceType[,] GeneratePlayerOccupation(SurfaceType[][] occupationSettings, bool tzurMode)
        {
            // Width comes from the outer array and height from its first inner array. The outer
            // array must not be empty, and every inner array must be at least that long, or
            // indexing throws.
            int width = occupationSettings.Length;
            int height = occupationSettings[0].Length;

            SurfaceType[,] playerOccupation = new SurfaceType[width, height];

            // Set the occupation of the current player
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    // With tzurMode every position gets SurfaceType.None; otherwise each value is
                    // copied across position by position.
                    if (tzurMode)
                    {
                        playerOccupation[i, j] = SurfaceType.None;
                    }
                    else
                    {
                        playerOccupation[i, j] = occupationSettings[i][j];
                    }
                }
            }

            return playerOccupation;
        }

        /// <summary>
        /// Fills the current board with new slots.
        /// </summary>
        /// <param name="logic">The game logic holding the spawning engine</param>
        public virtual void Fill(GameLogic logic)
        {
            // The spawning engine steps run in this fixed order on the same board.
            // SetScoreOverrides gets null here, where RefillSlots passes the list of refilled
            // positions.
            SpawningEngine spawningEngine = logic.spawningEngine;
            spawningEngine.GenerateRandomBoard(this);

            spawningEngine.NormalizePossibleMatches(this, logic, null);
            spawningEngine.NormalizeSpecialMatches(logic, null);
            spawningEngine.NormalizeRedBlueCount(this);
            spawningEngine.ShiftExistingCombos(this);
            spawningEngine.SetScoreOverrides(this, logic, null);
        }

        public virtual List<Point> RefillSlots(GameLogic logic, bool isChainReaction)
        {
            SpawningEngine spawningEngine = logic.spawningEngine;
            // The positions that need a fill come from the engine, are passed to every later step,
            // and are returned to the caller.
            List<Point> requireSlotFills = spawningEngine.CountFillingSlotsAndUpdateColorsDictionary(this);
            var anyNormal = spawningEngine.FillAllEmptySlots(logic, this, requireSlotFills, isChainReaction);
            // Forcing a combo happens after the fill and before the score overrides, and only
            // while the engine's flag is set.
            if (spawningEngine.ForceNextCombo)
            {
                spawningEngine.SuperFoceCombo(this, requireSlotFills);
            }
            spawningEngine.SetScoreOverrides(this, logic, requireSlotFills);
            return requireSlotFills;
        }

        /// <summary>
        /// Game, move, turn and round hooks return null on this base board; an override can return
        /// a board event instead.
        /// </summary>
        public virtual BoardEventModel onGameStart(GameLogic logic)
        {
            return null;
        }
        public virtual BoardEventModel onMoveStart(GameLogic logic)
        {
            return null;
        }

        public virtual BoardEventModel onMoveEnd(GameLogic logic)
        {
            return null;
        }

        public virtual BoardEventModel onTurnStart(GameLogic logic)
        {
            return null;
        }
        
        public virtual BoardEventModel onTurnEnd(GameLogic logic)
        {
            return null;
        }

        public virtual BoardEventModel onRoundStart(GameLogic logic)
        {
            return null;
        }
        
        public virtual BoardEventModel onRoundEnd(GameLogic logic)
        {
            return null;
        }
        
        /// <summary>
        /// Remove from matching combos / clear any cells that mutate our special corner piece
        /// </summary>
        public virtual List<ComboModel> BeforeCombosDestroy(GameLogic logic, List<ComboModel> combosToDestroy, out bool deferFallPieces)
        {
            // By default, don't defer fall pieces
            deferFallPieces = false;
            // The same list instance comes back unchanged.
            return combosToDestroy;

        }

        public virtual ComboModel GetExtraMoveCombo(GameLogic logic, List<ComboModel> combosToDestroy)
        {
            // No extra-move combo on this base board.
            return null;
        }

        public List<Point> GetAreaOfEffectForShape(Point position, Point[] shape, bool isInclude, bool destructibleOnly = true)
        {
            List<Point> list = new List<Point>();
            // The centre only has to be damageable, while each offset position must also
            // auto-destruct or have more than one hit point. With destructibleOnly false, every
            // on-board position passes. Example: a plus at (0, 0) yields the centre, (1, 0) and
            // (0, 1), since the other two offsets fail Exists.
            if (isInclude && (!destructibleOnly || this[position].damageable))
            {
                list.Add(position);
            }
            foreach (Point point in shape)
            {
                Point position2 = position + point;
                if (Exists(position2) && (!destructibleOnly || (this[position2].damageable && (this[position2].autoDestruct || this[position2].hitPoints > 1))))
                {
                    list.Add(position2);
                }
            }
            return list;
        }

        public List<Point> GetAreaOfEffectForDirections(Point position, Point[] directions, bool isInclude = true, bool destructibleOnly = true)
        {
            List<Point> list = new List<Point>();
            if (isInclude && (!destructibleOnly || this[position].damageable))
            {
                list.Add(position);
            }
            for (int i = 0; i < directions.Length; i++)
            {
                Point point = position + directions[i];
                // Each direction is walked step by step to the board edge. A position that fails
                // the filter is skipped but does not stop the ray. Example: a row at (3, 2) on an
                // 8-wide board walks x = 2, 1, 0 and then 4 to 7, giving seven points plus the
                // centre.
                while (Exists(point))
                {
                    if (!destructibleOnly || (this[point].damageable && (this[point].autoDestruct || this[point].hitPoints > 1)))
                        list.Add(point);
                    point += directions[i];
                }
            }
            return list;
        }
        public List<Point> GetBomb(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForShape(position, bombDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetSmallBomb(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForShape(position, smallBombDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetStar(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForShape(position, starDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetFireworks(int amount, Point position, List<Point> ignore, RandomWrapper random)
        {
            // Nothing is prioritized. For a positive amount, the picks therefore come in random
            // order, up to amount, from positions that can take part in matches and are not in
            // ignore. The result is shorter when fewer positions qualify.
            return GetSlotPrioritize(random, amount, (x, y) => false, (x, y) => ignore.Contains(new Point(x, y)));
        }

        public List<Point> GetPlus(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForShape(position, plusDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetSquare(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForShape(position, squareDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetRow(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForDirections(position, rowDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetShortRow(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForShape(position, shortRowDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetColumn(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForDirections(position, columnDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetShortColumn(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForShape(position, shortColumnDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetSlopes(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForDirections(position, slopesDirections, isInclude, destructibleOnly);
        }

        public List<Point> GetBolt(Point position, bool isInclude = true, bool destructibleOnly = true)
        {
            return GetAreaOfEffectForDirections(position, boltDirections, isInclude, destructibleOnly);
        }

        /// <summary>
        /// Expects the special event to also check if falling pieces
        /// should hit this position (and what to do)
        /// </summary>
        public virtual List<Point> GetAreaOfBoardSpecialEffect(GameLogic logic, Point position, List<Point> positionsToDestroy)
        {
            return null;
        }

        /// <summary>
        /// Expects the cell effect to enter queue for destruction on next clear cycle.
        /// The cell destruction queue will add to points
        /// </summary>
        public virtual List<Point> GetAreaOfBoardSpecialCellEffect(GameLogic logic, Point position, List<Point> positionsToDestroy)
        {
            return null;
        }

        public List<Point> GetAll()
        {
            List<Point> ans = new List<Point>();
            // Lists every non-immovable position, column by column.
            for (int i = 0; i < Columns; i++)
            {
                for (int j = 0; j < Rows; j++)
                {
                    if (!this[i, j].IsImmovable)
                    {
                        ans.Add(new Point(i, j));
                    }
                }
            }
            return ans;
        }

        public List<Point> GetSlotPrioritize(RandomWrapper random, int amount, Func<int, int, bool> prioritize, Func<int, int, bool> ignore = null)
        {
            List<Point> ans = new List<Point>();

            // First stage: positions that can take part in matches and satisfy prioritize. The
            // ignore filter does not apply to them.
            var prioritized = Where((x, y) => this[x, y].CanParticipateInMatches() && prioritize(x, y));
            // If the first stage finds enough positions, amount of them are chosen at random.
            // Otherwise all of them are kept and the rest are drawn at random from
            // non-prioritized, non-ignored candidates. For example, amount 3 with one prioritized
            // position returns that position plus two random others.
            if (prioritized.Count < amount)
            {
                ans.AddRange(prioritized);
                if (ignore != null)
                    prioritized = Where((x, y) => this[x, y].CanParticipateInMatches() && !ignore(x, y) && !prioritize(x, y));
                else
                    prioritized = Where((x, y) => this[x, y].CanParticipateInMatches() && !prioritize(x, y));
            }

            prioritized = prioritized.Shuffle(random);
            // Stops at amount or when the candidates run out, so the list may be shorter than
            // amount. An amount of 0 or less returns an empty list.
            while (ans.Count < amount && prioritized.Count > 0)
            {
                ans.Add(prioritized[0]);
                prioritized.RemoveAt(0);
            }

            return ans;
        }

        public List<Point> GetSlotAt(Point position)
        {
            // Single-position area with no bounds or damageability check.
            return new List<Point> { position };
        }

        public List<Point> GetConvert(Point position)
        {
            return new List<Point> { position };
        }

        public string GetStateString()
        {
            // Concatenates each slot's text column by column (x outer, y inner), the same order
            // GetHashCode uses.
            string ans = string.Empty;
            for (int x = 0; x < Columns; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    ans += slots[x, y];
                }
            }
            return ans;
        }

        /// <summary>
        /// This helper and the Select, Where and Find helpers below all visit positions column by
        /// column, x outer and y inner, reading slots through the indexer.
        /// </summary>
        public void ForEach(Action<SlotModel> func)
        {
            for (int x = 0; x < Columns; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    func(this[x, y]);
                }
            }
        }

        public void ForEach(Action<int, int> func)
        {
            for (int x = 0; x < Columns; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    func(x, y);
                }
            }
        }

        public List<T> Select<T>(Func<SlotModel, T> func)
        {
            List<T> ans = new List<T>();
            for (int x = 0; x < Columns; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    ans.Add(func(this[x, y]));
                }
            }
            return ans;
        }

        public List<T> Select<T>(Func<int, int, T> func)
        {
            List<T> ans = new List<T>();
            for (int x = 0; x < Columns; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    ans.Add(func(x, y));
                }
            }
            return ans;
        }

        public List<Point> Where(Func<SlotModel, bool> func)
        {
            List<Point> ans = new List<Point>();
            for (int x = 0; x < Columns; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    if (func(this[x, y]))
                    {
                        ans.Add(new Point(x, y));
                    }
                }
            }
            return ans;
        }

        public List<Point> Where(Func<int, int, bool> func)
        {
            List<Point> ans = new List<Point>();
            for (int x = 0; x < Columns; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    if (func(x, y))
                    {
                        ans.Add(new Point(x, y));
                    }
                }
            }
            return ans;
        }

        public Point Find(Func<SlotModel, bool> func)
        {
            for (int x = 0; x < Columns; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    if (func(this[x, y]))
                    {
                        return new Point(x, y);
                    }
                }
            }
            // Returns the first match in column order, or Point.MinValue when nothing matches.
            return Point.MinValue;
        }

        public Point Find(Func<int, int, bool> func)
        {
            for (int x = 0; x < Columns; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    if (func(x, y))
                    {
                        return new Point(x, y);
                    }
                }
            }
            // When nothing matches, this overload returns new Point(), which differs from the
            // Point.MinValue that the slot-based overload returns.
            return new Point();
        }

        /// <summary>
        /// Same bounds test as Exists.
        /// </summary>
        public bool isPointInBound(Point testPoint)
        {
            if (0 <= testPoint.x && testPoint.x < Columns
                 && 0 <= testPoint.y && testPoint.y < Rows)
                return true;

            return false;
        }

        public virtual List<Point> GetEnergyGivenPositions(GameLogic logic, List<ComboModel> combosToDestroy, List<Point> positionsToDestroy)
        {
            // Keeps, in input order, the positions whose slot colour is in the logic's current
            // energy-charging colours. Duplicates in the input stay duplicated.
            return positionsToDestroy.Where(position => logic.CurrentEnergyChargingColors.Contains(this[position].color)).ToList();
        }
    }
}
