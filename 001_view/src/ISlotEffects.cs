using System;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;

/// <summary>
/// Slot look and animations of a board mode (implemented by BaseSlotEffects and its board variants)
/// </summary>
public interface ISlotEffects
{
    void SetSprite();
    Sequence Explode(view.DestroyViewModel destroyModel, Action afterEffectAction);
    Sequence Hit(view.DestroyViewModel destroyModel);
    Sequence Spin();
    Sequence Convert(SlotModel newState, SlotConversionAnimationType animationType = SlotConversionAnimationType.Spin);
    void OnFallComplete();
}
