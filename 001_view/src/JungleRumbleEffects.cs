using Match3Engine.Data;

/// <summary>
/// JungleRumble board: its board specials are vines
/// </summary>
public class JungleRumbleEffects : BaseSlotEffects
{
    public JungleRumbleEffects(SlotView slotView) : base(slotView)
    {
    }

    public override void SetSprite()
    {
        if (slotView.Slot.value == SlotValueType.BoardSpecial)
        {
            InstantiateSpriteObject(utils.PrefabTypes.Slots.Green_Leaf);
        }
        else
        {
            base.SetSprite();
        }
    }
}
