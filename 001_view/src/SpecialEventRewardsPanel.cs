/*
 * Fills a rewards panel from a SpecialEventRewardsModel. It turns template children into visible
 * prize slots and places them on two horizontal rows. Init must run first, because it builds
 * activeRewards in the order prizes are added: chests, trophy, coins, stars, ticket, then outfits.
 * Hide and PlayEnterAnimation walk that list. Callers can hide the panel and later use the
 * returned enter sequence to fade it in and pop each prize up in turn. Chest bounce tweens share
 * one string id, which OnDestroy kills.
 */
using System.Collections.Generic;
using Match3Engine.Models;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using utils;
using System;
using controls;
using ui.matchEnd;

public class SpecialEventRewardsPanel : MonoBehaviour
{
    /// <summary>
    /// Prizes in the order Init added them; PlayEnterAnimation staggers its pop-in by this order,
    /// so the first prize added is the first to appear.
    /// </summary>
    public List<Transform> activeRewards;
    public Transform row1;
    public Transform row2;

    /// <summary>
    /// Expects the prefab's template children RewardChest and RewardOutfit to be present, and
    /// destroys both at the end. forceOneShelf tightens row1 spacing to -15 and sends every prize
    /// to row1.
    /// </summary>
    public void Init(SpecialEventRewardsModel rewardsModel, bool forceOneShelf = false)
    {
        activeRewards = new List<Transform>();

        row1 = transform.Find("Content/Row1");
        row2 = transform.Find("Content/Row2");

        if (forceOneShelf)
        {
            row1.GetComponent<HorizontalLayoutGroup>().spacing = -15;
        }
        
        var chestReward = transform.Find("RewardChest");
        if (rewardsModel.chests != null && rewardsModel.chests.Count > 0)
        {
            chestReward.gameObject.SetActive(true);
            foreach (var chestTier in rewardsModel.chests)
            {
                // Each chest tier gets its own copy of the template; the template itself is
                // removed after the loop so only the copies remain.
                var newChestItem = Instantiate(chestReward);
                
                newChestItem.Find("Text").GetComponent<TMP_Text>().text =
                    string.Empty;

                // The prefab is found by name, so tier X maps to the PrefabTypes.Chest member
                // XChest; Enum.Parse throws if no such member exists.
                var chest = PrefabManager.GetPrefab<Chest>((PrefabTypes.Chest)Enum.Parse(typeof(PrefabTypes.Chest),
                    $"{chestTier}Chest"));

                var canvas = GetComponentInParent<Canvas>();
                
                chest.transform.SetParent(newChestItem.Find("ChestPosition"));
                chest.transform.localScale = Vector3.one * 50;
                chest.transform.localPosition = Vector3.zero;

                chest.InitOpen(chestTier);

                // Starts a small bounce one second after setup. The string target lets OnDestroy
                // kill it, together with any other tween tagged with the same id.
                DOVirtual.DelayedCall(1f, () => { chest.SmallBounce(true); }).SetTarget("chest_tween");

                AddToShelf(newChestItem, forceOneShelf);

                newChestItem.localScale = Vector3.one;
                newChestItem.localPosition = Vector3.zero;

                // Renderers are not drawn as canvas elements, so they take the canvas's sorting
                // layer and shift their order by its sortingOrder, keeping their relative order
                // while drawing in step with the popup.
                var rends = chest.GetComponentsInChildren<Renderer>(true);
                foreach (var renderer in rends)
                {
                    renderer.sortingLayerName = canvas.sortingLayerName;
                    renderer.sortingOrder += canvas.sortingOrder;
                }

                activeRewards.Add(newChestItem);
                // The lambda captures this iteration's item and tier, so each slot opens the
                // tooltip for its own chest.
                newChestItem.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ShowChestTooltip(newChestItem, chestTier);
                });
            }
        }

        // The template is removed even when there were no chests, so only instantiated copies ever
        // appear.
        DestroyImmediate(chestReward.gameObject);

        var trophyReward = transform.Find("RewardSeasonTrophy");
        if (String.IsNullOrEmpty(rewardsModel.cupType))
        {
            trophyReward.gameObject.SetActive(false);
        }
        else
        {
            trophyReward.gameObject.SetActive(true);
            // Shows the configured cup name followed by Trophy, or an empty label when the cup has
            // no name; the cups lookup expects cupType to be a configured key.
            trophyReward.GetComponentInChildren<TMP_Text>().text = Configurations.general.cups[rewardsModel.cupType].name != null ? Configurations.general.cups[rewardsModel.cupType].name + 
                " Trophy" : string.Empty;

            SpecialEventTrophy.CreateTrophy(rewardsModel.cupType, trophyReward.Find("TrophyPosition"));
            AddToShelf(trophyReward, forceOneShelf);

            trophyReward.localScale = Vector3.one;

            activeRewards.Add(trophyReward);
        }

        var coinReward = transform.Find("RewardCoins");
        // A zero amount hides the slot. The trophy, coin, star and ticket slots are reused in
        // place rather than copied, since each appears at most once.
        if (rewardsModel.coins == 0)
        {
            coinReward.gameObject.SetActive(false);
        }
        else
        {
            coinReward.gameObject.SetActive(true);
            coinReward.GetComponentInChildren<TMP_Text>().text = $"<sprite name=coin>{rewardsModel.coins}";
            AddToShelf(coinReward, forceOneShelf);

            coinReward.localScale = Vector3.one;
            
            activeRewards.Add(coinReward);
        }

        var starReward = transform.Find("RewardStars");
        if (rewardsModel.stars == 0)
        {
            starReward.gameObject.SetActive(false);
        }
        else
        {
            starReward.gameObject.SetActive(true);
            starReward.GetComponentInChildren<TMP_Text>().text = rewardsModel.stars.ToString();
            AddToShelf(starReward, forceOneShelf);

            starReward.localScale = Vector3.one;
            
            activeRewards.Add(starReward);
        }

        var ticketReward = transform.Find("RewardTicket");
        if (rewardsModel.ticketAmount == 0)
        {
            ticketReward.gameObject.SetActive(false);
        }
        else
        {
            var ticketImages = ticketReward.Find("Image");
            for (int i = 0; i < ticketImages.childCount; ++i)
            {
                var child = ticketImages.GetChild(i).gameObject;
                // Only the image child whose name matches the ticket value's name stays active.
                child.SetActive(child.name == rewardsModel.ticket.ToString());
            }

            ticketReward.gameObject.SetActive(true);
            AddToShelf(ticketReward, forceOneShelf);

            ticketReward.localScale = Vector3.one;
            
            activeRewards.Add(ticketReward);
        }

        var outfitReward = transform.Find("RewardOutfit");
        if (rewardsModel.outfits != null)
        {
            foreach (var outfit in rewardsModel.outfits)
            {
                // One copy of the outfit template per outfit, each showing its title, its name tag
                // and the image child named after the outfit id.
                var newOutfit = Instantiate(outfitReward);
                newOutfit.gameObject.SetActive(true);
                AddToShelf(newOutfit, forceOneShelf);

                newOutfit.localScale = Vector3.one;
                newOutfit.localPosition = Vector3.zero;

                newOutfit.Find("Text").GetComponent<TMP_Text>().text = outfit.title;

                newOutfit.Find("NameTag/NameTagText").GetComponent<TMP_Text>().text = outfit.outfitName;

                var imageParent = newOutfit.Find("Image");
                for (var i = 0; i < imageParent.childCount; i++)
                {
                    var child = imageParent.GetChild(i).gameObject;
                    child.SetActive(child.name == outfit.id);
                }

                activeRewards.Add(newOutfit);
            }
        }

        DestroyImmediate(outfitReward.gameObject);

        // A row stays visible only while it holds more than one child.
        row2.gameObject.SetActive(row2.transform.childCount > 1);
        row1.gameObject.SetActive(row1.transform.childCount > 1);

        // Crowded second rows are packed tighter: with four or more children their spacing drops
        // to -50.
        if (row2.childCount > 3)
        {
            row2.GetComponent<HorizontalLayoutGroup>().spacing = -50;
        }
    }

    /// <summary>
    /// Uses the tooltip inside the chest slot, if there is one. Tiers whose name contains Big get
    /// it three units above the slot; other tiers get it two units above.
    /// </summary>
    private void ShowChestTooltip(Transform chestItem, ChestTier chestTier)
    {
        var wasteTip = chestItem.GetComponentInChildren<ChestTooltip>(true);
        if (wasteTip != null)
        {
            wasteTip.gameObject.SetActive(true);
            wasteTip.transform.position = chestItem.position + Vector3.up * (chestTier.ToString().Contains("Big") ? 3 : 2);
            wasteTip.ShowTooltip(Configurations.GetChestTierModel(chestTier));
        }
    }

    /// <summary>
    /// Fills row1 first and spills to row2 once row1 has more than three children. For example,
    /// when row1 holds four children, the next prize goes to row2. forceOneShelf skips this check.
    /// </summary>
    private void AddToShelf(Transform prize, bool forceOneShelf)
    {
        if (forceOneShelf)
        {
            prize.SetParent(row1);
            return;
        }
        prize.SetParent(row1.childCount > 3 ? row2 : row1);
    }

    /// <summary>
    /// Puts the panel in the start state for PlayEnterAnimation: fully transparent, with every
    /// reward scaled to zero.
    /// </summary>
    public void Hide()
    {
        var canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;

        foreach (var child in activeRewards)
        {
            child.localScale = Vector3.zero;
        }
    }

    private void OnDestroy()
    {
        DOTween.Kill("chest_tween");
    }

    /// <summary>
    /// Fades the panel in over 0.3s, then scales the rewards up 0.2s apart. With three rewards they
    /// start at 0.3, 0.5 and 0.7s, and the sequence ends at 1.0s. The sequence is returned so
    /// callers can chain or wait on it.
    /// </summary>
    public Sequence PlayEnterAnimation()
    {
        var row1 = transform.Find("Content/Row1");
        var row2 = transform.Find("Content/Row2");

        var mainCanvasGroup = GetComponent<CanvasGroup>();

        var seq = DOTween.Sequence();

        seq.Insert(0f, mainCanvasGroup.DOFade(1, 0.3f));

        var i = 0;
        foreach (var child in activeRewards)
        {
            seq.Insert(0.3f + i * 0.2f,
                child.DOScale(1, 0.3f)
                    .SetEase(Ease.OutBack));

            i++;
        }

        return seq;
    }
}
