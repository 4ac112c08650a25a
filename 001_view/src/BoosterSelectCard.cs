using System;
using DG.Tweening;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A booster in the booster selection: its charges, price and the button that buys or plays it
/// </summary>
public class BoosterSelectCard : MonoBehaviour
{
    private const float SELECTED_SCALE = 1.1f;

    public int indexInContainer;
    public Transform cardContainer;
    public Button actionButton;
    public SpecialAbilityModel abilityModel;
    public SpecialAbilityType abilityType;
    public int coinPrice;
    public int packSize;
    public bool isUnlocked;

    private TMP_Text chargesText;
    private TMP_Text priceText;
    private GameObject spinner;
    private GameObject selection;
    private Button plusButton;
    private Vector3? layoutScale;

    public void Init(SpecialAbilityModel ability, Action<SpecialAbilityType> onAction, Action<SpecialAbilityType> onSelect, Action<SpecialAbilityType> onPlus = null)
    {
        abilityModel = ability;
        abilityType = ability.ToType();

        cardContainer = transform.Find("CardContainer");
        actionButton = transform.Find("ActionButton").GetComponent<Button>();
        chargesText = cardContainer.Find("Charges").GetComponent<TMP_Text>();
        priceText = actionButton.transform.Find("Price").GetComponent<TMP_Text>();
        spinner = actionButton.transform.Find("Spinner").gameObject;
        selection = cardContainer.Find("Selection").gameObject;
        plusButton = cardContainer.Find("PlusButton").GetComponent<Button>();

        actionButton.gameObject.SetActive(onAction != null);
        if (onAction != null)
        {
            actionButton.onClick.AddListener(() => onAction(abilityType));
        }
        cardContainer.GetComponent<Button>().onClick.AddListener(() => onSelect(abilityType));
        plusButton.gameObject.SetActive(onPlus != null);
        if (onPlus != null)
        {
            plusButton.onClick.AddListener(() => onPlus(abilityType));
        }

        SetSpinner(false);
        UpdateCardState();
    }

    /// <summary>
    /// Reads the booster's charges, unlock and pack price from the user state
    /// </summary>
    public void UpdateCardState()
    {
        UserState state = MainUser.Instance.GetUserState();
        isUnlocked = abilityModel.rarity > 0 || state.unlockedSpecialAbilities.Contains(abilityType);
        SpecialAbilityPack pack = abilityModel.packs != null && abilityModel.packs.Length > 0 ? abilityModel.packs[0] : null;
        packSize = pack != null ? pack.amount : 1;
        coinPrice = pack != null ? pack.coinPrice : 0;

        chargesText.text = Charges().ToString();
        priceText.text = HasCharges() ? "PLAY" : coinPrice.ToString();
    }

    public bool HasCharges()
    {
        return Charges() > 0;
    }

    public bool IsInRefillCooldown()
    {
        UserState state = MainUser.Instance.GetUserState();
        return state.freeBoosterTimes != null && state.freeBoosterTimes.ContainsKey(abilityType)
            && state.freeBoosterTimes[abilityType] > MetaGameServerManager.Instance.EstimatedServerTime;
    }

    public void Select()
    {
        selection.SetActive(true);
        layoutScale = cardContainer.localScale;
        cardContainer.DOScale(layoutScale.Value * SELECTED_SCALE, 0.2f).SetEase(Ease.OutBack);
    }

    public void Deselect()
    {
        selection.SetActive(false);
        DOTween.Kill(cardContainer);
        if (layoutScale != null)
        {
            cardContainer.localScale = layoutScale.Value;
            layoutScale = null;
        }
    }

    public void BouncePlayButton()
    {
        actionButton.transform.DOPunchScale(Vector3.one * 0.2f, 0.4f);
    }

    public void SetSpinner(bool active)
    {
        spinner.SetActive(active);
        priceText.gameObject.SetActive(!active);
    }

    private int Charges()
    {
        UserState state = MainUser.Instance.GetUserState();
        int charges;
        return state.abilityCharges != null && state.abilityCharges.TryGetValue(abilityType, out charges) ? charges : 0;
    }
}
