/*
 * Drives a slot's badge reveal. Awake finds the Badge, the optional OutfitUnlocked and the
 * CardText children, and Reset hides them by zero scale. ShowBadge builds a DOTween sequence that
 * picks the badge variant, scales it in, plays a slot-numbered sound, and optionally reveals the
 * outfit marker or a text label. Start calls Reset once, and ticking the test flag in Update
 * repeats it.
 */
using System;
using DG.Tweening;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using view.effects;

public class CardSlot : MonoBehaviour
{
    public Transform badge;
    public int slotIndex;

    public bool test;

    Transform outfitUnlocked = null;

    public TMP_Text cardText;
    public float badgeScaleDuration = 0.3f;
    public Ease badgeScaleEase = Ease.OutBack;
    public float badgeScaleBackOvershoot = 1f;
    public float badgeCountStartTime = 0.2f;
    public float badgeCountDuration = 0.5f;

    public float highPositionStart = 0.3f;
    public float highPositionOffset = 0.1f;

    public Vector3 GetHighPosition(int index)
    {
        // Returns a point above the slot along its local up axis, one offset higher per index.
        // With the defaults, index 2 lies 0.3 + 2 × 0.1 = 0.5 local units up, converted to world
        // space.
        return transform.TransformPoint((highPositionStart + index * highPositionOffset) * Vector3.up);
    }

    private void Awake()
    {
        badge = transform.Find("Badge");
        outfitUnlocked = transform.Find("OutfitUnlocked");
        cardText = transform.Find("CardText").GetComponent<TMP_Text>();
    }

    void Start()
    {
        Reset();
    }

    public void Reset()
    {
        // Zero scale hides the badge until ShowBadge scales it to 1. Sorting order goes back to 1,
        // which undoes SetBadgeSortingOrder offsets on the badge but not on OutfitUnlocked.
        badge.localScale = Vector3.zero;
        if (outfitUnlocked != null)
            outfitUnlocked.localScale = Vector3.zero;
        foreach (var renderer in badge.GetComponentsInChildren<Renderer>())
            renderer.sortingOrder = 1;
    }

    public Sequence ShowBadge(PrizeType cardType, bool isNewOutfitUnlock, string badgeText = "")
    {
        foreach (Transform child in badge)
        {
            // Only the child whose name equals the enum name stays active, so badge children must
            // be named after PrizeType values.
            child.gameObject.SetActive(child.name == cardType.ToString());
        }

        var s = DOTween.Sequence();
        s.Append(badge.DOScale(1, badgeScaleDuration).SetEase(Ease.OutBack));
        float badgeCountStartTime = this.badgeCountStartTime;
        s.InsertCallback(badgeCountStartTime, () =>
        {
            // The sound name is built from the 1-based slot, so slotIndex 0 plays the name ending
            // in _01. Enum.Parse throws if no such SFX value exists.
            services.SoundsManager.PlaySound((services.SFX)Enum.Parse(typeof(services.SFX), "SFX_NEW_MATCH_END_STAR_LAND_0" + (slotIndex + 1)), 0, 0.9f);
        });

        if (isNewOutfitUnlock)
        {
            // This branch requires the OutfitUnlocked child to exist.
            s.Insert(0.3f, outfitUnlocked.DOScale(1, 0.4f).SetEase(Ease.OutBack));
            s.InsertCallback(0.4f, () =>
            {
                var particle = OnScreenEffects.SmallExplosionParticles();
                particle.transform.position = outfitUnlocked.transform.position;
                particle.transform.localScale = Vector3.one * 3f;
                particle.Play();
                services.SoundsManager.PlaySound(services.SFX.SFX_ACADEMY_PROGRESS_POPCORN, 0, 0.9f);
            });
        }

        if (badgeText != string.Empty && cardText != null && !isNewOutfitUnlock)
        {
            // Scale is captured before zeroing, so the label grows back to its configured size at
            // 0.5 s.
            var realScale = cardText.transform.localScale;
            cardText.transform.localScale = Vector3.zero;
            s.Insert(0.5f, cardText.transform.DOScale(realScale, 0.4f).SetEase(Ease.OutBack));
            cardText.text = badgeText;
        }

        return s;
    }

    public void SetBadgeSortingOrder(int sortingOrderOffset)
    {
        // Offsets add to the current orders, so repeated calls accumulate until Reset.
        foreach (var renderer in badge.GetComponentsInChildren<Renderer>())
            renderer.sortingOrder += sortingOrderOffset;
        if (outfitUnlocked != null)
            outfitUnlocked.GetComponent<Renderer>().sortingOrder += sortingOrderOffset;
    }

    void Update()
    {
        if (test)
        {
            test = false;
            this.Reset();
        }
    }
}
