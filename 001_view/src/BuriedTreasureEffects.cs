/*
 * Adds a lead-in before the standard explosion when the slot sits on a buried-treasure cell: a
 * yellow glow at time 0, then the base explosion 1.2s later. On any other cell the delay is reset
 * to 0, and the base explosion starts at once inside the outer sequence.
 */
using DG.Tweening;
using System;
using Match3Engine.Data;

public class BuriedTreasureEffects : BaseSlotEffects
{
    public BuriedTreasureEffects(SlotView slotView) : base(slotView)
    {
    }
    public override Sequence Explode(view.DestroyViewModel destroyModel, Action afterEffectAction)
    {
        Sequence seq = DOTween.Sequence();
        // Only this slot's own cell is checked, unlike the whole-combo check used for Bullseye.
        var point = slotView.boardView.GetCellView(slotView.x, slotView.y);
        var cellType = point.cellModel.cellType;
        if (cellType == CellType.BuriedTreasure || cellType == CellType.BuriedTreasureNoLuck)
        {
            slotView.preExplodeTime = 1.2f;
            seq.InsertCallback(0, () => { slotView.AddColorGlow(SlotColor.Yellow, 1); });
        }
        else
        {
            slotView.preExplodeTime = 0;
        }
        var particlesSequence = base.Explode(destroyModel, afterEffectAction);
        if (particlesSequence != null)
        {
            seq.Insert(slotView.preExplodeTime, particlesSequence);
        }
        return seq;
    }
}
