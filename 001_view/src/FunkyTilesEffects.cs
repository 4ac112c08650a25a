using System;
using DG.Tweening;
using Match3Engine.Data;

/// <summary>
/// Funky Tiles board: a slot on a funky cell waits for the cell's glow before exploding
/// </summary>
public class FunkyTilesEffects : BaseSlotEffects
{
    private const float FUNKY_GLOW_TIME = 0.8f;

    public FunkyTilesEffects(SlotView slotView) : base(slotView)
    {
    }

    public override Sequence Explode(view.DestroyViewModel destroyModel, Action afterEffectAction)
    {
        Sequence seq = DOTween.Sequence();
        var currentPoint = new Point(slotView.x, slotView.y);
        bool isFunky = destroyModel.combosToDestroy.Exists(c => c.type == ComboType.Manual && c.positions.Contains(currentPoint));
        slotView.preExplodeTime = isFunky ? FUNKY_GLOW_TIME : 0;

        var particlesSequence = base.Explode(destroyModel, afterEffectAction);
        if (particlesSequence != null)
        {
            seq.Insert(slotView.preExplodeTime, particlesSequence);
        }
        return seq;
    }
}
