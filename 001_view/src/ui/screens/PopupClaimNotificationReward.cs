/*
 * Shows a pending server-side reward notification and lets the player claim it. Init turns on the
 * indicator that matches the prize type, fills it with the amount, card or chest art, and wires
 * the collect button. Clicking the button sends a delete request for the pending message.
 * OnServerResponse then either hands a chest to the chest-opening view or closes the popup,
 * animating coins into the top bar. For coin prizes the top bar's auto-update flags are turned off
 * on click and restored either on failure or when the first coin particle lands.
 */
using DG.Tweening;


using controls;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;

using network;

using services;

using UnityEngine;
using UnityEngine.UI;

using view.chests;
using view.effects;

namespace ui.screens
{
	public class PopupClaimNotificationReward : PopupItem
	{
		private PendingNotificationRewardMessage message;
		private Button collectButton;

		public PopupClaimNotificationReward()
		{
		}

		private void Awake()
		{
			isExitBackdrop = false;
			// Init uses this button, so Awake must have run before Init is called.
			collectButton = content.Find("CollectButton").GetComponent<Button>();
		}

		public void Init(PendingNotificationRewardMessage message)
		{
			this.message = message;

			Transform coinsIndicator = content.Find("Coins");
			Transform cardIndicator = content.Find("Card");
			Transform chestIndicator = content.Find("Chest");
			Transform spinsIndicator = content.Find("Spins");
			Transform onFireIndicator = content.Find("OnFireTime");

			// All five indicators start hidden so only the branch that matches prizeType becomes
			// visible; a prize type with no branch leaves them all hidden.
			chestIndicator.gameObject.SetActive(false);
			coinsIndicator.gameObject.SetActive(false);
			cardIndicator.gameObject.SetActive(false);
			spinsIndicator.gameObject.SetActive(false);
			onFireIndicator.gameObject.SetActive(false);

			if (message.prizeType == PrizeType.Coins)
			{
				coinsIndicator.gameObject.SetActive(true);
				coinsIndicator.GetComponentInChildren<TMPro.TMP_Text>().text = string.Format("<sprite name=coins> {0}", message.amount);
			}
			else if (message.prizeType == PrizeType.Spin)
			{
				spinsIndicator.gameObject.SetActive(true);
				spinsIndicator.GetComponentInChildren<TMPro.TMP_Text>().text = message.amount.ToString();
			}
			else if (message.prizeType == PrizeType.OnFireTime)
			{
				onFireIndicator.gameObject.SetActive(true);

				// amount is shown in hours when it divides evenly by 60 and in minutes otherwise:
				// 120 gives "2 hours ON FIRE", 60 gives "1 hour ON FIRE", 90 gives "90 minutes ON
				// FIRE".
				if (message.amount % 60 == 0)
				{
					onFireIndicator.GetComponentInChildren<TMPro.TMP_Text>().text = string.Format("{0} hour{1} ON FIRE", message.amount / 60, (message.amount > 60 ? "s" : string.Empty));
				}
				else
				{
					onFireIndicator.GetComponentInChildren<TMPro.TMP_Text>().text = string.Format("{0} minute{1} ON FIRE", message.amount, (message.amount > 1 ? "s" : string.Empty));
				}
			}
			else if (message.prizeType == PrizeType.Ability || message.prizeType == PrizeType.TournamentTicket)
			{
				cardIndicator.gameObject.SetActive(true);

				// Both card kinds add a component to a fresh ItemCard prefab, then are reparented
				// under the Card indicator at zero offset and unit scale.
				ItemCard card = null;

				if (message.prizeType == PrizeType.TournamentTicket)
				{
					var ticketCard = utils.PrefabManager.GetPrefab(utils.PrefabTypes.UI.ItemCard).AddComponent<TournamentTicketCard>();
					ticketCard.Init(message.ticketType);
					ticketCard.Show(false, true, message.amount);
					card = ticketCard;
				}
				else if (message.prizeType == PrizeType.Ability)
				{
					AbilityCard abilityCard = utils.PrefabManager.GetPrefab(utils.PrefabTypes.UI.ItemCard).AddComponent<AbilityCard>();
					abilityCard.Init(message.boosterType, null);
					abilityCard.Show(false, true, message.amount);
					card = abilityCard;
				}

				card.transform.SetParent(cardIndicator);
				card.transform.localPosition = Vector3.zero;
				card.transform.localScale = new Vector3(1, 1, 1);
			}
			else if (message.prizeType == PrizeType.Chest)
			{
				// Chests switch on the Card indicator as well as the Chest indicator, with the
				// icon prefab scaled 1.6 times inside the latter.
				cardIndicator.gameObject.SetActive(true);
				chestIndicator.gameObject.SetActive(true);

				ChestImageIcons chestIcons = utils.PrefabManager.InstantiatePrefab<ChestImageIcons>(utils.PrefabTypes.Chest.ChestImageIcons);
				chestIcons.transform.SetParent(chestIndicator);
				chestIcons.transform.localScale = Vector3.one * 1.6f;
				chestIcons.transform.localPosition = new Vector3(0, 0, 0);

				chestIcons.DisplayChest(message.chestTier);
			}

			collectButton.onClick.AddListener(OnCollectClicked);

			if (message.messageText != null)
			{
				content.Find("Title").GetComponent<TMPro.TMP_Text>().text = message.messageText;
			}

			// Refund notifications report an event when shown, and if their claim fails they close
			// the popup instead of staying open.
			if (message.source == "auto_refund")
			{
				MetaGameServerManager.Instance.ReportEvent("show_booster_refund_popup", null);
			}
		}

		private void OnCollectClicked()
		{
			// Stops the top bar from refreshing coins on its own, so the new total appears only
			// once the coin particles arrive.
			if (message.prizeType == PrizeType.Coins && message.amount > 0)
			{
				AppManager.Flow.topBar.AutoUpdateCoins = false;
				AppManager.Flow.topBar.ignoreEnableAutoUpdate = true;
			}

			// Stays disabled until the server answers so no second delete request goes out;
			// OnServerResponse re-enables it whatever the outcome.
			collectButton.interactable = false;
			MetaGameServerManager.Instance.DeletePendingServerMessage(message.id, OnServerResponse);
		}

		private void OnServerResponse(MetaGameNetworkResponse response)
		{
			collectButton.interactable = true;

			if (!response.isSuccessful)
			{
				// No particle callback runs on failure, so the top bar flags are restored here at
				// once.
				AppManager.Flow.topBar.AutoUpdateCoins = true;
				AppManager.Flow.topBar.ignoreEnableAutoUpdate = false;
			}

			if (response.isSuccessful)
			{
				if (message.prizeType == PrizeType.Chest)
				{
					// Chest claims go to the chest-opening view, and this path does not call
					// BackClicked.
					ChestOpenView.ClaimChest(null, message.chestTier);
				}
				else
				{
					if (message.prizeType == PrizeType.Coins && message.amount > 0)
					{
						// Ten coin particles fly from the collect button to the top bar coin icon
						// over 1.2 to 1.4 seconds; the first arrival restores the top bar flags
						// and forces a refresh.
						EmitterParams emitterParams = new EmitterParams()
						{
							minDuration = 1.2f,
							maxDuration = 1.4f,
							amount = 10,
							spread = 1.4f,
							firstParticleReachedTarget = () =>
							{
								AppManager.Flow.topBar.AutoUpdateCoins = true;
								AppManager.Flow.topBar.ignoreEnableAutoUpdate = false;
								AppManager.Flow.topBar.UpdateInfo(true);
							}
						};

						OnScreenEffects.EmitParticlesCluster(utils.PrefabTypes.Effects.CoinParticle, content.Find("CollectButton").position, AppManager.Flow.topBar.GetCoinIconTransform().position, emitterParams);
					}

					BackClicked();
				}
			}
			else if (message.source == "auto_refund")
			{
				BackClicked();
			}
		}
	}
}
