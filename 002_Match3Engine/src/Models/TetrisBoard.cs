/*
 * A board variant that paints the cells under destroyed combos in the current player's color. At
 * move end it clears every row that the player's color fully covers. Each repaint is reported to
 * GameLogic through ConvertCells. Cleared rows are reset to Empty, reported the same way, and then
 * destroyed as a single Manual combo. Clone builds new grids and a new extra-data dictionary.
 */
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
 public class TetrisBoard : BoardModel
 {
  public TetrisBoard (SlotColor[,] slotColors,SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary <string,object> extraData) : base(slotColors,slotValues,config,extraData) { }

  public TetrisBoard (SlotModel[,] slots,CellModel[,] cells, ArenaItemConfig config, Dictionary <string,object> extraData) : base(slots, cells,config,extraData) { }

  public override List <ComboModel> BeforeCombosDestroy (GameLogic logic, List <ComboModel> combosToDestroy, out bool deferFallPieces)
  {
   deferFallPieces = false;
   //Paint destroyed cells in the current player's color
   if(!logic.CurrentPlayer.IsAbilityUsedThisMove)
   {
    // Painting is skipped for the whole move once the current player has used an ability in it.
    List <ConvertCellModel> convertCellModels = new List <ConvertCellModel>();
    // Only combos that are not special rank paint, except Hammer board-ability combos, which paint
    // regardless.
    foreach (ComboModel combo in combosToDestroy)
     if (!combo.isSpecialRank || (combo.type == ComboType.Ability && combo.boardAbilityType == BoardAbilityType.Hammer))
     {
      foreach (Point position in combo.positions)
      {
       // The cell is set before it is read back, so the conversion record carries the new color.
       SetCell(position, new CellModel(GetCell(position)){cellColor = logic.CurrentPlayer.SlotType});
       convertCellModels.Add(new ConvertCellModel(GetCell(position),position));
      }
     }
    if(convertCellModels.Count>0)
     logic.ConvertCells(new CellsConversionModel(convertCellModels));
   }
   return combosToDestroy;
  }

  public override BoardEventModel onMoveEnd (GameLogic logic)
  {
   //Destroy rows of color
   List <Point> positionToDestroy = new List <Point>();
   // GetCell takes column then row. The inner loop breaks at the first off-color cell, so reaching
   // the last column means the whole row matches; a full 8-column row adds 8 points.
   for(int r =0; r<Rows;r++)
   {
    for(int c =0; c<Columns; c++)
    {
     if(GetCell(c, r).cellColor != logic.CurrentPlayer.SlotType)
      break;
     if(c == Columns-1)
     {
      for(int i=0;i<Columns;i++)
       positionToDestroy.Add(new Point(i,r));
     }
    }
   }
   if(positionToDestroy.Count>0)
   {
    List <ConvertCellModel> convertCellModels = new List <ConvertCellModel>();
    foreach (Point position in positionToDestroy)
    {
     SetCell(position, new CellModel(GetCell(position)){cellColor = SlotColor.Empty});
     convertCellModels.Add(new ConvertCellModel(GetCell(position),position));
    }
    logic.ConvertCells(new CellsConversionModel(convertCellModels));
    // positionToDestroy[0] exists because Count is above 0 here.
    var manualCombo = new ComboModel(ComboType.Manual, positionToDestroy, positionToDestroy[0]);
    logic.DestroyMatches(manualCombo,0);
    return new BoardEventModel();
   }
   else return null;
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
   return new TetrisBoard(clonedSlots, clonedCells,arenaConfig,clonedExdata);
  }
 }
}
