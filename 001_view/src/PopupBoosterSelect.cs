/*
 * Builds and runs the booster selection popup, where the player picks a special ability before
 * matchmaking. Awake caches the UI nodes once. Init then destroys any old cards and builds one
 * card per used ability, tier by tier, and restores the last selection saved in PlayerPrefs. Card
 * clicks go to SelectBoosterCard or OnBoosterActionButtonClicked, which either hand the ability to
 * onAbilitySelect or open shop, refill or offer popups. Diamond cards show only while the player
 * holds charges or a stored purchase window is still open. Pending server messages are checked
 * when the popup finishes entering and when it regains focus, and at most one popup is opened per
 * check.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Match3Engine.Data;
using DG.Tweening;
using Match3Engine.Utils;
using System.Linq;
using Match3Engine.Models;
using ui.screens;
using services;
using controls;
using network;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;
using utils;

public class PopupBoosterSelect : PopupItem
{
    /// <summary>
    /// Invoked once with the chosen ability by ContinueToMatchmaking, which then clears it so later
    /// clicks cannot fire it again.
    /// </summary>
    public Action<SpecialAbilityType> onAbilitySelect;
    
    /// <summary>
    /// Silver abilities that have an entry in the user's charge table; Init uses them as a fallback
    /// selection.
    /// </summary>
    private List<SpecialAbilityType> unlockedSilvers = new List<SpecialAbilityType>();
    /// <summary>
    /// PlayerPrefs key that stores the last selected ability as its enum name, shared by the static
    /// setter and the instance getter.
    /// </summary>
    private static string lastSelectedKey = "LastSelectedSpecialAbility";
    private CoinBalanceView coinBalanceView;
    private Transform scrollViewContainer;
    private Transform challengeContainer;
    private BoosterSelectCard selectedAbilityCard;
    private CanvasGroup mainCanvasGroup;
    /// <summary>
    /// Cards from the current Init, keyed by ability, so click callbacks and reselection can find a
    /// card by type.
    /// </summary>
    private Dictionary<SpecialAbilityType, BoosterSelectCard> boosterCards;

    /// <summary>
    /// Particle renderers that OnHiddenByAnotherMenuItem turned off, kept so OnReturnToFocus can
    /// turn the same ones back on.
    /// </summary>
    private List<ParticleSystemRenderer> hiddenParticleSystems;
    
    /// <summary>
    /// Abilities whose cards are built without an action callback; Init replaces this only when
    /// given a non-null list, so a bare Init() keeps the previous one.
    /// </summary>
    private List<SpecialAbilityType> preventedBoosters = new List<SpecialAbilityType>();
    /// <summary>
    /// Tiers hidden by HideTiers; a hidden Diamond tier also stops pending diamond offers from
    /// opening here.
    /// </summary>
    private List<RarityTier> hiddenTiers;

    /// <summary>
    /// Tier to scroll-view child, filled by Init from names such as "BronzeBoosters"; later methods
    /// that index it need Init to have run.
    /// </summary>
    private Dictionary<RarityTier, Transform> boosterCardContainers;
    private Dictionary<SpecialAbilityType, int> diamondBoosterAllowBuyExpiration;
    private GridLayoutGroup diamondBoostersGrid;
    private ScrollRect scrollRect;
    private DiamondBoosterSpecialOfferButton diamondOfferButton;
    /// <summary>
    /// Count of diamond cards built by the latest Init, which drives visibility of the diamond
    /// section and its place slots.
    /// </summary>
    private int shownDiamonds = 0;
    /// <summary>
    /// Last ability in build order (tiers ascending, then ability index) that has charges above
    /// zero.
    /// </summary>
    private SpecialAbilityType highestAvailable = SpecialAbilityType.None;

    private TMP_Text boosterSaleCountdownText;

    public PopupBoosterSelect(){}

    /// <summary>
    /// Sets this popup's place and the popups allowed over it, and caches the nodes under content
    /// that Init and the other methods rely on.
    /// </summary>
    private void Awake()
    {
        appPlace = AppPlace.PopupBoosterSelect;
        allowedPopupOnTop = new List<AppPlace>()
        {
            AppPlace.PopupBoosterShop,
            AppPlace.PopupOutOfCoins,
            AppPlace.PopupConfirmation,
            AppPlace.PopupCoinShop,
            AppPlace.PopupRefillBooster,
            AppPlace.PopupRefillFreeBooster,
            AppPlace.PopupBuyDiamondBooster,
            AppPlace.PopupSpecialOffer,
            AppPlace.PopupBoosterUnlocked,
        };

        boosterCards = new Dictionary<SpecialAbilityType, BoosterSelectCard>();

        var coinBalance = content.Find("TopMenu/CoinPanel");
        mainCanvasGroup = GetComponent<CanvasGroup>();
        coinBalanceView = coinBalance.GetComponent<CoinBalanceView>();
        coinBalanceView.useCoinShopPopup = true;
        coinBalanceView.autoUpdate = true;

        scrollRect = content.Find("ScrollView").GetComponent<ScrollRect>();
        scrollViewContainer = content.Find("ScrollView/Viewport/Content");
        challengeContainer = scrollViewContainer.Find("ChallengeContainer");
        diamondBoostersGrid = scrollViewContainer.Find("DiamondBoosters").GetComponent<GridLayoutGroup>();

        hiddenTiers = new List<RarityTier>();

        // The offer button opens offers through ShowOfferPopup, so diamond offers take the diamond
        // purchase path.
        diamondOfferButton = GetComponentInChildren<DiamondBoosterSpecialOfferButton>();
        diamondOfferButton.OnButtonClicked = ShowOfferPopup;
    }
    
    /// <summary>
    /// Rebuilds all cards and the selection from config and user state; it runs again after a
    /// diamond purchase popup closes and when the sale countdown ends.
    /// </summary>
    public void Init(List<SpecialAbilityType> preventedBoosters = null)
    {
        // Destroys cards from an earlier Init and clears the selection, so the rebuild does not
        // duplicate cards or keep a stale selected card.
        ReleaseCardPrefabs();
        var boosterSaleCountdown = scrollRect.content.Find("SilverBoosters/SaleCountdown").GetComponent<Countdown>();
        boosterSaleCountdownText = boosterSaleCountdown.GetComponent<TMP_Text>();
        
        // Handlers are removed before they are added again below, so repeated Init calls leave at
        // most one subscription of each.
        boosterSaleCountdown.StopCounting();
        boosterSaleCountdown.onCountdownComplete -= OnBoosterSaleCountdownComplete;
        boosterSaleCountdown.onCountdownUpdate -= OnBoosterSaleCountdownUpdate;
        
        if (Configurations.IsBoosterSaleActive())
        {
            scrollRect.content.Find("SilverBoosters/PremiumTitle").gameObject.SetActive(false);
            scrollRect.content.Find("SilverBoosters/SaleTitle").gameObject.SetActive(true);
            boosterSaleCountdown.gameObject.SetActive(true);

            boosterSaleCountdown.onCountdownComplete += OnBoosterSaleCountdownComplete;
            boosterSaleCountdown.onCountdownUpdate += OnBoosterSaleCountdownUpdate;
            
            boosterSaleCountdown.StartCountdown(Configurations.general.boosterSaleEndTime);
        }
        else
        {
            scrollRect.content.Find("SilverBoosters/PremiumTitle").gameObject.SetActive(true);
            scrollRect.content.Find("SilverBoosters/SaleTitle").gameObject.SetActive(false);
            boosterSaleCountdown.gameObject.SetActive(false);
        }
        
        if (preventedBoosters != null)
        {
            this.preventedBoosters = preventedBoosters;
        }
        
        UserState userSate = MainUser.Instance.GetUserState();
        coinBalanceView.UpdateAmount(false, userSate.coinBalance);

        // Returns DIG when nothing has been saved yet.
        SpecialAbilityType currentLastSelected = GetLastSelected();

        if (currentLastSelected != SpecialAbilityType.None)
        {
            var augmentedModel = Configurations.logic.specialAbilities.GetConfig(currentLastSelected);
            
            if (augmentedModel != null)
            {
                // A saved diamond ability that is not suspended and has a charge entry of exactly
                // 0 opens a new purchase window, so its card stays visible right after its last
                // charge is spent.
                var isDiamond = augmentedModel.rarity == (int) RarityTier.Diamond && !augmentedModel.isSuspended;
                var haveNoChargeRemaining = userSate.abilityCharges.ContainsKey(currentLastSelected) && userSate.abilityCharges[currentLastSelected] == 0;
                if (isDiamond && haveNoChargeRemaining)
                {
                    SetDiamondPurchaseExpiration(currentLastSelected);
                }   
            }
        }
        
        shownDiamonds = 0;
        
        bool canAffordBronzeBooster = true;
        
        boosterCardContainers = new Dictionary<RarityTier, Transform>();
        
        // Tiers are built in this fixed order, which also sets which ability ends up in
        // highestAvailable.
        var orderedAbilityTiers = new List<RarityTier>(){RarityTier.Bronze, RarityTier.Silver, RarityTier.Gold, RarityTier.Diamond};
        
        foreach (RarityTier rarity in orderedAbilityTiers)
        {
            var index = 0;
            
            // Container names come from the enum name plus "Boosters", so Silver maps to
            // "SilverBoosters".
            boosterCardContainers[rarity] = scrollViewContainer.Find(rarity + "Boosters");

            // Only abilities flagged as used in this tier, sorted by their configured index, which
            // also fixes their slot order.
            var usedAbilitiesWithTier =
                Configurations.logic.specialAbilities.abilities
                    .Where(ability => ability.IsUsed && ability.rarity == (int) rarity)
                    .OrderBy(ability => ability.index).ToList();

            foreach (var ability in usedAbilitiesWithTier)
            {
                var aType = ability.ToType();

                // Don't show the hidden boosters 
                if (rarity == RarityTier.Diamond && !IsDiamondPurchaseAllowed(aType))
                {
                    // A diamond outside its purchase window is still shown when the player holds
                    // charges for it; with no entry or zero charges it is skipped and takes no
                    // slot.
                    if (!userSate.abilityCharges.ContainsKey(aType) || userSate.abilityCharges[aType] == 0)
                    {
                        continue;    
                    }
                }

                var newInstancePrefab = PrefabManager.InstantiatePrefab(PrefabTypes.UI.BoosterSelectCard);
                var card = newInstancePrefab.AddComponent<BoosterSelectCard>();

                boosterCards[aType] = card;

                // Prevented boosters get no action callback; suspended ones get no plus callback;
                // all others get both.
                if (this.preventedBoosters.Contains(aType))
                {
                    card.Init(ability, null, SelectBoosterCard);
                }
                else if(ability.isSuspended)
                {
                    card.Init(ability, OnBoosterActionButtonClicked, SelectBoosterCard);
                }
                else
                {
                    card.Init(ability, OnBoosterActionButtonClicked, SelectBoosterCard, OnBoosterPlusClickedCallback);
                }

                // Cards fill slots "Place0", "Place1" and on in order; index only grows for cards
                // that are built, so skipped diamonds leave no gaps.
                card.transform.SetParent(boosterCardContainers[rarity].Find("Place" + index));
                card.indexInContainer = index;
                
                if (rarity == RarityTier.Diamond)
                {
                    // Diamond cards are drawn larger: 1.15 for the card and 1.3 for its inner
                    // container.
                    card.transform.localScale = Vector3.one * 1.15f;
                    card.cardContainer.localScale = Vector3.one * 1.3f;
                }
                else
                {
                    card.transform.localScale = Vector3.one;
                }

                card.transform.localPosition = Vector3.zero;
                card.Deselect();

                if (rarity == RarityTier.Bronze)
                {
                    canAffordBronzeBooster = canAffordBronzeBooster && !card.IsInRefillCooldown();
                }
                else if (rarity == RarityTier.Diamond)
                {
                    shownDiamonds += 1; //to show diamond boosters
                }

                // Selects by default the last selected special ability type that we have saved locally.
                if (currentLastSelected == aType)
                {
                    SelectBoosterCard(aType);
                    if (Onboarding.IsInAcademy && selectedAbilityCard != null)
                        selectedAbilityCard.BouncePlayButton();
                }

                if (rarity == RarityTier.Silver && userSate.abilityCharges.ContainsKey(aType))
                {
                    unlockedSilvers.Add(aType);
                }

                if (userSate.abilityCharges.ContainsKey(aType) && userSate.abilityCharges[aType] > 0)
                {
                    highestAvailable = aType;
                }

                index += 1;
            }
        }

        // fall back to the highest available booster or an unlocked silver if the last selected bronze could not be selected.
        if (selectedAbilityCard == null && currentLastSelected != SpecialAbilityType.None && Configurations.logic.specialAbilities.GetConfig(currentLastSelected).rarity == 0)
        {
            if (highestAvailable != SpecialAbilityType.None)
            {
                SelectBoosterCard(highestAvailable);
            }
            else if (unlockedSilvers.Count > 0)
            {
                // With no charged ability, one unlocked silver chosen by Sample is selected.
                SelectBoosterCard(unlockedSilvers.Sample());
            }
        }
        
        challengeContainer.gameObject.SetActive(false);
        
        // The offer button updates its own state first, because its active flag sets the coin
        // panel position: x -140 beside the button, 0 when alone.
        diamondOfferButton.UpdateState();
        // move coins to center if the diamond offer button is disabled
        coinBalanceView.transform.localPosition = new Vector3(diamondOfferButton.gameObject.activeSelf ? -140 : 0, coinBalanceView.transform.localPosition.y, 0);
        
        // Hide diamond if none allowed
        boosterCardContainers[RarityTier.Diamond].gameObject.SetActive(shownDiamonds > 0);
        if (shownDiamonds > 0)
        {
            // scroll down to show diamond card
            content.Find("ScrollView").GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 0f);

            // Ten slots, Place0 to Place9, are toggled; with shownDiamonds 3 only Place0 to Place2
            // stay active.
            for (var i = 0; i <= 8; i++)
            {
                boosterCardContainers[RarityTier.Diamond].Find("Place" + i).gameObject.SetActive(i < shownDiamonds);
            }

            var orb = boosterCardContainers[RarityTier.Diamond].Find("Backgroudn/OrbContainer");
            // The id check starts the looping orb tween only once, even though Init runs many
            // times.
            if (!DOTween.IsTweening("orb_sequence") )
            {
                var orbSequence = DOTween.Sequence();
                orbSequence.AppendInterval(0.5f);
                // Half-second pause, a 1.5 second eased move to world x -6, another pause, then
                // the whole sequence plays back and forth forever.
                orbSequence.Append(orb.DOMoveX(-6, 1.5f).SetEase(Ease.InOutSine));
                orbSequence.AppendInterval(0.5f);
                
                orbSequence.SetLoops(-1, LoopType.Yoyo);
                orbSequence.SetId("orb_sequence");
            }
        }
    }

    /// <summary>
    /// With bulk real-money purchase on, a copy of the shared bulk offer is tailored to this
    /// ability; otherwise the coin-based booster shop opens.
    /// </summary>
    private void OnBoosterPlusClickedCallback(SpecialAbilityType abilityClicked)
    {
        if(Configurations.general.bulkPurchaseBoosterWithRealMoney)
        {
            var model = Configurations.logic.specialAbilities.GetConfig(abilityClicked);
            // Cloned so the edits below do not change the configured template offer.
            var offer = Configurations.general.store.bulkPurchaseBoosterOffer.Clone();
            // The ability name is added to the offer id so each ability's bulk offer has its own
            // id.
            offer.offerId += "-" + abilityClicked;
            offer.products[0].boosterType = abilityClicked;
            // The store product is picked from a table indexed by the ability's rarity.
            offer.appStoreProductId = Configurations.general.store.bulkPurchaseBoosterOfferPricePointByRarity[model.rarity];

            ShowOfferPopup(offer);
        }
        else
        {
            var popup = AppManager.Flow.GoToPopup(AppPlace.PopupBoosterShop).GetComponent<PopupBoosterShop>();

            popup.Init(abilityClicked, false);
        }
    }

    /// <summary>
    /// Branches are tried in order: use existing charges, buy with coins, refill a rarity 0
    /// booster, bulk offer, and finally the coin shop when nothing else applies.
    /// </summary>
    public void OnBoosterActionButtonClicked(SpecialAbilityType abilityClicked)
    {
        var userState = MainUser.Instance.GetUserState();
        var clickedCard = boosterCards[abilityClicked];

        if(clickedCard.HasCharges())
        {
            ContinueToMatchmaking(abilityClicked);
        }
        else if (clickedCard.abilityModel.rarity > 0 && userState.coinBalance >= clickedCard.coinPrice && clickedCard.isUnlocked)
        {
            // A single-item pack goes straight on to matchmaking; bigger packs are bought first
            // and the player must click again.
            if (clickedCard.packSize == 1)
            {
                ContinueToMatchmaking(abilityClicked);    
            }
            else
            {
                // The button is disabled and a spinner shown until the server callback, which
                // blocks repeat purchases while the request is pending.
                clickedCard.actionButton.interactable = false;
                clickedCard.SetSpinner(true);
                MetaGameServerManager.Instance.BuyAbilityPack(abilityClicked, false, clickedCard.packSize, (r) =>{
                    clickedCard.actionButton.interactable = true;
                    clickedCard.SetSpinner(false);
                    clickedCard.UpdateCardState();
                });
            }
        }
        else if(clickedCard.abilityModel.rarity == 0)
        {
            var popup = AppManager.Flow.GoToPopup(AppPlace.PopupRefillFreeBooster).GetComponent<PopupRefillFreeBooster>();
            
            popup.Init(clickedCard.abilityType);

            // After the refill is bought, play continues with that booster.
            popup.onBought = ContinueToMatchmaking;
        }
        else if (Configurations.general.bulkPurchaseBoosterOnPlay)
        {
            OnBoosterPlusClickedCallback(abilityClicked);
        }
        else
        {
            var popup = AppManager.Instance.flow.GoToPopup(AppPlace.PopupCoinShop).GetComponent<PopupCoinShop>();

            popup.Init(true, clickedCard.coinPrice);
        }
    }

    private void ShowOfferPopup(SpecialOfferData offerData)
    {
        // Diamond offers need the diamond purchase popup, which reports the bought type and
        // rebuilds this popup on close.
        if (offerData.isDiamondBoosterOffer)
        {
            ShowBuyDiamondBoosterPopup(offerData);
        }
        else
        {
            var popup = AppManager.Flow.GoToPopup(AppPlace.PopupSpecialOffer).GetComponent<PopupSpecialOffer>();
            popup.Init(offerData);
        }
    }

    private void ShowBuyDiamondBoosterPopup(SpecialOfferData offerData)
    {
        var popup = AppManager.Instance.flow.GoToPopup(AppPlace.PopupBuyDiamondBooster).GetComponent<PopupBuyDiamondBooster>();
        popup.Init(offerData, OnDiamondBoosterBought);
        // Closing the diamond popup calls Init, so a bought diamond card appears and is selected
        // from the saved choice.
        popup.exited = OnDiamondBoosterClosed;
    }

    /// <summary>
    /// Only the saved choice changes here; the card list is rebuilt later when the purchase popup
    /// closes.
    /// </summary>
    private void OnDiamondBoosterBought(SpecialAbilityType boosterType)
    {
        SetLastSelected(boosterType);
    }

    private void OnDiamondBoosterClosed()
    {
        Init();
    }

    /// <summary>
    /// Saves the choice for the next time the popup opens and also stores it on MainUser before
    /// handing it on.
    /// </summary>
    private void ContinueToMatchmaking(SpecialAbilityType abilityClicked)
    {
        SetLastSelected(abilityClicked);
        MainUser.LastUsedAbility = abilityClicked;
        
        if (onAbilitySelect != null)
        {
            onAbilitySelect(abilityClicked);
            onAbilitySelect = null;
        }
    }

    /// <summary>
    /// Ignores types with no card built by the latest Init, so a stale saved choice does nothing.
    /// </summary>
    public void SelectBoosterCard(SpecialAbilityType abilityClicked)
    {
        if (!boosterCards.ContainsKey(abilityClicked))
        {
            return;
        }
        
        var card = boosterCards[abilityClicked];

        // A locked rarity 0 card cannot be selected.
        if (!card.isUnlocked && card.abilityModel.rarity == 0)
        {
            //Tooltip free booster not unlocked
            return;
        }
        
        // A rarity 0 card in refill cooldown can be selected only when buying bronze boosters is
        // allowed.
        if(card.abilityModel.rarity == 0 && card.IsInRefillCooldown() && !Configurations.general.allowBuyingBronzeBoosters) return;

        if (selectedAbilityCard != null)
        {
            selectedAbilityCard.Deselect();    
        }

        // Selecting a Legendary card widens the diamond grid's vertical spacing to 145, and any
        // other card narrows it to 60.
        if (card.abilityModel.rarity == SpecialAbilityModel.Rarity.Legendary)
        {
            SetDiamondGridSpacing(145);
            
            // Cards past the third diamond slot (index 3 and above) may sit below the view, so the
            // list scrolls to the bottom.
            if (card.indexInContainer > 2)
            {
                scrollRect.verticalNormalizedPosition = 0;
            }
        }
        else
        {
            SetDiamondGridSpacing(60);
        }
        
        SoundsManager.PlaySound(SFX.SFX_BOOSTER_CARD_SELECT_CLICK, 0, 0.9f);
        
        card.Select();
        
        selectedAbilityCard = card;
        
        // The saved choice updates on every successful selection, not only when the player plays.
        SetLastSelected(abilityClicked);
    }

    /// <summary>
    /// Stops any running spacing tween on this grid first, then animates vertical spacing from its
    /// current value to the target over 0.2 seconds; horizontal spacing is always set to 30.
    /// </summary>
    private void SetDiamondGridSpacing(int verticalSpacing)
    {
        DOTween.Kill(diamondBoostersGrid);

        DOVirtual.Float(diamondBoostersGrid.spacing.y, verticalSpacing, 0.2f, (value) =>
            {
                diamondBoostersGrid.spacing = new Vector2(30, value);
            })
            .SetTarget(diamondBoostersGrid);
    }

    
    
    /// <summary>
    /// Needs boosterCardContainers from Init; a negative layout spacing tightens the list once the
    /// refill explanation is hidden, and the list scrolls to the top where the challenge text is.
    /// </summary>
    public void SetToBoosterChallengeMode(string text)
    {
        // show the challenge text and hide the unnecessary elements from the popup.
        Debug.Log("SetToBoosterChallengeMode "+text);
        
        challengeContainer.gameObject.SetActive(true);
        boosterCardContainers[RarityTier.Bronze].Find("RefillExplainText").gameObject.SetActive(false);
        scrollViewContainer.GetComponent<VerticalLayoutGroup>().spacing = -40;
        challengeContainer.Find("Text").GetComponent<TMP_Text>().text = text;
        content.Find("ScrollView").GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
    }
    
    // LAST SELECTED BUSINESS
    private SpecialAbilityType GetLastSelected()
    {
        // Enum.Parse turns the stored name back into a type; a stored name with no matching member
        // makes it throw.
        string lastSelectedAbilityString = PlayerPrefs.GetString(lastSelectedKey);
        if (string.IsNullOrEmpty(lastSelectedAbilityString))
        {
            return SpecialAbilityType.DIG;
        }
        
        return (SpecialAbilityType) Enum.Parse(typeof(SpecialAbilityType), lastSelectedAbilityString);
    }

    /// <summary>
    /// Static, so other code can save a choice without an instance of this popup.
    /// </summary>
    public static void SetLastSelected(SpecialAbilityType lastSelected)
    {
        PlayerPrefs.SetString(lastSelectedKey, lastSelected.ToString());
    }
    // LAST SELECTED BUSINESS END

    public override Tween Enter()
    {
        // The popup fades in from alpha 0 over 0.2 seconds; server messages are checked only after
        // the fade, then entered is raised.
        InitEnter();
        
        backdrop.color = Color.white;
        mainCanvasGroup.alpha = 0;
        Sequence sequence = DOTween.Sequence().SetTarget(this);
        SoundsManager.PlaySound(SFX.SFX_ONBOARDING_BUBBLE_APPEAR, 0,0.9f);
        sequence.Insert(0, mainCanvasGroup.DOFade(1, 0.2f));
        
        // Inserting at the sequence's own duration places the callback at the end of the fade.
        sequence.InsertCallback(sequence.Duration(), () =>
        {
            CheckForServerMessages();
            
            if (entered != null)
            {
                entered();   
            }
        });

        return sequence;
    }

    /// <summary>
    /// Sorting overrides on the diamond cards' canvases are turned off before exit; OnReturnToFocus
    /// turns them back on.
    /// </summary>
    public override Tween Exit()
    {
        var canvasOverrides = boosterCardContainers[RarityTier.Diamond].GetComponentsInChildren<Canvas>(true);
        foreach (var canvasOverride in canvasOverrides)
        {
            canvasOverride.overrideSorting = false;
        }
        
        return base.Exit();
    }

    /// <summary>
    /// Only renderers on active objects are recorded and turned off, so the return only re-enables
    /// what this call turned off.
    /// </summary>
    public override void OnHiddenByAnotherMenuItem()
    {
        var particleSystems =  GetComponentsInChildren<ParticleSystemRenderer>();
        
        hiddenParticleSystems = new List<ParticleSystemRenderer>();
        foreach (ParticleSystemRenderer ps in particleSystems)
        {
            if (ps.gameObject.activeSelf)
            {
                hiddenParticleSystems.Add(ps);
                ps.enabled = false;
            }
        }
        
        var canvasOverrides = boosterCardContainers[RarityTier.Diamond].GetComponentsInChildren<Canvas>(true);
        foreach (var canvasOverride in canvasOverrides)
        {
            canvasOverride.overrideSorting = false;
        }
    }

    /// <summary>
    /// Undoes OnHiddenByAnotherMenuItem, animates the coin balance, reselects the saved ability,
    /// which may have changed in the other popup, and checks messages after a 0.05 second delay.
    /// </summary>
    public override void OnReturnToFocus()
    {
        DOVirtual.DelayedCall(0.05f, () =>
        {
            CheckForServerMessages();
        });
        
        if (hiddenParticleSystems != null)
        {
            foreach (ParticleSystemRenderer ps in hiddenParticleSystems)
            {
                ps.enabled = true;
            }

            hiddenParticleSystems.Clear();
        }
        
        coinBalanceView.UpdateAmount(true, MainUser.Instance.GetUserState().coinBalance);
        
        var canvasOverrides = boosterCardContainers[RarityTier.Diamond].GetComponentsInChildren<Canvas>(true);
        foreach (var canvasOverride in canvasOverrides)
        {
            canvasOverride.overrideSorting = true;
        }
        
        var lastSelected = GetLastSelected();
        SelectBoosterCard(lastSelected);
        
        if (Onboarding.IsInAcademy && selectedAbilityCard != null)
            selectedAbilityCard.BouncePlayButton();
        
        diamondOfferButton.UpdateState();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Kills the coin update tween by its string id and the grid spacing tween by target, so
        // none outlives this object.
        DOTween.Kill("update_coin_amount");
        DOTween.Kill(diamondBoostersGrid);

        ReleaseCardPrefabs();
    }

    /// <summary>
    /// Destroys every card object and clears the lookup and selection; Init calls it first so each
    /// rebuild starts empty.
    /// </summary>
    private void ReleaseCardPrefabs()
    {
        foreach (var card in boosterCards.Values)
        {
            Destroy(card.gameObject);
        }
        boosterCards.Clear();
        selectedAbilityCard = null;
    }

    /// <summary>
    /// Reads the stored expiry time for one type from a key made of a fixed prefix plus the enum
    /// name; PlayerPrefs gives 0 when the key is missing.
    /// </summary>
    public static int GetDiamondPurchaseExpiration(SpecialAbilityType boosterType)
    {
        return PlayerPrefs.GetInt("diamondBoosterAllowBuyExpiration" + boosterType);
    }
    
    /// <summary>
    /// Purchase is allowed only when the player has no charges for the type and its stored expiry
    /// is later than the estimated server time, so an unset expiry of 0 never allows it.
    /// </summary>
    public static bool IsDiamondPurchaseAllowed(SpecialAbilityType boosterType)
    {
        var userState = MainUser.Instance.GetUserState(); // can't buy if we have some charges
        
        return (!userState.abilityCharges.ContainsKey(boosterType) || userState.abilityCharges[boosterType] == 0) && 
               GetDiamondPurchaseExpiration(boosterType) > MetaGameServerManager.Instance.EstimatedServerTime;
    }

    /// <summary>
    /// Opens a purchase window from now: at server time 1000 with a configured duration of 600 the
    /// expiry becomes 1600, and buying is allowed while the server time is below 1600.
    /// </summary>
    private static void SetDiamondPurchaseExpiration(SpecialAbilityType boosterType)
    {
        int newExpiration = MetaGameServerManager.Instance.EstimatedServerTime + Configurations.general.diamondBoosterAllowPurchaseDuration;

        PlayerPrefs.SetInt("diamondBoosterAllowBuyExpiration" + boosterType, newExpiration);
    }

    public void Close()
    {
        BackClicked();
    }

    /// <summary>
    /// Shows at most one pending message per call, and only while this popup is the current place
    /// and not destroyed.
    /// </summary>
    private void CheckForServerMessages()
    {
        if (AppManager.Flow.CurrentPlace != AppPlace.PopupBoosterSelect || isDestroyed)
            return;

        var messages = MainUser.Instance.BoosterSelectPendningMessages();

        Debug.Log("check for booster select server messages " + messages.Count);

        var userState = MainUser.Instance.GetUserState();

        // Booster unlocked messages come before any other type: the first is removed locally and
        // on the server, and its popup opens.
        var boosterUnlockedMessages = messages.FindAll(m => m is PendingBoosterUnlockedMessage);
        
        if (boosterUnlockedMessages.Count > 0)
        {
            Debug.Log("got PendingBoosterUnlockedMessage");
            userState.pendingServerMessages.Remove(boosterUnlockedMessages[0]);
            var message = boosterUnlockedMessages[0] as PendingBoosterUnlockedMessage;

            MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
            
            var popup = AppManager.Flow.GoToPopup(AppPlace.PopupBoosterUnlocked).GetComponent<PopupBoosterUnlocked>();

            popup.Init(message.booster);
            
            return; //display only 1 message now.
        }

        // Otherwise only the first message is looked at, and types not handled below stay pending.
        if (messages.Count > 0)
        {
            var message = messages[0];

            // A message of exactly the base type has no popup; it is removed locally and on the
            // server, and the check runs again for the next one.
            if (message.GetType() == typeof(PendingServerMessage))
            {
                userState.pendingServerMessages.Remove(message);
                MainUser.Instance.SetUserState(userState);
                MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
                CheckForServerMessages();
                return;
            }

            // Special offers are shown here only for the mail slot and only after the purchase
            // handler is initialized.
            if (message is PendingSpecialOfferMessage && PurchaseHandler.Instance.isInitialized && ((PendingSpecialOfferMessage) message).specialOfferSlot == SpecialOfferSlot.mail)
            {
                Debug.Log("got PendingSpecialOfferMessage");

                var specialOfferMessage = message as PendingSpecialOfferMessage;
                var offerData = MainUser.Instance.GetSpecialOfferById(specialOfferMessage.specialOfferId);
                
                // An offer that cannot be found, has no products or has a different id is dropped,
                // and the next message is checked.
                if(offerData == null || offerData.products == null || offerData.offerId != specialOfferMessage.specialOfferId) // legacy. removed wrong offers for proper users.
                {
                    userState.pendingServerMessages.Remove(message);
                    MainUser.Instance.SetUserState(userState);
                    MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
                    CheckForServerMessages();
                    return;
                }
                
                bool messageHandled = false;

                if (specialOfferMessage.isDiamondOffer && AppManager.Flow.CurrentPlace == AppPlace.PopupBoosterSelect)
                {
                    var boosterType = offerData.products[0].boosterType;
                    var booster = Configurations.logic.specialAbilities.GetConfig(boosterType);

                    // The offer counts as a diamond offer only when its first product's booster
                    // has Diamond rarity.
                    if (booster.rarity == (int) RarityTier.Diamond)
                    {
                        messageHandled = true;

                        Debug.Log("PendingSpecialOfferMessage is a diamond offer");

                        // While the Diamond tier is hidden, the message is marked handled but
                        // nothing is shown, so it stays pending for a later check.
                        if (!hiddenTiers.Contains((RarityTier) booster.rarity))
                        {
                            // After the short delay the popup may no longer be current, so the
                            // place is checked again before removing the message and showing the
                            // offer.
                            DOVirtual.DelayedCall(0.05f, () =>
                            {
                                if (AppManager.Flow.CurrentPlace == AppPlace.PopupBoosterSelect)
                                {
                                    Debug.Log("going to display the diamond offer. can remove it from user state");
                                    userState.pendingServerMessages.Remove(message);
                                    MainUser.Instance.SetUserState(userState);
                                    MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);

                                    Debug.Log("display diamond offer");
                                    ShowBuyDiamondBoosterPopup(offerData);
                                }
                            });
                        }
                    }
                }

                if (!messageHandled)
                {
                    Debug.Log("PendingSpecialOfferMessage is NOT a diamond offer");

                    DOVirtual.DelayedCall(0.05f, () =>
                    {
                        if (AppManager.Flow.CurrentPlace == AppPlace.PopupBoosterSelect)
                        {
                            // The offer is removed only if PopupSpecialOffer agrees it can be
                            // shown; otherwise it stays pending.
                            if (PopupSpecialOffer.CanDisplay(offerData))
                            {
                                Debug.Log("going to display the special offer. can remove it from user state");
                                userState.pendingServerMessages.Remove(message);
                                MainUser.Instance.SetUserState(userState);
                                MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);

                                Debug.Log("display special offer");
                                var popup = AppManager.Flow.GoToPopup(AppPlace.PopupSpecialOffer).GetComponent<PopupSpecialOffer>();

                                popup.Init(offerData);
                            }
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Replaces the hidden tier list and turns off those containers; call it after Init, because
    /// Init makes new containers and sets the Diamond container's visibility again.
    /// </summary>
    public void HideTiers(List<RarityTier> tiers)
    {
        hiddenTiers = tiers;
        
        foreach (RarityTier tier in tiers)
        {
            boosterCardContainers[tier].gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// When the sale ends, the popup is rebuilt so the sale title and countdown change to the
    /// normal title.
    /// </summary>
    private void OnBoosterSaleCountdownComplete()
    {
        Init();
    }

    /// <summary>
    /// Shows the remaining seconds through Helpers.SecondsToTimerString4 after a fixed "Ends in "
    /// label.
    /// </summary>
    private void OnBoosterSaleCountdownUpdate(int timeLeft, string timeLeftText)
    {
        boosterSaleCountdownText.text = "Ends in " + Helpers.SecondsToTimerString4(timeLeft);
    }
}
