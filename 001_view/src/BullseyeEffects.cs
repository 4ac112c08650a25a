/*
 * Delays a normal explosion by 1.6s whenever the combo that destroys this slot covers a Bullseye
 * cell. It wraps the base explosion in an outer sequence offset by that delay. Hypercube combos
 * bypass the wrapper and get the plain base explosion.
 */
using DG.Tweening;
using System;
using Match3Engine.Data;

public class BullseyeEffects : BaseSlotEffects
{
    public BullseyeEffects(SlotView slotView) : base(slotView)
    {
    }
    public override Sequence Explode(view.DestroyViewModel destroyModel, Action afterEffectAction)
    {
        Sequence seq = DOTween.Sequence();
        var currentPoint = new Point(slotView.x, slotView.y);
        // Finds the combo containing this slot's position. The first match in list order is used
        // if several contain it.
        var comboModel = destroyModel.combosToDestroy.Find(c => c.positions.Contains(currentPoint));
        if (comboModel.specialAbilityType == SpecialAbilityType.Hypercube)
        {
            return base.Explode(destroyModel, afterEffectAction);
        }

        // A single Bullseye cell anywhere in the combo is enough to set the delay, so every slot
        // in that combo waits the same 1.6s.
        foreach (var point in comboModel.positions)
        {
            if (slotView.boardView.GetCellView(point).cellModel.cellType == CellType.Bullseye)
            {
                slotView.preExplodeTime = 1.6f;
                break;
            }
        }
        var particlesSequence = base.Explode(destroyModel, afterEffectAction);
        if (particlesSequence != null)
        {
             // The base explosion is nested at preExplodeTime, so its score, fade and post-destroy
             // callbacks all shift later by that amount.
             seq.Insert(slotView.preExplodeTime, particlesSequence);
        }
        return seq;
    }
}
