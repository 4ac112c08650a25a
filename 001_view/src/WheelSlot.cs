/*
 * Displays one slot of the wheel and plays its prize reveal. Init sets the slot up for either a
 * coin amount or a booster of a rarity tier and shows only the matching child visuals. ShowPrize
 * then runs either a coin burst or a booster-card flight, and CollectBoosterPrize sends the card
 * away and hides it. The public timing, position, scale and ease fields, which can be set in the
 * inspector, place the booster tweens on a single timeline.
 */
using DG.Tweening;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using services;
using TMPro;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;
using static utils.PrefabTypes;

public class WheelSlot : MonoBehaviour
{
    /// <summary>
    /// text is the label on the slot face; prizeText, under SortingCanvas, is the copy that fades
    /// in and grows during the coin reveal.
    /// </summary>
    private TMP_Text text;
    private TMP_Text prizeText;

    private ChestCard boosterCard;
    private CardInfo boosterCardInfo;
    private Image boosterBack;
    
    WheelSlotModel model;

    public float glowDuration = 1f;

    /// <summary>
    /// Starting local Y position and uniform scale of the booster card when its reveal begins.
    /// </summary>
    public float initY = 200f;
    public float initScale = 100f;

    /// <summary>
    /// Each Start value is an absolute time in seconds on the booster sequence, not a delay after
    /// the previous tween; with every start left at 1 s, all of these tweens begin together.
    /// </summary>
    public float move1Start = 1f;
    public float move1Y = 750f;
    public float move1Duration = 1f;
    public Ease move1Ease = Ease.OutSine;

    public float move2Start = 1f;
    public float move2Y = 750f;
    public float move2Duration = 1f;
    public Ease move2Ease = Ease.InSine;

    public float scale1Start = 1f;
    public float scale1Value = 100f;
    public float scale1Duration = 1f;
    public Ease scale1Ease = Ease.OutSine;
    
    public float scale2Start = 1f;
    public float scale2Value = 120f;
    public float scale2Duration = 1f;
    public Ease scale2Ease = Ease.OutSine;

    private void Awake()
    {
        text = transform.Find("Text").GetComponent<TMP_Text>();

        prizeText = transform.Find("SortingCanvas/Text").GetComponent<TMP_Text>();

        boosterCard = transform.Find("BoosterCard").GetComponent<ChestCard>();

        // Both reveal visuals stay hidden until ShowPrize.
        prizeText.gameObject.SetActive(false);
        boosterCard.gameObject.SetActive(false);
    }

    public void Init(WheelSlotModel model)
    {
        this.model = model;

        // Only Coins and Booster are handled; any other prize type leaves the slot as Awake left
        // it.
        switch (model.prizeData.prizeType)
        {
            case PrizeType.Coins:
                text.gameObject.SetActive(true);
                var amount = model.prizeData.coinAmount.ToString();
                // Both labels get the same amount, so the enlarged reveal copy matches the face.
                prizeText.text = text.text = amount;
                transform.Find("Booster").gameObject.SetActive(false);
                break;
            case PrizeType.Booster:
                text.gameObject.SetActive(false);

                RarityTier tier = model.prizeData.rarityTier;
                // The booster art is the child of Booster named after the tier, e.g. a Gold tier
                // needs Booster/Gold; the loop below then leaves only that child active.
                boosterBack = transform.Find("Booster/" + tier).GetComponent<Image>();

                foreach (Transform t in transform.Find("Booster"))
                {
                    t.gameObject.SetActive(t.name == tier.ToString());
                }

                // The tier's numeric value is used for both card colour and rarity; the ability
                // type is filled in later by ShowPrize.
                boosterCardInfo = new CardInfo
                {
                    prizeType = PrizeType.Booster,
                    cardColor = (CardColor)tier,
                    rarity = ((int)tier)
                };
                break;
        }
    }

    public void ShowPrize(SpecialAbilityType? boosterType = null)
    {
        switch(model.prizeData.prizeType)
        {
            case PrizeType.Coins:

                var seq = DOTween.Sequence();

                seq.AppendCallback(() =>
                {
                    // A coinsEffectTier of 0 or 1 picks the first or second effect and sound; any
                    // other value uses the third.
                    PrefabTypes.Wheel prefab = model.coinsEffectTier == 0 ? PrefabTypes.Wheel.WofCoin01
                    : (model.coinsEffectTier == 1 ? PrefabTypes.Wheel.WofCoin02 : PrefabTypes.Wheel.WofCoin03);

                    var sfx = model.coinsEffectTier == 0 ? SFX.SFX_COINS_SPIN_WHEEL_TIER_01 :
                                (model.coinsEffectTier == 1 ? SFX.SFX_COINS_SPIN_WHEEL_TIER_02 : SFX.SFX_COINS_SPIN_WHEEL_TIER_03);

                    SoundsManager.PlaySound(sfx, 0, 0.9f);

                    // The spawned effect is destroyed after 5 s.
                    Object.Destroy(PrefabManager.InstantiatePrefab(prefab), 5f);

                    prizeText.gameObject.SetActive(true);
                    // Alpha is set to zero before the fade so the reveal always starts invisible.
                    prizeText.color = new Color(prizeText.color.r, prizeText.color.g, prizeText.color.b, 0);
                });

                // Timeline: a 0.5 s fade-in while both labels grow to scale 3 with an overshooting
                // ease, a 1 s hold, then a 0.3 s fade-out back to scale 1, about 1.8 s in all.
                seq.Append(prizeText.DOFade(1, 0.5f).SetEase(Ease.OutExpo));
                seq.Join(prizeText.transform.DOScale(3f, 0.5f).SetEase(Ease.OutBack, 3));
                seq.Join(text.transform.DOScale(3f, 0.5f).SetEase(Ease.OutBack, 3));
                seq.AppendInterval(1f);
                seq.Append(prizeText.DOFade(0, 0.3f).SetEase(Ease.InExpo));
                seq.Join(prizeText.transform.DOScale(1f, 0.3f).SetEase(Ease.InBack, 3));
                seq.Join(text.transform.DOScale(1f, 0.3f).SetEase(Ease.InBack, 3));
            break;
            case PrizeType.Booster:
                boosterCard.gameObject.SetActive(true);
                // Booster slots need a boosterType, because calling with null makes .Value throw
                // InvalidOperationException.
                boosterCardInfo.abilityType = boosterType.Value;
                boosterCard.Init(boosterCardInfo);

                // With the defaults the card starts at 100 times unit scale and at local Y 200.
                boosterCard.transform.localScale = initScale * Vector3.one;
                
                boosterCard.transform.localPosition = new Vector3(0, initY);

                var boosterSeq = DOTween.Sequence();

                boosterSeq.Insert(move1Start, boosterCard.transform.DOLocalMoveY(move1Y, move1Duration).SetEase(move1Ease));
                boosterSeq.Insert(scale1Start, boosterCard.transform.DOScale(scale1Value, scale1Duration).SetEase(scale1Ease));
                boosterSeq.InsertCallback(scale1Start, () =>
                {
                    SoundsManager.PlaySound(SFX.SFX_SPIN_BOOSTER_REWARD_GOLD_SILVER, 0, 0.9f);
                });
                boosterSeq.InsertCallback(move2Start, () =>
                {
                    // At move2Start the card's sorting order is raised to 101 and a 0.5 s rotation
                    // starts.
                    boosterCard.SetSortingOrder(101);
                });
                boosterSeq.InsertCallback(move2Start, () =>
                {
                    boosterCard.Rotate(0.5f, Ease.OutCubic);
                });
                boosterSeq.Insert(scale2Start, boosterCard.transform.DOScale(scale2Value, scale2Duration).SetEase(scale2Ease));
                boosterSeq.Insert(move2Start, boosterCard.transform.DOLocalMoveY(move2Y, move2Duration).SetEase(move2Ease));
            break;
        }
    }

    public void CollectBoosterPrize() 
    {
        var boosterSeq = DOTween.Sequence();

        // The card flies to local Y 1500 in 0.3 s and is then reset and hidden; ShowPrize sets its
        // scale and position again before the next reveal.
        boosterSeq.Append(boosterCard.transform.DOLocalMoveY(1500f, 0.3f).SetEase(Ease.InBack));
        boosterSeq.AppendCallback(() => {
            boosterCard.Reset();
            boosterCard.gameObject.SetActive(false);
        });
    }
}
