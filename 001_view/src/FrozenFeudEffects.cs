using DG.Tweening;
using UnityEngine;
using utils;

/// <summary>
/// Frozen Feud board: frozen slots (more than one hit point) carry an ice overlay that breaks when hit
/// </summary>
public class FrozenFeudEffects : BaseSlotEffects
{
    private Transform frozenOverlay;

    public FrozenFeudEffects(SlotView slotView) : base(slotView)
    {
    }

    public override void SetSprite()
    {
        base.SetSprite();
        if (slotView.Slot.hitPoints > 1)
        {
            frozenOverlay = PrefabManager.InstantiatePrefab<Transform>(PrefabTypes.Slots.FrozenPieceOverlay);
            frozenOverlay.SetParent(slotView.image.transform);
            frozenOverlay.localPosition = Vector3.zero;
            frozenOverlay.localScale = Vector3.one;
        }
    }

    public override Sequence Hit(view.DestroyViewModel destroyModel)
    {
        Sequence seq = DOTween.Sequence();
        if (frozenOverlay == null || slotView.Slot.hitPoints > 1)
        {
            return seq;
        }

        Transform overlay = frozenOverlay;
        frozenOverlay = null;
        seq.Append(slotView.Content.DOShakePosition(0.3f, 0.1f, 20));
        seq.Insert(0.1f, overlay.DOScale(1.3f, FADE_DURATION));
        seq.InsertCallback(0.1f, () =>
        {
            foreach (SpriteRenderer sprite in overlay.GetComponentsInChildren<SpriteRenderer>())
            {
                sprite.DOFade(0f, FADE_DURATION);
            }
        });
        seq.InsertCallback(0.1f + FADE_DURATION, () => GameObject.Destroy(overlay.gameObject));
        return seq;
    }
}
