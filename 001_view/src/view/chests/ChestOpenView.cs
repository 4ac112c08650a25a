/*
 * Runs the chest-opening popup. A static entry point opens the popup, asks the server to claim a
 * chest, and hands a valid chest model to the view, which plays the opening animation and waits
 * for taps. A queue of tiers lets several chests be claimed in turn, each one started from the
 * previous popup's onComplete. Static fields hold the last server response, the last chest id and
 * whether the current popup has finished, so a new claim is refused while one is still open.
 * Reclaims are counted per chest id in PlayerPrefs, and a watched rewarded video closes the popup
 * and claims the same chest again with the reclaim flag.
 */
using controls;

using DG.Tweening;

using Fabric;

using Match3Engine.Data;
using Match3Engine.Models;

using network;

using Newtonsoft.Json;

using services;

using System;
using System.Collections.Generic;
using System.Linq;

using TMPro;

using ui;
using ui.screens;

using UnityEngine;
using UnityEngine.UI;

using utils;

using Configurations = controls.Configurations;
using Random = UnityEngine.Random;

namespace view.chests
{
	public class ChestOpenView : PopupItem
	{
		[NonSerialized]
		public static string lastChestResponse = string.Empty;
		/// <summary>
		/// Set by ClaimChest on every claim, so claims started from the tier queue leave it null.
		/// </summary>
		[NonSerialized]
		public static string lastChestId = string.Empty;

		private ChestOpeningSequence openingSequence;

		private Button openButton;
		private Button exitButton;
		private Button collectButton;

		private RewardedVideoButton reclaimButton;
		/// <summary>
		/// Read from PlayerPrefs in Show and compared with
		/// Configurations.general.maxChestReshuffles to decide whether the reclaim button appears.
		/// </summary>
		private int recalimsMade;

		private TextMeshProUGUI tip;

		/// <summary>
		/// Reset to 20 on the open tap, then replaced by the real length of the opening sequence
		/// once StopRandom calls back.
		/// </summary>
		public float expectedOpenDuration = 20;

		private ChestModel chestData;

		public Action onComplete;

		public float chestOpenTime = 0;

		/// <summary>
		/// Set true in Exit and false when a new claim starts, so ClaimChest refuses a claim only
		/// while a popup is still running.
		/// </summary>
		public static bool chestOpenComplete = false;

		private static Queue<ChestTier> pendingChests;

		public static void ClaimMultipleChests(List<ChestTier> chestTiers)
		{
			// Replaces any earlier queue and starts the chain at once with no delay.
			pendingChests = new Queue<ChestTier>(chestTiers);
			ClaimNextPendingChest();
		}

		private static void ClaimNextPendingChest(float delay = 0)
		{
			if (pendingChests.Count > 0)
			{
				DOVirtual.DelayedCall(delay, () =>
				{
					var tier = pendingChests.Dequeue();
					// If ClaimChest returns null because a popup is already open, the chain stops
					// here and the remaining tiers stay queued.
					var chest = ClaimChest(null, tier);
					if (chest != null)
					{
						// Exit calls onComplete, so each popup's exit schedules the next claim 0.3
						// seconds later.
						chest.onComplete = () => ClaimNextPendingChest(.3f);
					}
				});
			}
		}

		public static ChestOpenView ClaimChest(string chestId, ChestTier? chestTier = null, bool reclaim = false)
		{
		
			if (AppManager.Flow.CurrentPlace == AppPlace.PopupChestOpen && !chestOpenComplete)
			{
				Debug.LogWarning("Already in chest claiming popup");
				return null;
			}
		
			chestOpenComplete = false;

			AppManager.Flow.topBar.DisableAutoUpdate();

			ChestOpenView chestOpenView = AppManager.Flow.GoToPlace(AppPlace.PopupChestOpen).GetComponent<ChestOpenView>();

			lastChestResponse = String.Empty;
			lastChestId = chestId;
			
			// Closes the popup if the server has not answered within 10 seconds. The reply
			// callback kills this timer by its id.
			DOVirtual.DelayedCall(10, () =>
			{
				chestOpenView.BackClicked();
			}).SetId("ChestTimeout");
			
			MetaGameServerManager.Instance.ClaimChest(chestId, chestTier, reclaim, (MetaGameNetworkResponse res) =>
			{
				DOTween.Kill("ChestTimeout");
				// Unity's overloaded equality treats a destroyed popup as null, so a reply that
				// arrives after the popup was closed is ignored.
				if (chestOpenView == null)
				{
					return;
				}
				
				if (res.isSuccessful)
				{
					lastChestResponse = res.responseData.ToString();
					ChestModel chestData = res.responseData["chestData"].ToObject<ChestModel>();

					// A chest with fewer than three prizes is rejected: the popup closes, and the
					// response and chest id are logged and reported to Crashlytics.
					if (chestData.prizes.Count < 3)
					{
						chestOpenView.BackClicked();
						Debug.LogError($"Invalid number of cards in chest. open response - {lastChestResponse}, chest id - {lastChestId}, local card count {chestData.prizes.Count}, chest tier {chestTier}");
						Crashlytics.Crashlytics.RecordCustomException("Invalid number of cards in chest",
							$"chest open response - {lastChestResponse}, chest id - {lastChestId}, local card count {chestData.prizes.Count}, chest tier {chestTier}", string.Empty);
					}
					
					else
					{
						chestOpenView.Show(chestData);
					}
				}
				else
				{
					chestOpenView.BackClicked();
				}
			});

			return chestOpenView;
		}

		private void Awake()
		{
			// Get Open button
			openButton = transform.Find("Button").GetComponentInChildren<Button>();
			// Open and exit stay disabled until Show and the opening sequence turn them on.
			openButton.interactable = false;
			openButton.onClick.AddListener(OnOpenClicked);
		
			// Get Exit button
			exitButton = transform.Find("Backdrop").GetComponentInChildren<Button>();
			exitButton.interactable = false;
			exitButton.onClick.AddListener(OnExitClicked);
			
			//Transparent
			backdrop.color = new Color(1, 1, 1, 0);
		
			// Get tip text
			tip = transform.Find("Tip").GetComponent<TextMeshProUGUI>();
			tip.gameObject.SetActive(false);
		
			// Get collect button
			collectButton = transform.Find("CollectButton").GetComponentInChildren<Button>();
			collectButton.gameObject.SetActive(false);
			// Collect shares the exit handler, so collecting and tapping the backdrop follow the
			// same closing path.
			collectButton.onClick.AddListener(OnExitClicked);
		
			// Get Reclaim Button
			reclaimButton = transform.Find("ReclaimButton").GetComponentInChildren<RewardedVideoButton>();
			reclaimButton.gameObject.SetActive(false);
			
			reclaimButton.Callback = success =>
			{
				// Requiring onComplete to be null stops a second success or an exit already under
				// way from stacking another reclaim. The stored count goes up before the popup
				// closes, and Exit then claims the same chest id with reclaim set.
				if (success && chestData.retrievable && onComplete == null)
				{
					PlayerPrefs.SetInt(RecalimsMadePlayerPrefsKey(), recalimsMade + 1);
					onComplete = () =>
					{
						DOVirtual.DelayedCall(.3f, () =>
						{
							ClaimChest(chestData.id, null, true);
						});
					};
				
					OnExitClicked();
				}
			};

			reclaimButton.Init(services.VideoRewardType.ReshuffleBoosters, Vector3.zero);
			reclaimButton.RecheckState();
		}
	
		private void Start()
		{
			openingSequence = GetComponentInChildren<ChestOpeningSequence>();
				
			Renderer[] renderers = openingSequence.GetComponentsInChildren<Renderer>(true);
			// Shifts every renderer above the popup canvas. For example, orders from -5 to 3 give
			// an offset of 5, so with a canvas order of 10 they become 10 to 18.
			int minSortingOrder = Math.Abs(renderers.Min(renderer => renderer.sortingOrder));
			foreach (Renderer renderer in renderers)
			{
				renderer.sortingLayerName = MainCameraController.Instance.CameraPopupsUI.GetComponent<Canvas>().sortingLayerName;
				renderer.sortingOrder += MainCameraController.Instance.CameraPopupsUI.GetComponent<Canvas>().sortingOrder + minSortingOrder;
			}

			FadeIn();
		}

		public override Tween Exit()
		{
			chestOpenComplete = true;
			if (onComplete == null) // If onComplete is set (in OnExitClicked) - then the call to it has to be delayed until the card will be added to the player's inventory. Basically OnExitClicked was called before
			{
				// With no follow-up claim pending, the stored reclaim count for this chest is
				// cleared.
				PlayerPrefs.DeleteKey(RecalimsMadePlayerPrefsKey());
			}
			else
			{
				onComplete();
			}

			Destroy(gameObject);
			// The view is already destroyed, so an empty zero-delay tween is returned to satisfy
			// the Tween contract.
			return DOVirtual.DelayedCall(0, () => {});
		}
	
		public override Tween Enter()
		{
			return DOVirtual.DelayedCall(0, () => {});
		}
	
		public void Show(ChestModel chestData)
		{
			this.chestData = chestData;
		
			// Reads 0 when no reclaim has been stored for this chest id.
			recalimsMade = PlayerPrefs.GetInt(RecalimsMadePlayerPrefsKey());
			
			Sequence sequence = openingSequence.Init(chestData);
			sequence.AppendCallback(() =>
			{
				openButton.interactable = true; // Let user open chest before chest animation is done
			});
			
			sequence.AppendInterval(.5f);
			sequence.AppendCallback(() => //Play random
			{
				// Tapping open clears interactable, so the idle animation and the tip below are
				// skipped once the player has opened the chest early.
				if (openButton.interactable)
				{
					openingSequence.PlayRandom();
				}
			});
			
			sequence.AppendInterval(1.5f);
			sequence.AppendCallback(() => //Show open tip
			{
				if (openButton.interactable)
				{
					tip.gameObject.SetActive(true);
					tip.color = new Color(1, 1, 1, 0);
					tip.text = "Tap to open";
					tip.DOFade(1, .5f);
				}
			});
		}
	
		private void OnOpenClicked()
		{
			chestOpenTime = Time.time;

			openButton.interactable = false;
			openButton.gameObject.SetActive(false);
			
			expectedOpenDuration = 20;
			if (tip.gameObject.activeSelf)
			{
				tip.DOFade(0, .3f).OnComplete(() => { tip.gameObject.SetActive(false); });
			}

			openingSequence.StopRandom(() =>
			{
				Sequence openSequence = openingSequence.Play();
				expectedOpenDuration = openSequence.Duration();
				
				
				openSequence.AppendInterval(1f);
				openSequence.AppendCallback(() =>
				{
					if (onComplete == null && chestData.retrievable && recalimsMade < Configurations.general.maxChestReshuffles) // If onComplete is set (in OnExitClicked) - then the call to it has to be delayed until the card will be added to the player's inventory And there is no option to reclaim
					{
						collectButton.gameObject.SetActive(true);
						reclaimButton.gameObject.SetActive(true);
						reclaimButton.RecheckState();
						// Shows the remaining count only when the limit is 10 or less. For
						// example, a limit of 3 with 1 used reads "2 left", and the value never
						// drops below 0.
						reclaimButton.transform.Find("TextReward").GetComponentInChildren<TMP_Text>().text = Configurations.general.maxChestReshuffles > 10 ? String.Empty : $"{Math.Max(Configurations.general.maxChestReshuffles - recalimsMade, 0)} left";
					}
					else
					{
						exitButton.interactable = true;
					}
				});
				openSequence.AppendInterval(2);
				openSequence.AppendCallback(() =>
				{
					if (exitButton.interactable) //Show open tip only if chest open hasn't been closed in the mean time
					{
						tip.gameObject.SetActive(true);
						tip.color = new Color(1, 1, 1, 0);
						tip.text = "Tap to continue";
						tip.DOFade(1, .5f);
					}
				});
			});
		}
	
		private void OnExitClicked()
		{
			exitButton.interactable = false;
			collectButton.gameObject.SetActive(false);
			reclaimButton.gameObject.SetActive(false);

			FadeOut();
		
			CardSlot coinCardSlot = openingSequence.GetCoinCardSlot();
			if (coinCardSlot != null)
			{
				// Top-bar coin updates pause until the first particle reaches the coin icon, so
				// the total changes when the coins arrive.
				AppManager.Flow.topBar.AutoUpdateCoins = false;
				AppManager.Flow.topBar.ignoreEnableAutoUpdate = true;

				effects.EmitterParams emitterParams = new effects.EmitterParams()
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

				effects.OnScreenEffects.EmitParticlesCluster(PrefabTypes.Effects.CoinParticle, coinCardSlot.transform.position,
					AppManager.Flow.topBar.GetCoinIconTransform().position, emitterParams);
			}

			// The 0.3-second delay lets the 0.3-second fades in FadeOut finish before the popup
			// closes.
			DOVirtual.DelayedCall(.3f, () =>
			{
				BackClicked();
			});
		}
	
		private void FadeIn()
		{
			backdrop.DOFade(1, .3f);
			openingSequence.FadeIn();
		}
	
		private void FadeOut()
		{
			if (tip.gameObject.activeSelf)
			{
				tip.DOFade(0, .3f);
			}

			backdrop.DOFade(0, .3f);
			openingSequence.FadeOut();
		}

		private string RecalimsMadePlayerPrefsKey()
		{
			// Each chest id gets its own reclaim counter; before Show sets chestData, every call
			// shares the "no_chest" key.
			return chestData != null ? "ReclaimsMade_" + chestData.id : "no_chest";
		}
	}
}
