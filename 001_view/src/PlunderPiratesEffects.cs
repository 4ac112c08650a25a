using Match3Engine.Data;

/// <summary>
/// PlunderPirates board: its board specials are treasure chests
/// </summary>
public class PlunderPiratesEffects : BaseSlotEffects
{
    public PlunderPiratesEffects(SlotView slotView) : base(slotView)
    {
    }

    public override void SetSprite()
    {
        if (slotView.Slot.value == SlotValueType.BoardSpecial)
        {
            InstantiateSpriteObject(utils.PrefabTypes.Slots.PirateChest);
        }
        else
        {
            base.SetSprite();
        }
    }
}
