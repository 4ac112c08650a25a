/*
 * Implements a board ability that swaps the contents of two chosen board positions and then
 * resolves any matches the swap creates. Positions are picked one at a time through FillPosition,
 * which marks each picked slot through a conversion and lets a picked slot be un-picked. Use swaps
 * the two slots through logic.ConvertSlots, and the conversion's callback either destroys new
 * combos or ends the move. Deactivate puts back any picked slots and clears Positions, so a later
 * Activate starts over through the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;

namespace Match3Engine.BoardAbilities
{
    [System.Serializable]
    public class Teleport : BoardAbility
    {
        public Teleport(PlayerControl player) : base(player, 2)
        {
        }

        /// <summary>
        /// Deactivation is allowed exactly while the ability is active.
        /// </summary>
        public override bool CanDeactivate()
        {
            return IsActivated;
        }

        public override void Deactivate(GameLogic logic)
        {
            if (CanDeactivate())
            {
                IsActivated = false;

                // Positions can already be null after Use or an earlier Deactivate, and then there
                // is nothing to restore.
                if (Positions != null)
                {
                    var toConvert = new List<Models.ConvertSlotModel>();

                    foreach (var position in Positions)
                    {
                        // Entries set to Point.MinValue were un-picked in FillPosition and are
                        // skipped.
                        if (position != Point.MinValue)
                            toConvert.Add(new Models.ConvertSlotModel(logic.Board[position], position, ConvertType.Both));
                    }

                    if (toConvert.Count > 0)
                        logic.ConvertSlots(new Models.ConversionModel(toConvert,
                            Models.ConversionOrigin.AbilityRemoved, BoardAbilityType.Teleport,
                            () =>
                            {
                                //All slots were restored                
                            }));

                    // Clearing Positions makes the next Activate take the base.Activate path
                    // instead of restoring old picks.
                    Positions = null;
                }
            }
        }

        internal override void Activate(GameLogic logic)
        {
            // With no stored picks the base class sets up activation; otherwise the ability
            // resumes with the picks it already holds.
            if (Positions == null)
            {
                base.Activate(logic);
            }
            else
            {
                IsActivated = true;

                // currentPositionFilled becomes one past the last index whose x is non-negative,
                // e.g. picks of (2,3) and (4,1) give 2, and a first pick of (2,3) with a
                // negative-x second entry gives 1.
                for (int i = 0; i < Positions.Length; i++)
                    if (Positions[i].x >= 0)
                        currentPositionFilled = i + 1;
            }
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            // The two picks are copied here because Positions is nulled before the conversion
            // runs, and the callback still needs them to look for combos.
            var originalPositions = new List<Point> {Positions[0], Positions[1]};

            var firstSlot = logic.Board[originalPositions[0]];
            var secondSlot = logic.Board[originalPositions[1]];

            // Each slot is converted into the other's position, so the two slots trade places.
            var toConvert = new List<Models.ConvertSlotModel>
            {
                new Models.ConvertSlotModel(firstSlot, Positions[1], ConvertType.Both),
                new Models.ConvertSlotModel(secondSlot, Positions[0], ConvertType.Both)
            };
            Positions = null;

            logic.ConvertSlots(new Models.ConversionModel(toConvert, Models.ConversionOrigin.AbilityActivated,
                BoardAbilityType.Teleport,
                () =>
                {
                    //All slots were restored
                    //activate all slots in teleported positions
                    List<Models.ComboModel> comboList = BoardAnalyzer.GetAllCombos(logic, originalPositions);
                    // Combos are looked for only at the two swapped positions; if there are none
                    // the move ends here.
                    if (comboList.Count > 0)
                    {
                        logic.DestroyMatches(comboList);
                    }
                    else
                    {
                        logic.EndMove();
                    }
                })
            );
        }

        public override bool FillPosition(GameLogic logic, Point position)
        {
            var toConvert = new List<Models.ConvertSlotModel>();

            // Picking an already picked position un-picks it: the fill count drops by one and the
            // entry at the new count is set to Point.MinValue.
            if (Positions.Contains(position))
            {
                currentPositionFilled--;
                Positions[currentPositionFilled] = Point.MinValue;

                var slotModel = logic.Board[position];
                // ConvertType.Value is used when picking and un-picking, while the swap and the
                // restore in Deactivate use ConvertType.Both.
                toConvert.Add(new Models.ConvertSlotModel(slotModel, position, ConvertType.Value));

                logic.ConvertSlots(new Models.ConversionModel(toConvert, Models.ConversionOrigin.AbilityRemoved,
                    BoardAbilityType.Teleport, () => { }, this));

                return true;
            }
            else if (logic.Board[position].CanParticipateInMatches() && base.FillPosition(logic, position))
            {
                var slotModel = logic.Board[position];
                toConvert.Add(new Models.ConvertSlotModel(slotModel, position, ConvertType.Value));

                logic.ConvertSlots(new Models.ConversionModel(toConvert, Models.ConversionOrigin.AbilityFillPosition,
                    BoardAbilityType.Teleport, () => { }, this));

                return true;
            }

            return false;
        }
    }
}
