public enum SlotEffects
{
    ColorGlow,
    WhiteGlow,
    MagicHatSpecial,
    AutoMatcherCombo,
    ExtraMove,
    JeevesBot
}
