/*
 * Lists the outfits the user owns as SkinViewItem entries and lets the player choose one to wear.
 * Init builds the list on its first call or when asked to repopulate, then shows the entry count
 * against the number of distinct outfits in the daily sequence. A build clears the container, adds
 * one item per purchased skin by descending rarity, selects the item for the current skinId and
 * moves new items to the top. Clicking an owned item changes the local skinId at once and sends it
 * to the server two seconds later, with each click restarting that delay.
 */
using System.Collections.Generic;
using System.Linq;
using controls;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

public class OutfitsPanel : MonoBehaviour
{
    /// <summary>
    /// Tween id of the delayed server call, used to cancel a pending call when another outfit is
    /// clicked.
    /// </summary>
    private string SKIN_SET_ID = "SkinSet";
    private List<SkinViewItem> items;
    private SkinViewItem selected;
    /// <summary>
    /// Tracks the item currently worn, which can differ from the highlighted one in selected.
    /// </summary>
    private SkinViewItem equipped;

    private TMP_Text collectedText;
    private Transform outfitsContainer;

    private void Awake()
    {
        collectedText = transform.Find("Logo/CollectedText").GetComponent<TMP_Text>();
    }

    public void Init(bool repopulateOutfits = false)
    {
        outfitsContainer = transform.Find("Outfits");

        if (items == null || repopulateOutfits)
        {
            PopulateScrollableList();
        }

        // A daily sequence of [a, b, a, c] has 3 distinct outfits, so 2 listed items display "2/3
        // collected".
        collectedText.text = $"{outfitsContainer.childCount}/{Configurations.general.dailyOutfitSequence.Distinct().Count()} collected";
    }

    private void PopulateScrollableList()
    {
        while (outfitsContainer.childCount > 0)
        {
            // DestroyImmediate lowers childCount right away; a deferred destroy would leave the
            // child in place and this loop would not end.
            DestroyImmediate(outfitsContainer.GetChild(0).gameObject);
        }

        if (items != null)
        {
            items.Clear();
        }

        items = new List<SkinViewItem>();

        UserState state = MainUser.Instance.GetUserState();

        List<SkinModel> ownedSkins = Configurations.general.skins.Where(skin => state.purchasedSkins.Contains(skin.id)).OrderByDescending(skin => skin.rarity).ToList();
        Debug.Log($"{ownedSkins.Count} outfits owned");
        int i = 0;
        foreach (SkinModel ownedSkin in ownedSkins)
        {
            SkinViewItem newItem = AddOutfitItem(ownedSkin, i);
            if (state.skinId == ownedSkin.id)
            {
                Select(newItem);
            }
            else
            {
                newItem.Deselect();
            }
            items.Add(newItem);
            i++;
        }


        foreach (SkinViewItem item in items)
        {
            if (item.IsNew())
            {
                // Moving each new item to index 0 in list order places later new items above
                // earlier ones: new items A then B end up as B, A, followed by the rest.
                item.transform.SetSiblingIndex(0);
            }
        }

        // Finishes any running selection tweens immediately so the rebuilt list shows its final
        // state.
        DOTween.Complete("SKIN_VIEW_ITEM_SELECT");
    }

    public SkinViewItem AddOutfitItem(SkinModel skin, int index)
    {
        SkinViewItem item = PrefabManager.GetPrefab<SkinViewItem>(PrefabTypes.UI.SkinViewItem);
        item.Init(skin, index);
        item.clicked += () => OnSkinClick(item);
        item.transform.SetParent(outfitsContainer, false);
        item.transform.localScale = Vector3.one * 1.1f;
        item.transform.SetSiblingIndex(index);
        return item;
    }

    private void Select(SkinViewItem item)
    {
        Debug.Log($"selecting {item.Model.id}");
        // Selecting the already selected item does nothing, so it is not deselected and selected
        // again.
        if (selected == item)
        {
            return;
        }
        item.Select();
        if (selected != null)
        {
            selected.Deselect();
        }
        selected = item;

        // When the newly selected item reports it is worn, the previously worn item is refreshed
        // with SetState and the new one becomes equipped.
        if (selected.IsWearing() && equipped != selected)
        {
            if (equipped != null)
            {
                equipped.SetState();
            }
            equipped = selected;
        }
    }

    public void OnSkinClick(SkinViewItem item)
    {
        if (item.IsOwned())
        {
            // Cancelling the pending call before scheduling a new one means clicks at 0s and 1.5s
            // produce a single SetSkin at 3.5s with the second outfit.
            DOTween.Kill(SKIN_SET_ID);
            DOVirtual.DelayedCall(2f, () =>
            {
                MetaGameServerManager.Instance.SetSkin(item.Model.id);
            }).SetId(SKIN_SET_ID);
            services.SoundsManager.PlaySound(services.SFX.SFX_ACADEMY_PROGRESS_POPCORN, 0f, 0.9f);
            MainUser.Instance.GetUserState().skinId = item.Model.id;
        }

        // Items that are not owned are still highlighted, but the skin is neither changed nor
        // sent.
        Select(item);

    }

    private void UnlockOutfit(SkinViewItem skinItem)
    {
        // Target scroll comes from the item's Y between the last and first items: with first at
        // 1000, last at 0 and the item at 750, the span is 1000, percent is 0.25 and the scroll
        // moves to 0.75, where 1 is the top.
        float stuff = items[items.Count - 1].transform.position.y;
        float screenPixelWidth = items[0].transform.position.y - stuff;
        float distance = skinItem.transform.position.y - stuff;
        float percent = 1 - (distance / screenPixelWidth);

        ScrollRect scrollRect = transform.Find("ScrollViewItemsList").GetComponent<ScrollRect>();
        var seq = DOTween.Sequence();
        seq.Insert(0f, DOVirtual.Float(scrollRect.verticalNormalizedPosition, 1 - percent, 0.4f, (float value) =>
        {
            scrollRect.verticalNormalizedPosition = value;
        }));
        // The badge starts at zero scale so it can pop in after the explosion.
        skinItem.unlockedBadge.localScale = Vector3.zero;
        seq.AppendCallback(() =>
        {
            var explosion = view.effects.OnScreenEffects.SmallExplosionParticles();
            explosion.transform.position = skinItem.transform.position;
            explosion.transform.localScale = Vector3.one * 4f;
            explosion.Play();
            services.SoundsManager.PlaySound(services.SFX.SFX_ACADEMY_PROGRESS_POPCORN, 0f, 0.9f);
        });
        seq.Append(skinItem.unlockedBadge.DOScale(1, 0.4f).SetEase(Ease.OutBack));
        // The shake runs alongside the badge scale-up instead of after it.
        seq.Join(skinItem.transform.DOShakeScale(0.7f, 0.8f, 10, 90));
        seq.SetId("outfit_unlock_sequence");
    }
}
