/*
 * Builds a skin card: it runs the base Init, loads the skin model by id, picks a frame sprite by
 * rarity, and shows the skin sprite enlarged at 1.4 inside it.
 */
using Match3Engine.Models;
using UnityEngine;

public class SkinPartCard : ItemCard
{
    public SkinModel skinModel;

    public void Init(string skinId)
    {
        Init();

        this.skinModel = controls.Configurations.GetPlayerSkin(skinId);
        string color;
        // Rarity 1 maps to silver, 2 to gold, and any other value to bronze; the colour becomes
        // part of the frame sprite key.
        switch (skinModel.rarity)
        {
            case 1:
                color = "silver";
                break;
            case 2:
                color = "gold";
                break;
            default:
                color = "bronze";
                break;
        }

        frontImage.sprite = services.SharedSpritesMap.GetSprite($"boosters-selection-{color}-card");
        frontInnerImage.sprite = services.SkinSprites.GetSkin(skinModel.id);
        frontInnerImage.transform.localScale = new Vector3(1.4f, 1.4f, 1);
        frontInnerImage.gameObject.SetActive(true);
    }
}
