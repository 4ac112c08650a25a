/*
 * Runs a card-pick raffle popup. Init stores the options and reshuffle limits, then Shuffle
 * destroys any old cards and DrawCards deals the options in random order into slots sorted by
 * slotIndex. A click goes through OnCardClick, which may swap card contents by weighted odds, and
 * then StartRevealingSequence, which flips the card, records the pick through SelectCard and
 * enables Claim. The picked hash and the reshuffle count are kept in PlayerPrefs under keys ending
 * in the given suffix, so reopening restores the chosen card and the reshuffles used. A rewarded
 * video either redraws everything or, in multi-select mode, lets another card be revealed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using controls;
using DG.Tweening;
using Match3Engine.Data;
using ui;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using Match3Engine.Models;
using services;

public class PopupCardRaffle : PopupItem
{
	public Action<CardInfo> onClaim;

	private CanvasGroup mainCanvasGroup;
	public Button claimButton;
	private RewardedVideoButton reshuffleButton;

	private string pickedCardInfoHash;
	private CardInfo pickedCardInfo;

	/// <summary>
	/// Count of reshuffles or extra picks used, read from and written back to PlayerPrefs; Claim
	/// raises it to the cap.
	/// </summary>
	private int resufflesMade;
	private int resufflesCap;
	/// <summary>
	/// One cumulative-probability list per reshuffle count, indexed in the order of options as
	/// passed to Init.
	/// </summary>
	private List<List<float>> itemsCumFreqByReshuffles;
	private List<CardInfo> options;

	private bool multiSelect;

	private List<CardSlot> slots = new List<CardSlot>();
	private Dictionary<CardSlot, CardInfo> slotInfo = new Dictionary<CardSlot, CardInfo>();
	private Dictionary<CardSlot, ChestCard> cards = new Dictionary<CardSlot, ChestCard>();
	/// <summary>
	/// Slots whose card has been revealed; in multi-select mode only these can be re-selected.
	/// </summary>
	private List<CardSlot> revealedSlots = new List<CardSlot>();

    private string playerPrefsSuffix = string.Empty;

	private TMPro.TMP_Text title;

	private void Awake()
	{
        this.appPlace = AppPlace.PopupCardRaffle;

		mainCanvasGroup = GetComponent<CanvasGroup>();

		slots.AddRange(GetComponentsInChildren<CardSlot>());
		// Sorting makes list positions follow slotIndex, which DrawCards relies on when it picks
		// slots by offset.
		slots = slots.OrderBy(slot => slot.slotIndex).ToList();

		claimButton = content.Find("ClaimButton").GetComponent<Button>();
		reshuffleButton = content.Find("ReshuffleButton").GetComponent<RewardedVideoButton>();

		title = content.Find("Title").GetComponent<TMPro.TMP_Text>();

		claimButton.onClick.AddListener(Claim);
		claimButton.interactable = false;

		// Only a successful video acts: the button is disabled and stops checking availability
		// until StartRevealingSequence calls RecheckState again.
		reshuffleButton.Callback = (success) =>
		{
			if (success)
			{
				reshuffleButton.shouldCheckAvailability = false;
				reshuffleButton.GetComponent<Button>().interactable = false;
				if (multiSelect)
				{
					PickAnother();
				}
				else
				{
					Reshuffle();
				}
			}
		};

		reshuffleButton.OnVideoAvailable += SetRVButtonText;

        buttonBack.gameObject.SetActive(false);
        buttonBack.onClick.AddListener(this.BackClicked);
	}

    public override Tween Enter()
    {
		mainCanvasGroup.alpha = 0;
		Sequence seq = DOTween.Sequence().SetTarget(this);
		seq.Insert(0, mainCanvasGroup.DOFade(1, 0.2f));
		seq.InsertCallback(seq.Duration(), () => { if (this.entered != null) this.entered(); });
        return seq;
    }

    public override Tween Exit()
    {
		// Clearing the flag lets the BackClicked that the base exit schedules raise OnBackClicked
		// again.
		hasBackCLicked = false;
		Sequence seq = (Sequence)base.Exit();
		foreach (var slot in slots)
        {
			// Each slot is hidden at the very start of the exit tween.
			seq.InsertCallback(0, () =>
			{
				slot.gameObject.SetActive(false);
			});
        }
        return seq;
    }

	private void OnDestroy()
	{
		this.isDestroyed = true;
		reshuffleButton.OnVideoAvailable -= SetRVButtonText;
	}

	/// <summary>
	/// revealOffset advances for every slot, including the excluded and empty ones, so the stagger
	/// follows slot position; with slots 3, 4 and 5 filled and 4 excluded, slots 3 and 5 start at
	/// 0.15s and 0.25s.
	/// </summary>
	public Sequence RevealAll(CardSlot excludeSlot)
	{
		Debug.Log("Reveal all card");
		Sequence seq = DOTween.Sequence();
		int revealOffset = 0;

		foreach (var slot in slots)
		{
			if (slot != excludeSlot && cards.ContainsKey(slot))
			{
				seq.Insert(revealOffset * 0.05f, slot.transform.DOScale(90, 0.2f));
				seq.Insert(revealOffset * 0.05f, Reveal(slot));
			}
			++revealOffset;
		}
		return seq;
	}

	public Sequence Reveal(CardSlot cardSlot)
	{
		revealedSlots.Add(cardSlot);

		Sequence seq = DOTween.Sequence();
		var card = cards[cardSlot];
		seq.Insert(0, card.Reveal(cardSlot, 0, true, true));
		
		return seq;
	}

	/// <summary>
	/// Timeline: flip at 0s, scale up at 0.2s, other cards revealed at 1.2s for a manual single
	/// pick, then hover and Claim enabled at 2s. SelectCard runs at once rather than on the
	/// timeline, so the pick is stored before the animation ends.
	/// </summary>
	public Sequence StartRevealingSequence(CardSlot cardSlot, bool autoSelected = false)
	{
        claimButton.interactable = false;

		Sequence s = DOTween.Sequence();
		s.Insert(0, Reveal(cardSlot));
		s.Insert(0.2f, cardSlot.transform.DOScale(110f, 0.2f));
		if (!autoSelected && !multiSelect)
		{
			s.Insert(1.2f, RevealAll(cardSlot));
		}
		s.InsertCallback(2f, () => cards[cardSlot].Hover());
		s.InsertCallback(2f, () =>
		{
            claimButton.interactable = true;
			if (multiSelect)
			{
				title.text = "Pick a card";
				SetClaimBtnPosition(cardSlot);
				SetRevealedBtnsInteractable(true);
				// Another reveal is offered only while unrevealed cards and reshuffles remain.
				if (revealedSlots.Count < options.Count && resufflesMade < resufflesCap)
				{
					reshuffleButton.RecheckState();
				}
			}
			else
			{
				if (resufflesMade < resufflesCap)
				{
					reshuffleButton.RecheckState();
				}
			}
		});

		SelectCard(cardSlot);

		ChestCard card = cards[cardSlot];
		// The sound follows the card colour: gold and diamond share one, calc and silver another,
		// and every other colour plays the coin sound.
		if (card.info.cardColor == CardColor.Gold || card.info.cardColor == CardColor.Diamond)
		{
			SoundsManager.PlaySound(SFX.SFX_LID_FLYING_OFF_GOLD);
		}
		else if (card.info.cardColor == CardColor.Calc || card.info.cardColor == CardColor.Silver)
		{
			SoundsManager.PlaySound(SFX.SFX_LID_FLYING_OFF_BRONZE);
		}
        else
        {
			SoundsManager.PlaySound(SFX.SFX_COINS_AND_STARS_FLYING_TO_CHEST);
        }

		return s;
	}

	public void Init(List<CardInfo> options, int resufflesCap, string playerPrefsSuffix, List<List<float>> itemsCumFreqByReshuffles = null, bool multiSelect = false)
	{
		Debug.Log("Init Card Raffle");

		this.options = options;

		// With this option on, a visible ability that the user has no charges for sets the cap to
		// zero, which hides the reshuffle button below.
		if (Configurations.general.noReshuffleUntilAllBoostersUnlocked)
		{
			var userState = MainUser.Instance.GetUserState();
			var visibleUnlockees = Configurations.logic.specialAbilities.abilities
				.Where(ability => ability.IsUsed && !ability.isSuspended && (ability.rarity == unlockRarityType.anyone || ability.rarity == unlockRarityType.top)).ToList();
			if (visibleUnlockees.Any(a => !userState.abilityCharges.ContainsKey(a.ToType())))
			{
				resufflesCap = 0;
			}
		}

		this.resufflesCap = resufflesCap;

        this.playerPrefsSuffix = playerPrefsSuffix;

		this.itemsCumFreqByReshuffles = itemsCumFreqByReshuffles;
		this.multiSelect = multiSelect;

		// Reshuffles used in earlier openings with the same suffix count against the cap.
		resufflesMade = PlayerPrefs.GetInt(ReshufflesMadeKey(), 0);

		if (resufflesMade < resufflesCap)
		{
			reshuffleButton.gameObject.SetActive(true);
			reshuffleButton.Init(VideoRewardType.ReshuffleBoosters, Vector3.zero);
			reshuffleButton.RecheckState();
		}
		else
		{
			reshuffleButton.gameObject.SetActive(false);
			// With no reshuffle button, the claim button is centred horizontally.
			claimButton.transform.localPosition = new Vector3(0f, claimButton.transform.localPosition.y, claimButton.transform.localPosition.z);
		}

		// A stored hash makes DrawCards auto-select the matching card instead of waiting for a
		// click.
		if (PlayerPrefs.HasKey(ChosenKey()))
		{
			pickedCardInfoHash = PlayerPrefs.GetString(ChosenKey());
		}

		if (multiSelect)
		{
			claimButton.gameObject.SetActive(false);
			reshuffleButton.transform.localPosition = new Vector3(0f, reshuffleButton.transform.localPosition.y, reshuffleButton.transform.localPosition.z);
			reshuffleButton.transform.Find("TextTop").GetComponentInChildren<TMPro.TMP_Text>().text = "Reveal Another";
		}

		if (options.Count == 1)
		{
			title.gameObject.SetActive(false);
		}

		Shuffle();
	}

	public void Close()
	{
		BackClicked();
	}

	/// <summary>
	/// Cards start at slot 3 for three options, slot 4 for one option, and slot 0 otherwise. Sort
	/// order grows by 10 per slot so that cards further along draw on top.
	/// </summary>
	private void DrawCards(List<CardInfo> options)
	{
		Debug.Log("Drawing cards");
		claimButton.interactable = false;
		reshuffleButton.GetComponent<Button>().interactable = false;

		SetAllBtnsInteractable(false);

		int offset = 0;
		if (options.Count == 3) offset = 3;

        if(options.Count == 1)
        {
            offset = 4;
        }

		bool cardSelected = false;

		Sequence seq = DOTween.Sequence();
		foreach (var option in options)
		{
			CardSlot currSlot = slots[offset];

			slotInfo[currSlot] = option;

			var newCard = (Instantiate(Resources.Load("Prefabs/chests/ChestCard")) as GameObject).GetComponent<ChestCard>();
			newCard.transform.parent = currSlot.transform;
			cards[currSlot] = newCard;

			newCard.Init(option);

			// A fresh draw flies each card in from below, staggered by MINIMUM_ACTION_DURATION per
			// offset; a restored pick places the cards directly at 0.9 scale.
			if (string.IsNullOrEmpty(pickedCardInfoHash))
			{
				newCard.transform.position = new Vector3(0f, -12f, 0f);
				seq.Insert(offset * MINIMUM_ACTION_DURATION, newCard.Reveal(currSlot, offset, false, false));
				seq.InsertCallback(offset * MINIMUM_ACTION_DURATION, () => { SoundsManager.PlaySound(SFX.SFX_CARD_FLYING_OUT_BRONZE); });
			}
			else
			{
				newCard.transform.localPosition = Vector3.zero;
				newCard.transform.localScale = Vector3.one * 0.9f;
			}

			newCard.SetSortingOrder(20 + 10 * offset, "Popups");

			// Old listeners are removed because slots are reused on every shuffle.
			currSlot.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
			currSlot.GetComponentInChildren<Button>().onClick.AddListener(() => OnCardClick(currSlot));

			// Only the first card matching the stored hash, or the single option, is
			// auto-selected.
			if (!cardSelected)
			{
				if (option.Hash() == pickedCardInfoHash || options.Count == 1)
				{
					cardSelected = true;
					StartRevealingSequence(currSlot, true);
				}
			}

			offset += 1;
		}

		// Slot buttons come back only after the deal animation, and only when nothing was
		// auto-selected.
		if (!cardSelected)
		{
			seq.AppendCallback(() => { SetAllBtnsInteractable(true); });
		}
	}

	private void SetAllBtnsInteractable(bool value)
	{
		foreach (var slot in slots)
		{
			slot.GetComponentInChildren<Button>().interactable = value;
		}
	}

	private void SetRevealedBtnsInteractable(bool value)
	{
		foreach (var slot in revealedSlots)
		{
			slot.GetComponentInChildren<Button>().interactable = value;
		}
	}

	private void OnCardClick(CardSlot cardSlot, bool autoSelected = false)
	{
		Debug.Log("OnCardClicked");

		// Re-selecting an already revealed card in multi-select mode only moves the selection and
		// the claim button; no new reveal or weighting happens.
		if (multiSelect && revealedSlots.Contains(cardSlot)) // Select another slot
		{
			SetRevealedBtnsInteractable(false);
			SelectCard(cardSlot);
			claimButton.gameObject.SetActive(false);

			cardSlot.transform.DOScale(110f, 0.2f).OnComplete(() =>
			{
				SetClaimBtnPosition(cardSlot);
				SetRevealedBtnsInteractable(true);
				cards[cardSlot].Hover();
			});
		}
		else
		{
			SetAllBtnsInteractable(false);
			// Weighting applies only while nothing is picked, so it runs on the first pick after
			// each draw. The list used follows resufflesMade, falling back to the last list once
			// the count passes the end.
			if (this.itemsCumFreqByReshuffles != null && this.itemsCumFreqByReshuffles.Count > 0 && pickedCardInfo == null)
			{
				var cumFreq = this.itemsCumFreqByReshuffles.Count > resufflesMade ? this.itemsCumFreqByReshuffles[resufflesMade] : this.itemsCumFreqByReshuffles.Last();
				var rand = UnityEngine.Random.value;
				var targetInfo = options[UnityEngine.Random.Range(0, options.Count - 1)];
				// The first index whose cumulative value is at least rand wins; with [0.5, 0.8,
				// 1.0] and rand 0.65 the result is options[1]. An index past the option count maps
				// to the last option.
				for (int i = 0; i < cumFreq.Count; i++)
				{
					if (rand <= cumFreq[i])
					{
						targetInfo = options.Count > i ? options[i] : options.Last();
						break;
					}
				}
				// If a different card holds the target, the two cards exchange their info, so the
				// clicked slot shows the target. Both cards are re-seated and re-sorted, and
				// slotInfo is updated to match.
				if (this.cards[cardSlot].info.Hash() != targetInfo.Hash())
				{
					var targetSlot = cardSlot;
					foreach (var card in cards)
					{
						if (card.Value.info.Hash() == targetInfo.Hash())
						{
							targetSlot = card.Key;
							break;
						}
					}
					var originalCardData = this.cards[cardSlot].info;
					this.cards[cardSlot].Init(this.cards[targetSlot].info);
					this.cards[targetSlot].Init(originalCardData);
					this.cards[cardSlot].transform.localPosition = Vector3.zero;
					this.cards[cardSlot].transform.localScale = Vector3.one * 0.9f;
					this.cards[targetSlot].transform.localPosition = Vector3.zero;
					this.cards[targetSlot].transform.localScale = Vector3.one * 0.9f;
					slotInfo[cardSlot] = cards[cardSlot].info;
					slotInfo[targetSlot] = cards[targetSlot].info;
					this.cards[cardSlot].SetSortingOrder(20 + 10 * cardSlot.slotIndex, "Popups");
					this.cards[targetSlot].SetSortingOrder(20 + 10 * targetSlot.slotIndex, "Popups");
				}
			}
			StartRevealingSequence(cardSlot, autoSelected);
		}
	}

	private void Claim()
	{
		Debug.Log("Claiming booster");
		claimButton.interactable = false;
		reshuffleButton.GetComponent<Button>().interactable = false;
		// Using up all reshuffles blocks any further reshuffle after a claim, including in later
		// openings under the same suffix.
		resufflesMade = resufflesCap;

        PlayerPrefs.SetInt(ReshufflesMadeKey(), resufflesMade);

		if (onClaim != null)
		{
			onClaim(pickedCardInfo);

            // If the popup still exists ten seconds after the claim, the back button is shown and
            // Claim is enabled again.
            DOVirtual.DelayedCall(10f, () =>
            {
                if (this.isDestroyed) return;
                Debug.Log("Auto closing popup due to time out");
                buttonBack.gameObject.SetActive(true);
                this.claimButton.interactable = true;
            });
        }
    }

    private void Shuffle()
	{
		foreach (var card in cards.Values)
		{
			Destroy(card.gameObject);
		}

		Debug.Log("Shuffle Cards");
		slotInfo.Clear();
		cards.Clear();
        this.SetAllBtnsInteractable(true);
		DrawCards(options.OrderBy(x => UnityEngine.Random.value).ToList());
		SetRVButtonText();

		foreach (var slot in slots)
		{
			slot.transform.localScale = Vector3.one * 100;
		}
	}

	private void Reshuffle()
	{   
		Debug.Log("Reshuffle Cards");

		// The new count is saved before the redraw, so it also selects the next weighting list in
		// OnCardClick.
		resufflesMade++;

        PlayerPrefs.SetInt(ReshufflesMadeKey(), resufflesMade);

        // Clearing the pick and its stored hash makes the redraw deal fresh cards and re-enables
        // weighting.
        pickedCardInfo = null;
        pickedCardInfoHash = null;
        PlayerPrefs.DeleteKey(ChosenKey());

        this.Shuffle();
    }

	private void SelectCard(CardSlot slot)
	{
		var card = cards[slot];
		pickedCardInfo = card.info;
		pickedCardInfoHash = pickedCardInfo.Hash();
        PlayerPrefs.SetString(ChosenKey(), pickedCardInfoHash);
		DeselectAll(slot);
	}

	/// <summary>
	/// Each other slot is scaled back to 100, stops hovering and has its running tweens killed. The
	/// claim button is moved back to the slots' common parent, keeping its world position.
	/// </summary>
	private void DeselectAll(CardSlot exceptSlot = null)
	{
		foreach (var slot in slots)
		{
			if (slot != exceptSlot)
			{
				claimButton.transform.SetParent(slot.transform.parent, true);
				slot.transform.DOKill();
				slot.transform.DOScale(100f, 0.2f);

				if (cards.ContainsKey(slot))
					cards[slot].StopHovering();
			}
		}
	}

	private void SetClaimBtnPosition(CardSlot slot)
	{
		claimButton.transform.SetParent(slot.transform, true);
		// The claim button sits just below the selected card, in that slot's local space.
		claimButton.transform.localPosition = new Vector3(0f, -1.65f, 0f);
		claimButton.gameObject.SetActive(true);
	}

	private void PickAnother()
	{
		Debug.Log("PickAnother Card");

		claimButton.gameObject.SetActive(false);

		resufflesMade++;
		PlayerPrefs.SetInt(ReshufflesMadeKey(), resufflesMade);

		title.text = "Pick a card to reveal";
		// Six yoyo loops pulse the title three times to prompt for the next pick.
		title.transform.DOScale(Vector3.one * 1.5f, 0.3f).SetLoops(6, LoopType.Yoyo);

		// Unrevealed cards become clickable while revealed ones stay locked until the next reveal
		// finishes.
		DeselectAll();
		SetAllBtnsInteractable(true);
		SetRevealedBtnsInteractable(false);
	}

	private void SetRVButtonText()
	{
        // The count is hidden in multi-select mode or when the cap is above 10; otherwise a cap of
        // 3 with 1 used shows "2 left", and it never goes below 0.
        reshuffleButton.transform.Find("TextReward").GetComponentInChildren<TMPro.TMP_Text>().text = resufflesCap > 10 || multiSelect ? string.Empty : $"{Math.Max(resufflesCap - resufflesMade, 0)} left";
    }

    private string ChosenKey()
    {
        return "PopupCardRaffleChosed_"+this.playerPrefsSuffix;
    }


    private string ReshufflesMadeKey()
    {
        return "PopupCardRaffleReshufflesMade_" + this.playerPrefsSuffix;
    }
}
