/*
 * Runs a reusable UI card. Init looks up every child by name, wires the buttons to the OnClick and
 * OnPlusClick actions, and hides each optional element; Show and the tag, badge and overlay
 * setters then configure the card. SelectCard and DeselectCard animate the Card transform and
 * share hoverTween. The price tag's visibility is remembered in shouldShowPriceTag so that
 * deselecting can restore it. ResetPrefab kills running tweens, clears listeners and removes this
 * component, and subclasses set the front sprites after calling Init.
 */
using System;
using services;
using controls;
using DG.Tweening;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

public class ItemCard : MonoBehaviour, IResettable
{
    public Action OnClick;
    public Action OnPlusClick;

    private Image shadow;
    private Transform card;
    private Button button;
    protected Image frontImage;
    protected Image frontInnerImage;
    private Image badge;
    private Image backGlow;
    private Image darkOverlay;
    private TextMeshProUGUI badgeText;
    private Button plusButton;
    private Button infoButton;
    protected CanvasGroup cardInfo;
    private ParticleSystem goldPS;
    private _2dxFX_Shiny_Reflect shineEffect;
    private Sequence shineSequence;
    private Transform saleBadge;
    private Transform priceContainer;
    private Transform unlocksAtContainer;

    private int amount;
    private bool showBadge;
    /// <summary>
    /// Stored by Show and read later by ShowInfoButton, which SelectCard calls.
    /// </summary>
    private bool showInfoButton;
    /// <summary>
    /// Set by Show; SelectCard halves the lift for locked cards.
    /// </summary>
    private bool isLocked;

    private Tween hoverTween;
    private Tween bumpTween;

    public Transform refillContainer;
    public TMP_Text refillText;

    /// <summary>
    /// Remembers a tag shown by ShowTag. SelectCard hides the price container, and DeselectCard
    /// reopens it only when this flag is set.
    /// </summary>
    private bool shouldShowPriceTag;

    public void ResetPrefab()
    {
        StopHover();

        if (bumpTween != null)
            bumpTween.Kill();

        if (shineSequence != null)
            shineSequence.Kill();

        shineEffect.Light = 1;
        shineEffect.enabled = false;

        shouldShowPriceTag = false;

        button.onClick.RemoveAllListeners();
        plusButton.onClick.RemoveAllListeners();
        infoButton.onClick.RemoveAllListeners();

        // Removes only this component; the card's GameObject and children stay.
        Destroy(this);
    }

    /// <summary>
    /// Must run before any other member, because every child reference is looked up here. If a
    /// child name doesn't match, Find returns null and the chained GetComponent throws.
    /// </summary>
    public void Init()
    {
        shadow = transform.Find("CardShadow").GetComponent<Image>();
        card = transform.Find("Card");

        button = card.Find("Button").GetComponent<Button>();

        frontImage = card.Find("Front").GetComponent<Image>();
        frontInnerImage = frontImage.transform.Find("InnerImage").GetComponent<Image>();
        badge = card.Find("Badge").GetComponent<Image>();
        cardInfo = card.Find("CardInfo").GetComponent<CanvasGroup>();

        backGlow = card.Find("BackHighlight").GetComponent<Image>();

        badgeText = badge.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        plusButton = card.Find("PlusButton").GetComponent<Button>();
        infoButton = card.Find("InfoButton").GetComponent<Button>();

        goldPS = card.Find("GoldPS").GetComponent<ParticleSystem>();

        darkOverlay = card.Find("DarkOverlay").GetComponent<Image>();

        priceContainer = card.Find("PriceContainer");

        shineEffect = frontImage.GetComponent<_2dxFX_Shiny_Reflect>();

        refillContainer = card.Find("RefillTimer");
        refillText = refillContainer.GetComponentInChildren<TMP_Text>();

        unlocksAtContainer = card.Find("LockedContainer");

        saleBadge = card.Find("SaleBadge");

        // The listener reads OnClick at click time, so reassigning the action later changes the
        // handler without rewiring the button.
        button.onClick.AddListener(() =>
        {
            OnClick?.Invoke();
        });

        plusButton.onClick.AddListener(() => OnPlusClick?.Invoke());

        infoButton.onClick.AddListener(OnInfoClicked);

        badge.gameObject.SetActive(false);
        SetPlusButton(false);
        infoButton.gameObject.SetActive(false);
        cardInfo.gameObject.SetActive(false);
        backGlow.gameObject.SetActive(false);
        goldPS.gameObject.SetActive(false);
        saleBadge.gameObject.SetActive(false);
        priceContainer.gameObject.SetActive(false);
        darkOverlay.gameObject.SetActive(false);
        refillContainer.gameObject.SetActive(false);
        unlocksAtContainer.gameObject.SetActive(false);
        shineEffect.enabled = false;

        // Clears handlers left from an earlier use of the card.
        OnClick = null;
        OnPlusClick = null;

        // Puts the Card transform back at rest in case an earlier select, deselect or bump left it
        // rotated, lifted or scaled.
        card.localEulerAngles = Vector3.zero;
        card.localPosition = Vector3.zero;
        shadow.gameObject.SetActive(true);
        card.localScale = Vector3.one;
        isLocked = false;

        shouldShowPriceTag = false;

        frontInnerImage.transform.localScale = Vector3.one;
    }

    public virtual void Show(bool ShowAsLocked, bool showBadge = false, int amount = 0, bool showInfoButton = false)
    {
        isLocked = ShowAsLocked;
        this.showInfoButton = showInfoButton;
        this.amount = amount;
        this.showBadge = showBadge;

        badgeText.text = BadgeText(amount);
        frontImage.gameObject.SetActive(!ShowAsLocked);

        // Locked cards hide the front image and tint the inner image a grey of 175/255 per
        // channel.
        frontInnerImage.color = !isLocked ? Color.white : new Color(175 / 255f, 175 / 255f, 175 / 255f, 1f);
        // The count badge shows only when requested and the amount is positive, so amount 0 hides
        // it even when showBadge is true.
        badge.gameObject.SetActive(showBadge && amount > 0);
    }

    public void ShowInfoButton()
    {
        infoButton.gameObject.SetActive(showInfoButton);
    }

    public void SetPlusButton(bool active)
    {
        plusButton.gameObject.SetActive(active);
    }

    public void SetBadgeScale(float scale)
    {
        badge.transform.localScale = scale * Vector3.one;
    }

    public void ShowTag(string text)
    {
        shouldShowPriceTag = true;
        priceContainer.GetComponentInChildren<TMP_Text>().text = text;
        priceContainer.gameObject.SetActive(true);
    }

    public void HideTag()
    {
        shouldShowPriceTag = false;
        priceContainer.gameObject.SetActive(false);
    }

    public void ShowPriceTag(int amount)
    {
        // A TextMesh Pro sprite tag puts a coin icon before the number, so 150 shows as the coin
        // icon followed by 150.
        ShowTag($"<sprite name=coin>{amount.ToString()}");
    }

    public void ShowTrophyUnlock(int amount)
    {
        unlocksAtContainer.gameObject.SetActive(true);
        unlocksAtContainer.GetComponentInChildren<TMP_Text>().text = $"Unlocks at <sprite name=trophy>{amount.ToString()}";
    }

    protected virtual string BadgeText(int amount)
    {
        return amount.ToString();
    }

    public void SetCardRotation(Vector3 rotation)
    {
        card.localEulerAngles = rotation;
    }

    public void HideShadow()
    {
        shadow.gameObject.SetActive(false);
    }

    public void ShowSaleBadge(string saleText, SaleBadgeType saleBadgeType = SaleBadgeType.Triangle)
    {
        saleBadge.gameObject.SetActive(true);

        foreach (Transform child in saleBadge)
        {
            child.gameObject.SetActive(child.name == saleBadgeType.ToString());
        }

        // The sale badge needs a child named after each SaleBadgeType used; otherwise Find returns
        // null here.
        saleBadge.Find(saleBadgeType.ToString()).GetComponentInChildren<TMP_Text>().text = saleText;
    }
    
    public void UpdateDarkOverlay(float percent)
    {
        darkOverlay.gameObject.SetActive(true);
        // Image clamps fillAmount to 0..1, so percent is a fraction: 0.25 fills a quarter.
        darkOverlay.fillAmount = percent;
    }

    /// <summary>
    /// Animate this card to look like it has been "Selected".
    /// </summary>
    /// <param name="scaleFactor"></param>
    public void SelectCard(float scaleFactor = 1.2f)
    {
        // A running hover is killed first, so repeated selects don't stack loops.
        if (hoverTween != null)
            hoverTween.Kill();

        // Locked cards rise half as far. Unlocked cards lift to 10 and then float between 10 and
        // 20; locked cards lift to 5 and float between 5 and 10.
        float locker = isLocked ? 0.5f : 1;

        backGlow.gameObject.SetActive(true);

        backGlow.DOFade(1f, 0.2f);

        card.DOLocalRotate(new Vector3(0, 0, 2f), 0.2f);
        card.DOScale(scaleFactor, 0.4f).SetEase(Ease.OutBack);
        card.DOLocalMoveY(10 * locker, 0.2f).SetEase(Ease.OutSine);

        // The loop waits 0.2 s for the initial lift to finish, then yoyos forever. Its target and
        // id let DOTween find it through this card or through CardHover.
        hoverTween = card.DOLocalMoveY(20 * locker, 1.3f).SetDelay(0.2f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetTarget(this).SetId("CardHover");

        ShowInfoButton();
        // The price tag hides while the card is selected; DeselectCard reopens it from
        // shouldShowPriceTag.
        priceContainer.gameObject.SetActive(false);
    }

    public void DeselectCard()
    {
        StopHover();

        backGlow.DOFade(0, 0.1f);

        // Deselection returns scale and height over 0.1 s but leaves a 0.5 degree tilt on z.
        card.DOLocalRotate(new Vector3(0, 0, 0.5f), 0.1f);
        card.DOScale(Vector3.one, 0.1f);
        card.DOLocalMoveY(0, 0.1f);

        infoButton.gameObject.SetActive(false);
        cardInfo.DOFade(0, 0.2f);

        if(shouldShowPriceTag)
            priceContainer.gameObject.SetActive(true);
    }

    public void HideGlow()
    {
        backGlow.gameObject.SetActive(false);
    }

    public void EnableGoldEffect()
    {
        EnableGoldPS();

        EnableShine();
    }

    public void EnableGoldPS()
    {
        goldPS.gameObject.SetActive(true);
        goldPS.Play();
    }

    public void EnableShine()
    {
        if (shineSequence != null)
            shineSequence.Kill();

        if (shineEffect != null)
        {
            shineEffect.enabled = true;

            // Each loop sweeps Light from 0 to 1.2 over 1.2 s and then pauses. The pause is drawn
            // once, as 2, 3 or 4 seconds, when the sequence is built, because integer Range
            // excludes its max. Every loop of one card therefore waits the same time.
            shineSequence = DOTween.Sequence()
                .Append(DOTween.To((value) =>
                {
                    shineEffect.Light = value;
                }, 0f, 1.2f, 1.2f).SetEase(Ease.OutSine))
                .AppendInterval(UnityEngine.Random.Range(2, 5)).SetTarget(this).SetLoops(-1);
        }
    }

    public void StopHover()
    {
        if (hoverTween != null)
        {
            // Kill(true) kills the tween with completion. The reference is cleared so that
            // SelectCard and ResetPrefab see no hover running.
            hoverTween.Kill(true);
            hoverTween = null;
        }
    }

    public void PunchCount()
    {
        badge.transform.DOPunchScale(Vector3.one * 0.2f, 0.3f, 10, 1f);
    }

    public void Bump()
    {
        if (bumpTween != null)
            bumpTween.Kill();

        // Scale snaps to 1.2 and then grows to 1.3 over 0.3 s, and the card stays at 1.3
        // afterwards. Killing an earlier bump first makes repeated bumps restart from 1.2.
        this.card.localScale = Vector3.one * 1.2f;

        bumpTween = this.card.DOScale(1.3f, 0.3f).OnComplete(() => bumpTween = null);
    }

    private void OnInfoClicked()
    {
        // Toggles the info panel: an open panel hides at once, and a closed one fades in from
        // alpha 0 over 0.2 s.
        var wasActive = cardInfo.gameObject.activeSelf;
        
        if (wasActive)
            cardInfo.gameObject.SetActive(false);
        else
        {
            cardInfo.gameObject.SetActive(true);
            cardInfo.alpha = 0;
            cardInfo.DOFade(1, 0.2f);
        }
    }
}
