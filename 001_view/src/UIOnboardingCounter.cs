public enum UIOnboardingCounter
{
    ComboCreated,
    BlueComboCreated,
    RedComboCreated,
    SpecialCreatedRow,
    SpecialCreatedColumn,
    SpecialCreatedBomb,
    SpecialCreatedFireworks
}
