public enum CreateSpecialVariant
{
    Normal,
    Onboarding,
    Long,
    Short
}
