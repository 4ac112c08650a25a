/// <summary>Booster rarities (SpecialAbilityModel.rarity) that a raffle may unlock.</summary>
public static class unlockRarityType
{
    // bronze boosters: anyone can get them
    public const int anyone = 0;
    // gold boosters
    public const int top = 2;
}
