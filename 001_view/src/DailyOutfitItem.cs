using System;
using System.Linq;
using controls;
using Match3Engine.Models;
using network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyOutfitItem : MonoBehaviour
{
    public Action<SkinModel> onDailyOutfitClaimed;
    public Button buttonCollect;
    public SkinModel dailyOutfitModel { get; private set; }

    private Image imageSkin;
    private Image gaugeFill;
    private TMP_Text gaugeText;
    private TMP_Text buttonText;
    private DailyOutfitItemState state;

    private void Awake()
    {
        imageSkin = transform.Find("ImageSkin").GetComponent<Image>();
        gaugeFill = transform.Find("Gauge/Fill").GetComponent<Image>();
        gaugeText = transform.Find("Gauge/Text").GetComponent<TMP_Text>();
        buttonCollect = transform.Find("ButtonCollect").GetComponent<Button>();
        buttonText = buttonCollect.GetComponentInChildren<TMP_Text>();
        buttonCollect.onClick.AddListener(OnCollectClicked);
    }

    // The daily outfit is the first outfit of the sequence the user does not own; stars fill its gauge.
    public void UpdateState()
    {
        var userState = MainUser.Instance.GetUserState();
        string outfitId = Configurations.general.dailyOutfitSequence.FirstOrDefault(id => !userState.purchasedSkins.Contains(id));
        dailyOutfitModel = outfitId == null ? null : Configurations.GetPlayerSkin(outfitId);
        gameObject.SetActive(dailyOutfitModel != null);
        if (dailyOutfitModel == null)
        {
            return;
        }

        imageSkin.sprite = services.SkinSprites.GetSkin(dailyOutfitModel.id);
        int stars = Mathf.Min(userState.dailyOutfitStars, dailyOutfitModel.starsNeeded);
        gaugeFill.fillAmount = dailyOutfitModel.starsNeeded > 0 ? (float)stars / dailyOutfitModel.starsNeeded : 1f;
        gaugeText.text = $"{stars}/{dailyOutfitModel.starsNeeded}";
        SetState(stars >= dailyOutfitModel.starsNeeded ? DailyOutfitItemState.Full : DailyOutfitItemState.Filling);
    }

    public void SetState(DailyOutfitItemState newState)
    {
        state = newState;
        if (state == DailyOutfitItemState.Full)
        {
            gaugeFill.fillAmount = 1f;
            buttonText.text = "COLLECT";
        }
        else
        {
            int missingStars = dailyOutfitModel.starsNeeded - MainUser.Instance.GetUserState().dailyOutfitStars;
            buttonText.text = $"<sprite name=coin> {missingStars * Configurations.general.dailyOutfitPricePerStar}";
        }
    }

    private void OnCollectClicked()
    {
        buttonCollect.interactable = false;
        var outfit = dailyOutfitModel;
        MetaGameServerManager.Instance.ClaimDailyOutfit(r =>
        {
            buttonCollect.interactable = true;
            if (r.isSuccessful)
            {
                onDailyOutfitClaimed?.Invoke(outfit);
            }
        });
    }
}
