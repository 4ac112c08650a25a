using System;
using Match3Engine.Data;
using Match3Engine.Models;

/// <summary>
/// Item card showing a booster, framed by the booster's rarity
/// </summary>
public class AbilityCard : ItemCard
{
    public SpecialAbilityType abilityType { get; private set; }

    public void Init(SpecialAbilityType type, Action onClick = null)
    {
        Init();
        abilityType = type;
        OnClick = onClick;

        SpecialAbilityModel config = Match3Engine.SpecialAbility.GetConfigModel(type);
        string color;
        switch (config.rarity)
        {
            case SpecialAbilityModel.Rarity.Rare:
                color = "silver";
                break;
            case SpecialAbilityModel.Rarity.Epic:
                color = "gold";
                break;
            default:
                color = "bronze";
                break;
        }

        frontImage.sprite = services.SharedSpritesMap.GetSprite($"boosters-selection-{color}-card");
        frontInnerImage.sprite = ui.abilities.AbilitiesSpriteMap.GetAbilitySprite(type);
        frontInnerImage.gameObject.SetActive(true);
    }
}
