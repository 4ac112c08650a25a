public enum ExtraMoveVariant
{
    Normal,
    First,
    Onboarding,
    Long,
    Medium,
    Short,
    Tiny
}
