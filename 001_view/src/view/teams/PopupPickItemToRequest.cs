/*
 * Lets a team member pick one item to request from the team. When the popup enters, Init builds
 * one card per requestable item from the user's team entry into slots ordered by slot index, then
 * destroys the unused slots. When the fade-in ends, the entered callback runs Play, which reveals
 * the cards one after another. Clicking a card locks every card button, maps the card to a prize
 * type and id, closes the popup, invokes onRequested and sends the team request. Play reads the
 * cards that Init placed into the dictionary, so Init must run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;
using network;
using services;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace view.teams
{
    public class PopupPickItemToRequest : PopupItem
    {
        /// <summary>
        /// Invoked after the popup is closed by a card click and before the server request is sent.
        /// </summary>
        public Action onRequested;

        private CanvasGroup mainCanvasGroup;

        /// <summary>
        /// Seconds between the starts of consecutive card reveals in Play.
        /// </summary>
        public float cardTypeRevealDuration = 0.75f;

        /// <summary>
        /// Sorted by slotIndex in Awake and trimmed by Init to the number of items, so later loops
        /// see only filled slots.
        /// </summary>
        private List<CardSlot> slots = new List<CardSlot>();
        /// <summary>
        /// Both dictionaries are keyed by the slots that Init filled.
        /// </summary>
        private Dictionary<CardSlot, CardInfo> slotInfo = new Dictionary<CardSlot, CardInfo>();
        private Dictionary<CardSlot, ChestCard> cards = new Dictionary<CardSlot, ChestCard>();

        private void Awake()
        {
            mainCanvasGroup = GetComponent<CanvasGroup>();

            slots.AddRange(GetComponentsInChildren<CardSlot>());
            // Sorting makes item index i land in the slot with the i-th smallest slotIndex, rather
            // than following hierarchy order.
            slots = slots.OrderBy(slot => slot.slotIndex).ToList();

            // Play starts only after the entry fade finishes, through the callback that Enter
            // inserts at the end of its sequence.
            entered = () => {
                Play();
            };
        }

        public override Tween Enter()
        {
            Init();
            InitEnter();

            backdrop.DOFade(0.92f, 0.3f);

            mainCanvasGroup.alpha = 0;

            var sequence = DOTween.Sequence().SetTarget(this);
            sequence.Insert(0, mainCanvasGroup.DOFade(1, 0.2f));
            // The duration is 0.2 at this point, so the callback fires exactly when the canvas
            // fade completes.
            sequence.InsertCallback(sequence.Duration(), () => {
                entered?.Invoke();
            });

            return sequence;
        }

        public override Tween Exit()
        {
            var sequence = (Sequence)base.Exit();

            foreach (var slot in slots)
            {
                // Every slot is hidden at time 0 of the base exit tween rather than being animated
                // out.
                sequence.InsertCallback(0, () =>
                {
                    slot.gameObject.SetActive(false);
                });
            }

            return sequence;
        }

        private void Init()
        {
            var userData = controls.MainUser.Instance.GetUserState();

            // Without a team entry, the method returns before any cards are built or any slots are
            // removed.
            if(userData.teamEntry == null)
            {
                return;
            }

            // take the items the team member can request
            var prizeData = userData.teamEntry.itemsToRequest;

            var cardsInfo = new List<CardInfo>();
            foreach(var prize in prizeData)
            {
                cardsInfo.Add(new CardInfo(prize));
            }

            // fill a slot for each card, showing a blue card back
            int cardIndex = 0;
            foreach (var info in cardsInfo)
            {
                // Slots are indexed directly, so each item needs a slot at its own index.
                var cardSlot = slots[cardIndex];
                slotInfo[cardSlot] = info;

                var card = (Instantiate(Resources.Load("Prefabs/chests/ChestCard")) as GameObject).GetComponent<ChestCard>();
                card.transform.parent = cardSlot.transform;
                card.transform.localPosition = Vector3.zero;
                cards[cardSlot] = card;

                info.backCardColor = CardColor.Blue;
                card.Init(info);
                // Card orders are 20, 30 and 40 for indexes 0, 1 and 2, so later cards draw above
                // earlier ones and all of them draw above the slot's order of 10.
                card.SetSortingOrder(20 + (10 * cardIndex), "Popups");
                cardSlot.GetComponent<Renderer>().sortingLayerName = "Popups";
                cardSlot.GetComponent<Renderer>().sortingOrder = 10;

                // The lambda captures this iteration's info, so each button requests its own item.
                cardSlot.GetComponentInChildren<Button>().onClick.AddListener(() => {
                    OnCardClick(info);
                });

                ++cardIndex;
            }

            // delete the rest of the slots
            for (var i = slots.Count - 1; i >= cardsInfo.Count; i--)
            {
                var slotToRemove = slots[i];
                slots.Remove(slotToRemove);
                DestroyImmediate(slotToRemove.gameObject);
            }
        }
        public Sequence Play()
        {
            var sequence = DOTween.Sequence().SetId("PickItemToRequestRevealSequence");
            var cumulativeDelay = 0f;

            // Card i starts its reveal at 0.75 × i seconds with the default step, so three cards
            // start at 0, 0.75 and 1.5.
            for(var i = 0; i < slots.Count; i++)
            {
                var slot = slots[i];
                var card = cards[slot];

                sequence.Insert(cumulativeDelay, card.Reveal(slot, 0, true, true));

                if (card.info.prizeType == PrizeType.SkinPart)
                {
                    var userData = controls.MainUser.Instance.GetUserState();
                    // Defaults to 1 owned part when the user's parts dictionary has no entry for
                    // this skin.
                    var skinOwnedParts = 1;
                    if(userData.skinParts.ContainsKey(card.info.skinType))
                    {
                        skinOwnedParts = userData.skinParts[card.info.skinType];
                    }

                    var maxSkinParts = controls.Configurations.GetPlayerSkin(card.info.skinType).partsAmount;

                    slot.cardText.text = $"You have\n{skinOwnedParts}/{maxSkinParts} parts";
                    var endScale = slot.cardText.transform.localScale;
                    // The text is shrunk to zero now and scales back to its original size over 0.4
                    // seconds, starting together with the card's reveal.
                    slot.cardText.transform.localScale = Vector3.zero;
                    sequence.Insert(cumulativeDelay, slot.cardText.transform.DOScale(endScale, 0.4f).SetEase(Ease.OutBack));
                }

                cumulativeDelay += cardTypeRevealDuration;
            }

            return sequence;
        }

        private void SetAllBtnsInteractable(bool value)
        {
            foreach (var cardSlot in slots)
            {
                cardSlot.GetComponentInChildren<Button>().interactable = value;
            }
        }
        
        private void OnCardClick(CardInfo cardInfo)
        {
            SetAllBtnsInteractable(false);
            PrizeType prizeType;
            string prizeId;
            // An ability takes precedence over a skin, and any other card is sent as trophies
            // identified by its card colour.
            if (cardInfo.abilityType != SpecialAbilityType.None)
            {
                prizeType = PrizeType.SpecialAbility;
                prizeId = cardInfo.abilityType.ToString();
            }
            else if(!string.IsNullOrEmpty(cardInfo.skinType))
            {
                prizeType = PrizeType.SkinPart;
                prizeId = cardInfo.skinType;
            }
            else
            {
                prizeType = PrizeType.Trophies;
                prizeId = cardInfo.cardColor.ToString();
            }


            // The popup is closed before the callback runs and before the request is sent.
            BackClicked();

            onRequested?.Invoke();
            MetaGameServerManager.Instance.TeamRequest(prizeType, prizeId);
        }
    }
}
