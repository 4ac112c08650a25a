using Match3Engine.Data;

/// <summary>
/// SombreroSlam board: its board specials are pinatas
/// </summary>
public class SombreroSlamEffects : BaseSlotEffects
{
    public SombreroSlamEffects(SlotView slotView) : base(slotView)
    {
    }

    public override void SetSprite()
    {
        if (slotView.Slot.value == SlotValueType.BoardSpecial)
        {
            InstantiateSpriteObject(utils.PrefabTypes.Slots.Pinata);
        }
        else
        {
            base.SetSprite();
        }
    }
}
