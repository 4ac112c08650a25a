using Match3Engine.Data;
using services;
using TMPro;
using ui.abilities;
using ui.screens;
using UnityEngine.UI;

public class PopupBoosterUnlocked : PopupItem
{
    private void Awake()
    {
        appPlace = AppPlace.PopupBoosterUnlocked;
        content.Find("OkButton").GetComponent<Button>().onClick.AddListener(BackClicked);
    }

    public void Init(SpecialAbilityType booster)
    {
        var model = controls.Configurations.logic.specialAbilities.GetConfig(booster);
        content.Find("Title").GetComponent<TMP_Text>().text = $"{model.title} unlocked!";
        content.Find("Card/Image").GetComponent<Image>().sprite = AbilitiesSpriteMap.GetAbilitySprite(booster);
    }
}
