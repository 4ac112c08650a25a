/*
 * Gives a rocket slot its look by taking a sprite prefab and placing it in the slot's content at
 * 95% scale. A bomb-valued slot shows the Normal sprite for its color plus the MagicHatSpecial
 * effect, and the image is turned to face the slot's status direction. Explode builds on the base
 * sequence: it removes that effect at the start and clears the rotation once the flight fade time
 * is reached.
 */
using Match3Engine.Data;
using services;
using UnityEngine;
using DG.Tweening;
using utils;

public class RocketEffects : BaseSlotEffects
{
    public RocketEffects(SlotView slotView) : base(slotView)
    {
    }

    public override void SetSprite()
    {
        slotView.imagePrefabType = GameColors.GetPrefabType(slotView.Slot, true);
        slotView.image = PrefabManager.GetPrefab<SpriteRenderer>(slotView.imagePrefabType);
        slotView.image.transform.SetParent(slotView.Content);
        slotView.image.color = Color.white;
        slotView.image.transform.localPosition = Vector3.zero;
        slotView.image.transform.localScale = Vector3.one * 0.95f;
        // Bomb slots keep the plain gem art and get their direction from rotation only: Left 0°,
        // Up 90°, Right 180°, Down 270°. Any other status leaves the transform's current rotation
        // as it is.
        if (slotView.Slot.value == SlotValueType.Bomb)
        {
            slotView.image.sprite = services.GemsSpriteMap.GetSprite(slotView.Slot.color, SlotValueType.Normal);
            slotView.AddEffect(SlotEffects.MagicHatSpecial);
            switch (slotView.Slot.status)
            {
                case SlotStatusType.Left:
                    slotView.image.transform.localEulerAngles = Vector3.zero;
                    break;
                case SlotStatusType.Down:
                    slotView.image.transform.localEulerAngles = new Vector3(0, 0, 270);
                    break;
                case SlotStatusType.Right:
                    slotView.image.transform.localEulerAngles = new Vector3(0, 0, 180);
                    break;
                case SlotStatusType.Up:
                    slotView.image.transform.localEulerAngles = new Vector3(0, 0, 90);
                    break;

            }
        }
        else
        {
            slotView.image.sprite = services.GemsSpriteMap.GetSprite(slotView.Slot.color, slotView.Slot.value);
        }
    }

    public override Sequence Explode(view.DestroyViewModel destroyModel, System.Action afterEffectAction)
    {
        Sequence s = base.Explode(destroyModel, afterEffectAction);
        s.InsertCallback(0, () =>
        {
            slotView.RemoveEffect(SlotEffects.MagicHatSpecial);
        });
        // After FLIGHT_FADE_DURATION the image drops the direction it was given in SetSprite and
        // goes back to zero rotation.
        s.InsertCallback(FLIGHT_FADE_DURATION, () =>
        {
            slotView.image.transform.localEulerAngles = Vector3.zero;
        });
        return s;
    }
}
