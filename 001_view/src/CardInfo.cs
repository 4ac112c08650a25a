using Match3Engine.Data;
using Match3Engine.Models;

/// <summary>A prize card of a raffle or chest: what it gives and how it looks.</summary>
public class CardInfo
{
    public PrizeType prizeType;
    public CardColor cardColor = CardColor.Blue;
    public CardColor backCardColor = CardColor.Blue;
    public int coinsAmount;
    public int cardAmount;
    public SpecialAbilityType abilityType = SpecialAbilityType.None;
    public string abilityName;
    public string description;
    public int rarity;
    public string skinType;

    public CardInfo()
    {
    }

    public CardInfo(PrizeData prizeData)
    {
        prizeType = prizeData.prizeType;
        coinsAmount = prizeData.coinAmount;
        abilityType = prizeData.boosterType;
        rarity = (int)prizeData.rarityTier;
        cardColor = prizeData.rarityTier == RarityTier.None ? CardColor.Blue : (CardColor)prizeData.rarityTier;
    }

    /// <summary>Identifies the prize (a raffle remembers the picked card by it).</summary>
    public string Hash()
    {
        return string.Join("_", prizeType, abilityType, cardColor, coinsAmount, cardAmount, skinType);
    }
}
