using DG.Tweening;
using Match3Engine.Data;
using TMPro;
using UnityEngine;

public class ChestCard : MonoBehaviour
{
    private const float MOVE_DURATION = 0.3f;
    private const float FLIP_DURATION = 0.3f;

    public CardInfo info;

    private Transform rotateContainer;
    private Transform front;
    private Transform back;
    private static int cardsCreated;
    private string hoverTweenId;

    private void Awake()
    {
        rotateContainer = transform.Find("RotateContainer");
        front = rotateContainer.Find("Front");
        back = rotateContainer.Find("Back");
        hoverTweenId = "ChestCardHover" + (++cardsCreated);
    }

    // Shows the prize of the card on its front; the card stays face down until revealed.
    public void Init(CardInfo cardInfo)
    {
        info = cardInfo;

        foreach (Transform color in front.Find("Colors"))
        {
            color.gameObject.SetActive(color.name == info.cardColor.ToString());
        }
        foreach (Transform color in back)
        {
            color.gameObject.SetActive(color.name == info.backCardColor.ToString());
        }

        var icon = front.Find("Icon").GetComponent<SpriteRenderer>();
        var text = front.Find("Text").GetComponent<TMP_Text>();
        if (info.prizeType == PrizeType.SkinPart)
        {
            icon.sprite = services.SkinSprites.GetSkin(info.skinType);
            text.text = string.Empty;
        }
        else if (info.prizeType == PrizeType.Currency)
        {
            icon.sprite = services.SharedSpritesMap.GetSprite("coins");
            text.text = info.coinsAmount.ToString();
        }
        else
        {
            icon.sprite = ui.abilities.AbilitiesSpriteMap.GetAbilitySprite(info.abilityType);
            text.text = info.abilityName;
        }

        SetCardBackVisible(true);
    }

    public void Reset()
    {
        StopHovering();
        transform.DOKill();
        rotateContainer.DOKill();
        rotateContainer.localEulerAngles = Vector3.zero;
        SetCardBackVisible(true);
    }

    public void SetCardBackVisible(bool visible)
    {
        back.gameObject.SetActive(visible);
        front.gameObject.SetActive(!visible);
    }

    public void SetSortingOrder(int sortingOrder, string sortingLayerName = null)
    {
        foreach (var renderer in GetComponentsInChildren<Renderer>(true))
        {
            renderer.sortingOrder = sortingOrder;
            if (sortingLayerName != null)
            {
                renderer.sortingLayerName = sortingLayerName;
            }
        }
    }

    // Turns the card over: half a turn on the back, then the front turns in.
    public Tween Rotate(float duration, Ease ease)
    {
        var sequence = DOTween.Sequence().SetTarget(rotateContainer);
        sequence.Append(rotateContainer.DOLocalRotate(new Vector3(0, 90, 0), duration * 0.5f).SetEase(ease));
        sequence.AppendCallback(() => SetCardBackVisible(!back.gameObject.activeSelf));
        sequence.Append(rotateContainer.DOLocalRotate(Vector3.zero, duration * 0.5f).SetEase(ease));
        return sequence;
    }

    // Moves the card into its slot; flips it and shows the slot's badge when asked.
    public Sequence Reveal(CardSlot slot, int index = 0, bool flip = true, bool showBadge = true)
    {
        var sequence = DOTween.Sequence();
        sequence.Append(transform.DOMove(slot.transform.position, MOVE_DURATION).SetEase(Ease.OutCubic));
        sequence.Join(transform.DOScale(Vector3.one * 0.9f, MOVE_DURATION));
        if (flip)
        {
            sequence.Append(Rotate(FLIP_DURATION, Ease.OutCubic));
        }
        if (showBadge)
        {
            string badgeText = info.prizeType == PrizeType.Currency ? info.coinsAmount.ToString() : string.Empty;
            sequence.Append(slot.ShowBadge(info.prizeType, false, badgeText));
        }
        return sequence;
    }

    public Sequence RevealMatchStart(bool isLeft, bool playShort)
    {
        var sequence = DOTween.Sequence();
        if (!playShort)
        {
            sequence.Append(transform.DOPunchRotation(new Vector3(0, 0, isLeft ? 10 : -10), 0.4f));
        }
        sequence.Append(Rotate(playShort ? 0.1f : FLIP_DURATION, Ease.OutBack));
        sequence.Append(transform.DOPunchScale(Vector3.one * 5f, 0.3f));
        return sequence;
    }

    public void Hover()
    {
        if (DOTween.IsTweening(hoverTweenId))
        {
            return;
        }
        transform.DOLocalMoveY(0.1f, 0.8f).SetRelative().SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetId(hoverTweenId);
    }

    public void StopHovering()
    {
        DOTween.Kill(hoverTweenId);
    }
}
