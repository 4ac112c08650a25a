using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using utils;

namespace view.chests
{
	public class ChestOpeningSequence : MonoBehaviour
	{
		private const float FADE_DURATION = 0.3f;

		private List<CardSlot> slots;
		private readonly List<ChestCard> cards = new List<ChestCard>();
		private Chest chest;
		private ChestModel chestModel;
		private CardSlot coinCardSlot;

		private void Awake()
		{
			slots = GetComponentsInChildren<CardSlot>(true).OrderBy(slot => slot.slotIndex).ToList();
		}

		// Brings in the chest of the claimed tier.
		public Sequence Init(ChestModel chestData)
		{
			chestModel = chestData;
			coinCardSlot = null;
			chest = PrefabManager.InstantiatePrefab<Chest>((PrefabTypes.Chest)Enum.Parse(typeof(PrefabTypes.Chest), chestData.type + "Chest"));
			chest.transform.SetParent(transform, false);
			chest.InitOpen(chestData.type);
			return chest.Enter();
		}

		public void PlayRandom()
		{
			chest.random = true;
		}

		// The chest ends its current idle animation, then calls onStopped.
		public void StopRandom(Action onStopped)
		{
			chest.quitRandomCallBack = onStopped;
			chest.random = false;
		}

		// Opens the chest and deals its prizes into the card slots, face up.
		public Sequence Play()
		{
			Sequence sequence = chest.Open();
			for (int i = 0; i < chestModel.prizes.Count && i < slots.Count; i++)
			{
				PrizeData prize = chestModel.prizes[i];
				CardSlot slot = slots[i];
				var card = (Instantiate(Resources.Load("Prefabs/chests/ChestCard")) as GameObject).GetComponent<ChestCard>();
				card.transform.SetParent(slot.transform, false);
				card.transform.position = chest.transform.position;
				card.Init(ToCardInfo(prize));
				card.SetSortingOrder(20 + 10 * i);
				cards.Add(card);
				if (prize.prizeType == PrizeType.Currency)
				{
					coinCardSlot = slot;
				}
				sequence.Insert(sequence.Duration() * 0.5f + i * 0.2f, card.Reveal(slot, i));
			}
			return sequence;
		}

		public CardSlot GetCoinCardSlot()
		{
			return coinCardSlot;
		}

		public void FadeIn()
		{
			Fade(1f);
		}

		public void FadeOut()
		{
			Fade(0f);
		}

		private void Fade(float alpha)
		{
			foreach (var spriteRenderer in GetComponentsInChildren<SpriteRenderer>(true))
			{
				spriteRenderer.DOFade(alpha, FADE_DURATION);
			}
		}

		private static CardInfo ToCardInfo(PrizeData prize)
		{
			var cardInfo = new CardInfo(prize) { cardAmount = 1 };
			if (prize.prizeType == PrizeType.Booster)
			{
				var ability = controls.Configurations.logic.specialAbilities.GetConfig(prize.boosterType);
				cardInfo.abilityName = ability.title;
				cardInfo.description = ability.description;
				cardInfo.rarity = ability.rarity;
			}
			return cardInfo;
		}
	}
}
