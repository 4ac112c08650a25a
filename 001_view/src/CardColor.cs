/// <summary>Colour of a prize card; the values match Match3Engine.Models.RarityTier (Blue: no rarity).</summary>
public enum CardColor
{
    Calc = 0,
    Silver = 1,
    Gold = 2,
    Diamond = 3,
    Blue = 4,
}
