/*
 * Maintains a count of buried-treasure cells on the board and rewards combos that clear them. At
 * each turn start it counts BuriedTreasure and BuriedTreasureNoLuck cells and may turn random
 * Normal cells into one of the two types, up to the configured maximum. When a manual combo is
 * about to be destroyed, BuriedTreasure positions add Score to their slot and to the combo, and
 * every treasure cell in it reverts to Normal. Slot and cell changes go to GameLogic as conversion
 * models, slot conversions first. Each tunable falls back to its constant unless
 * arenaConfig.extraData holds the matching key.
 */
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
 public class BuriedTreasureBoard : BoardModel
 {
  private const int MAX_BOARD_SPECIAL_TILES = 5;
  private const int REPLENISH_RATE          = 5;
  private const float REPLENISH_CHANCE      = 1f;
  const int SCORE  = 10;
  private const int CHANCE_FOR_SCORE        = 50;

  protected int MaxBoardSpecialTiles
  {
   get
   {
    var maxBoardSpecialTiles = MAX_BOARD_SPECIAL_TILES;
    // A value in arenaConfig.extraData overrides the default and must be convertible to int, since
    // Convert.ToInt32 throws otherwise.
    if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("maxBoardSpecialTiles"))
     maxBoardSpecialTiles = System.Convert.ToInt32(arenaConfig.extraData["maxBoardSpecialTiles"]);
    return maxBoardSpecialTiles;
   }
  }

  protected int ReplenishRate
  {
   get
   {
    var replenishRate = REPLENISH_RATE;
    if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishRate"))
     replenishRate = System.Convert.ToInt32(arenaConfig.extraData["replenishRate"]);
    return replenishRate;
   }
  }

  protected float ReplenishChance
  {
   get
   {
    // A fraction, where 1 means always; onTurnStart scales it to a whole percentage, so 0.25
    // becomes Chance(25).
    var replenishChance = REPLENISH_CHANCE;
    if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishChance"))
     replenishChance = System.Convert.ToSingle(arenaConfig.extraData["replenishChance"]);
    return replenishChance;
   }
  }

  public int Score
  {
   get
   {
    var score = SCORE;
    if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("score"))
     score = System.Convert.ToInt32(arenaConfig.extraData["score"]);
    return score;
   }
  }

  public int ChanceForScore
  {
   get
   {
    // Percent chance that a newly buried cell is BuriedTreasure, which pays Score, rather than
    // BuriedTreasureNoLuck.
    var chanceForScore = CHANCE_FOR_SCORE;
    if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("chanceForScore"))
     chanceForScore = System.Convert.ToInt32(arenaConfig.extraData["chanceForScore"]);
    return chanceForScore;
   }
  }

  public BuriedTreasureBoard (SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig config,
   Dictionary<string, object> extraData) : base(slotColors, slotValues, config, extraData)
  {
   // Both constructors clear this flag, so every instance of this board has it set to false.
   IsBoardSpecialExplodeImidiate = false;
  }

  public BuriedTreasureBoard (SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config,
   Dictionary<string, object> extraData) : base(slots, cells, config, extraData)
  {
   IsBoardSpecialExplodeImidiate = false;
  }

  public override BoardEventModel onTurnStart (GameLogic logic)
  {
   var boardEventModel = new BoardEventModel();
   int buriedCellsCount = 0;
   for (var row = 0; row < Rows; row++)
   {
    for (var col = 0; col < Columns; col++)
    {
     if (GetCell(col, row).cellType == CellType.BuriedTreasure ||
      GetCell(col, row).cellType == CellType.BuriedTreasureNoLuck) buriedCellsCount++;
    }
   }

   // Room left under the cap. With cap 5 and 3 buried cells this is 2, and min(ReplenishRate 5, 2)
   // converts 2 cells. At or over the cap nothing is converted and no random roll is made.
   var maxConvertedCells = MaxBoardSpecialTiles - buriedCellsCount;
   if (maxConvertedCells > 0 && logic.Random.Chance(System.Convert.ToInt32(System.Math.Round(100 * ReplenishChance))))
   {
    boardEventModel.convertedCells =
     convertCellsToBuriedTreasure(System.Math.Min(ReplenishRate, maxConvertedCells), logic);
   }

   return boardEventModel;
  }

  public override List <ComboModel> BeforeCombosDestroy (GameLogic logic, List <ComboModel> combosToDestroy,
   out bool deferFallPieces)
  {
   deferFallPieces = false;
   List <ConvertSlotModel> convertSlotModels = new List <ConvertSlotModel>();
   List <ConvertCellModel> convertCellModels = new List <ConvertCellModel>();
   foreach (ComboModel combo in combosToDestroy)
    if (combo.type == ComboType.Manual)
     foreach (var position in combo.positions)
     {
      // Only Manual combos are scanned. Positions in other combo types keep their treasure cells.
      var cellType = GetCell(position).cellType;
      if (cellType == CellType.BuriedTreasure || cellType == CellType.BuriedTreasureNoLuck)
      {
       if (cellType == CellType.BuriedTreasure)
       {
        // The sum is cast to byte, so a total above 255 wraps. The combo score then gains the
        // slot's whole new score, not just the bonus.
        this[position] = new SlotModel(this[position]){score = (byte) (this[position].score + Score)};
        combo.Score += this[position].score;
        convertSlotModels.Add(new ConvertSlotModel(this[position], position));
       }
       // Both treasure types become Normal, but only BuriedTreasure yields a slot conversion. A
       // NoLuck cell only reports a cell change.
       SetCell(position, new CellModel(GetCell(position)){cellType = CellType.Normal});
       convertCellModels.Add(new ConvertCellModel(GetCell(position), position));
      }
     }
   // Slot conversions are sent before cell conversions, and each is sent only when its list is
   // non-empty.
   if (convertSlotModels.Count>0)
    logic.ConvertSlots(new ConversionModel(convertSlotModels,ConversionOrigin.ScoreOnly));
   if(convertCellModels.Count>0)
    logic.ConvertCells(new CellsConversionModel(convertCellModels));
   return combosToDestroy;
  }

  /// <summary>
  /// Converts up to count Normal cells, picked at random without repeats, and returns the changes.
  /// If fewer Normal cells exist than count, only that many are converted.
  /// </summary>
  private CellsConversionModel convertCellsToBuriedTreasure (int count, GameLogic logic)
  {
   List <Point> availvablePositions = new List <Point>();
   //get all available cells
   for (var row = 0; row < Rows - 1; row++)
   {
    for (var col = 0; col < Columns; col++)
    {
     if (GetCell(col, row).cellType == CellType.Normal) availvablePositions.Add(new Point(col, row));
    }
   }

   //convert random cells
   List <ConvertCellModel> convertedCells = new List <ConvertCellModel>();
   for (var i = 0; i < count; i++)
   {
    if (availvablePositions.Count > 0)
    {
     var point = availvablePositions.Sample(logic.Random);
     // Removing the picked point keeps a later iteration from selecting the same cell twice.
     availvablePositions.Remove(point);
     var newCellType = logic.Random.Chance(ChanceForScore)
      ? CellType.BuriedTreasure
      : CellType.BuriedTreasureNoLuck;
     SetCell(point,new CellModel(GetCell(point)){cellType = newCellType});
     convertedCells.Add(new ConvertCellModel(GetCell(point),point));
    }
   }

   return new CellsConversionModel(convertedCells);
  }

  public override List <Point> GetAreaOfBoardSpecialCellEffect (GameLogic logic, Point position, List <Point> positionsToDestroy)
  {
   // No aoe if UFO ability was used this turn
   if (logic.CurrentPlayer.IsAbilityUsedThisMove && logic.CurrentPlayer.ability.Type == SpecialAbilityType.UFOBeam)
    return null;
   else
    return new List <Point> {position};
  }

  /// <summary>
  /// Builds a new SlotModel and CellModel for each position and a new extraData dictionary.
  /// arenaConfig is passed along as the same reference.
  /// </summary>
  public override BoardModel Clone ()
  {
   var clonedSlots     = new SlotModel[Columns, Rows];
   var clonedCells     = new CellModel[Columns, Rows];
   for(int j = 0; j < Rows; j++)
   {
    for(int i = 0; i < Columns; i++)
    {
     clonedSlots[i,j]  = new SlotModel(slots[i, j]);
     clonedCells[i,j] = new CellModel(cells[i,j]);
    }
   }
   var clonedExdata = new Dictionary<string, object>(extraData);
   return new BuriedTreasureBoard(clonedSlots, clonedCells,arenaConfig,clonedExdata);
  }
 }
}
