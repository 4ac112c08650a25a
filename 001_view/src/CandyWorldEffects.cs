/*
 * Gives BoardSpecial slots their own look, a spawned prefab object plus the "JellyBean" sprite on
 * the slot image, while other slot values and the explode animation fall through to the
 * BaseSlotEffects behaviour.
 */
using DG.Tweening;
using System;
using Match3Engine.Data;
using services;
using utils;

public class CandyWorldEffects : BaseSlotEffects
{
    public CandyWorldEffects(SlotView slotView) : base(slotView)
    {
    }

    public override void SetSprite()
    {
        switch (slotView.Slot.value)
        {
            case SlotValueType.BoardSpecial:
                InstantiateSpriteObject(GameColors.GetPrefabType(slotView.Slot, true));
                slotView.image.sprite = GemsSpriteMap.GetSpriteByID("JellyBean", null);
                break;

            default:
                base.SetSprite();
                break;
        }
    }

    public override Sequence Explode(view.DestroyViewModel destroyModel, Action afterEffectAction)
    {
        // Explode adds nothing, so the base class's Sequence is returned as it is.
        return base.Explode(destroyModel, afterEffectAction);
    }
}
