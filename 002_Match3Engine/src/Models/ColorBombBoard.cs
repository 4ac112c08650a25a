/*
 * Keeps a limited number of BoardSpecial slots on the board and, when one is triggered, targets
 * every slot of its color. The initial fill converts up to the cap of eligible slots. Refills and
 * turn starts add more after a ReplenishChance roll, with refills only touching freshly refilled
 * positions. Eligibility comes from IgnorePosition, which rejects special or already BoardSpecial
 * slots and the colors in ignoreColors. Any manual combo sets deferFallPieces. Tunables read
 * arenaConfig.extraData and fall back to their constants.
 */
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Utils;
using System.Linq;

namespace Match3Engine.Models
{
 public class ColorBombBoard : BoardModel
 {
  private const int MAX_BOARD_SPECIAL_TILES = 4;
  private const int REPLENISH_RATE          = 2;
  private const float REPLENISH_CHANCE      = 1f;
  private const int CONVERT_RATE            = 2;

  protected int MaxBoardSpecialTiles {
   get {
    var maxBoardSpecialTiles = MAX_BOARD_SPECIAL_TILES;
    if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("maxBoardSpecialTiles"))
     maxBoardSpecialTiles = System.Convert.ToInt32(arenaConfig.extraData ["maxBoardSpecialTiles"]);
    return maxBoardSpecialTiles;
   }
  }

  protected int ReplenishRate {
   get {
    var replenishRate = REPLENISH_RATE;
    if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey ("replenishRate"))
     replenishRate = System.Convert.ToInt32(arenaConfig.extraData ["replenishRate"]);
    return replenishRate;
   }
  }

  protected float ReplenishChance {
   get {
    var replenishChance = REPLENISH_CHANCE;
    if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey ("replenishChance"))
     replenishChance = System.Convert.ToSingle(arenaConfig.extraData ["replenishChance"]);
    return replenishChance;
   }
  }

  protected int ConvertRate {
   get {
    var convertRate = CONVERT_RATE;
    if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey ("convertRate"))
     convertRate = System.Convert.ToInt32(arenaConfig.extraData ["convertRate"]);
    return convertRate;
   }
  }

  /// <summary>
  /// Slots matching any of these colors are never turned into BoardSpecial.
  /// </summary>
  private List <SlotColor> ignoreColors = new List <SlotColor> {SlotColor.Blue, SlotColor.Red, SlotColor.White};
  public ColorBombBoard (SlotColor[,] slotColors,SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary <string,object> extraData) : base(slotColors,slotValues,config,extraData){IsBoardSpecialExplodeImidiate = false;}
  public ColorBombBoard (SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary <string,object> extraData) : base(slots, cells,config,extraData) {IsBoardSpecialExplodeImidiate = false;}

  /// <summary>
  /// Returns true when a slot must not be converted. That happens if it is special, already
  /// BoardSpecial, outside availablePoints when that list is given, or matches an ignored color.
  /// For example, a plain Green slot inside the list returns false and may be converted.
  /// </summary>
  bool IgnorePosition(int x, int y, List<Point> availablePoints = null)
  {
   return
     !(!this[x, y].IsSpecial && (availablePoints == null || availablePoints.Contains(new Point(x, y))) &&
      this[x, y].value != SlotValueType.BoardSpecial) || ignoreColors.Any(c => this[x, y].MatchesWithColor(c));
  }

  public override void Fill (GameLogic logic)
  {
   base.Fill(logic);
   // Runs after the base fill so the converted slots are the final pieces. The full cap is applied
   // with no ReplenishChance roll.
   ConvertSlots(MaxBoardSpecialTiles,logic.Random);
  }

  public override List <Point> RefillSlots (GameLogic logic,bool isChainReaction)
  {
   var refillPostions = base.RefillSlots(logic, isChainReaction);
   //check after refilling
   if (logic.Random.Chance(System.Convert.ToInt32(System.Math.Round(100 * ReplenishChance))))
   {
    var boardSpecialSlots = Where(m => m.value == SlotValueType.BoardSpecial);
    // The amount is the minimum of ReplenishRate, the room under the cap, and the refilled count.
    // With cap 4, 1 existing, rate 2 and 1 refilled position, that gives min(min(2, 3), 1) = 1.
    var maxConvertedTiles = MaxBoardSpecialTiles-boardSpecialSlots.Count;
    if(maxConvertedTiles > 0 && refillPostions.Count > 0)
     ConvertSlots(System.Math.Min(System.Math.Min(ReplenishRate, maxConvertedTiles),refillPostions.Count),logic.Random, refillPostions);
   }
   return refillPostions;
  }

  public override BoardEventModel onTurnStart(GameLogic logic)
  {
   var boardEventModel = new BoardEventModel();
   if (logic.Random.Chance(System.Convert.ToInt32(System.Math.Round(100 * ReplenishChance))))
   {
    var boardSpecialSlots = Where(m => m.value == SlotValueType.BoardSpecial);
    var maxConvertedTiles = MaxBoardSpecialTiles - boardSpecialSlots.Count;
    if (maxConvertedTiles > 0)
     boardEventModel.convertedSlots = ConvertSlots(System.Math.Min(ConvertRate, maxConvertedTiles), logic.Random);
   }

   return boardEventModel;
  }

  List <Point> ConvertSlots (int amount,RandomWrapper random, List<Point> availablePoints = null)
  {
   // The first predicate returns false for every position. The second excludes positions that
   // IgnorePosition rejects.
   var slotsToConvert = GetSlotPrioritize(random, amount, (x, y) => false, (x, y) => IgnorePosition(x,y,availablePoints));

   foreach (var pos in slotsToConvert)
   {
    // Replaces the slot with a BoardSpecial copy made by ToSpecial rather than editing it in
    // place.
    var newSlot = new SlotModel(this [pos].ToSpecial(SlotValueType.BoardSpecial));
    this [pos] = newSlot;
   }

   return slotsToConvert;
  }

  public override List <ComboModel> BeforeCombosDestroy (GameLogic logic, List <ComboModel> combosToDestroy, out bool deferFallPieces)
  {
   deferFallPieces = false;
   foreach(var combo in combosToDestroy)
    if (combo.type == ComboType.Manual)
     deferFallPieces = true;
   return combosToDestroy;
  }

  public override List <Point> GetAreaOfBoardSpecialEffect (GameLogic logic, Point position, List <Point> positionsToDestroy)
  {
   // Matches on exact color equality with the triggering slot, so the result includes that slot
   // itself.
   return Where(s => s.color == this [position].color);
  }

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
   return new ColorBombBoard(clonedSlots, clonedCells,arenaConfig,clonedExdata);
  }
 }
}
