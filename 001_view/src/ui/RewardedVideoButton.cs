/*
 * A Unity UI button offers a rewarded video of one reward type, keeps its look in step with
 * whether a video is available, capped, cooling down or unavailable, and reports the outcome. Init
 * must run first: it stores the type, coin target and extra parameters, hooks the click, and wires
 * an optional Countdown so that ticks refresh the timer text and completion re-runs the state
 * check. A click plays the video through IronSourceManager. A finished video of a server-backed
 * type is reported to MetaGameServerManager, whose reply drives the coin effect and Callback;
 * other types call Callback directly. The top bar's automatic coin refresh is paused on click and
 * turned back on when the flow ends without coins, or when the first coin particle lands.
 */
using DG.Tweening;
using services;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using view.effects;
using network;
using utils;
using controls;
using Match3Engine.Data;

namespace ui
{
	public class RewardedVideoButton : MonoBehaviour
	{
		/// <summary>
		/// Raised every time a state check finds a video available, which can be many times;
		/// OnDestroy clears all subscribers.
		/// </summary>
		public event Action OnVideoAvailable;
		
		/// <summary>
		/// Appended after the coin amount, only in the Coins reward text.
		/// </summary>
		[HideInInspector]
		public string textRewardSuffix = string.Empty;
		
		private VideoRewardType rvType;
		private Button button;

		/// <summary>
		/// Init sets this so the first Update runs a check, and UpdateButtonState clears it. Only
		/// the "Video unavailable" branch sets it again, so per-frame polling continues only while
		/// no video, cap or running cooldown applies.
		/// </summary>
		public bool shouldCheckAvailability;
		/// <summary>
		/// Gets false when the video was not finished or the server claim failed.
		/// </summary>
		public Action<bool> Callback;
		private bool isInitialized;
		private Vector3 coinTarget;
		/// <summary>
		/// The server reply can arrive after this object is destroyed, so the reply handler checks
		/// this flag first.
		/// </summary>
		private bool isDestroyed;
		private Dictionary<string, string> extraParams;
		private Countdown countdown;
		public void Init(VideoRewardType rvType, Vector3 coinTarget, Dictionary<string, string> extraParams = null)
		{
			this.rvType = rvType;
			this.coinTarget = coinTarget;
			this.extraParams = extraParams;
			button = GetComponent<Button>();
			button.onClick.AddListener(OnClicked);

			countdown = GetComponent<Countdown>();
			if (countdown != null)
			{
				// Removing before adding keeps repeated Init calls from subscribing the countdown
				// handlers twice.
				countdown.onCountdownUpdate -= UpdateCooldownText;
				countdown.onCountdownComplete -= UpdateButtonState;
				
				countdown.onCountdownUpdate += UpdateCooldownText;
				countdown.onCountdownComplete += UpdateButtonState;
			}

			shouldCheckAvailability = true;
			isInitialized = true;
		}

		void Update()
		{
			if (shouldCheckAvailability)
			{
				RecheckState();
			}
		}

		public void RecheckState()
		{
			if (!isInitialized)
			{
				Debug.LogError("Rv button not initialized, call Init!");
				return;
			}

			UpdateButtonState();
		}

		private void UpdateButtonState()
		{
			Transform textTopTr = button.transform.Find("TextTop");
			TextMeshProUGUI textTop = null;
			if (textTopTr != null)
			{
				textTop = textTopTr.GetComponent<TextMeshProUGUI>();
			}

			// TextTop is optional, but TextReward and TextTimer are looked up with no null check
			// and must exist as children.
			TextMeshProUGUI textReward = button.transform.Find("TextReward").GetComponent<TextMeshProUGUI>();
			TextMeshProUGUI textTimer = button.transform.Find("TextTimer").GetComponent<TextMeshProUGUI>();

			shouldCheckAvailability = false;
			if (IronSourceManager.IsRewardedAvailable(rvType))
			{
				button.interactable = true;
				textTimer.gameObject.SetActive(false);
				if (textTopTr != null)
				{
					textTop.gameObject.SetActive(true);
				}
				textReward.gameObject.SetActive(true);
				button.GetComponent<_2dxFX_HSV>()._Saturation = 1f;
				textReward.text = GetRewardText();
				if (countdown != null && countdown.IsCounting)
				{
					countdown.StopCounting();
				}

				if (OnVideoAvailable != null)
				{
					OnVideoAvailable();
				}
			}
			else
			{
				button.GetComponent<_2dxFX_HSV>()._Saturation = 0.2f;
				button.interactable = false;
				if (textTopTr != null)
				{
					textTop.gameObject.SetActive(false);
				}

				// The checks run in order: daily cap first, then cooldown, then the generic
				// unavailable case.
				if (IronSourceManager.HasLimitReached(rvType))
				{
					textReward.gameObject.SetActive(true);
					textTimer.gameObject.SetActive(false);
					textReward.text = "Daily limit reached";
					if (countdown != null && countdown.IsCounting)
					{
						countdown.StopCounting();
					}
				}
				else if (IronSourceManager.IsRewardedInCooldown(rvType) && countdown != null)
				{
					textReward.gameObject.SetActive(false);
					textTimer.gameObject.SetActive(true);
					if (!countdown.IsCounting)
					{
						// One is added to the cooldown end time to form the countdown target; when
						// the countdown completes, UpdateButtonState runs again.
						int endCountdown = IronSourceManager.CooldownEndTime(rvType) + 1;
						countdown.StartCountdown(endCountdown, false);
					}
				}
				else
				{
					textReward.gameObject.SetActive(true);
					textTimer.gameObject.SetActive(false);
					textReward.text = "Video unavailable";
					shouldCheckAvailability = true;
					if (countdown != null && countdown.IsCounting)
					{
						countdown.StopCounting();
					}
				}
			}
		}
		
		private void OnClicked()
		{
			Debug.Log("Onclick");
			// Stays disabled while the video plays; the RecheckState in OnVideoFinished restores
			// the right state.
			button.interactable = false;
			AppManager.Flow.topBar.AutoUpdateCoins = false;
			IronSourceManager.ShowRewarded(rvType, OnVideoFinished);
		}

		private void OnRvRewardClaimed(MetaGameNetworkResponse r)
		{
			Debug.Log("OnRvRewardClaimed");
			// A failed claim or a destroyed button ends the flow without coins flying, so
			// auto-update is turned back on here.
			if (isDestroyed || !r.isSuccessful)
			{
				AppManager.Flow.topBar.AutoUpdateCoins = true;
			}
			if (isDestroyed)
			{
				return;
			}
			RecheckState();
			if (r.isSuccessful && rvType == VideoRewardType.Coins)
			{
				EmitCoins(transform.position);
			}
			if (Callback != null)
			{
				Callback(r.isSuccessful);
			}
		}

		private void OnVideoFinished(bool finished)
		{
			RecheckState();
			// For a finished Coins video, auto-update stays off so the top bar does not jump
			// before the coin particles arrive.
			if (!finished || rvType != VideoRewardType.Coins)
			{
				AppManager.Flow.topBar.AutoUpdateCoins = true;
			}
			if (finished)
			{
				// Only these three types are claimed on the server; any other finished type
				// reports success at once.
				if (rvType == VideoRewardType.Coins ||
						rvType == VideoRewardType.DropSkip ||
						rvType == VideoRewardType.FreeBoosterTimeDecrease)
				{
					if (rvType == VideoRewardType.Coins)
					{
						SoundsManager.PlaySound(SFX.SFX_COLLECT_FREE_COINS, 0, 0.9f);
					}
					MetaGameServerManager.Instance.RewardedVideoWatched(rvType.ToString(), extraParams, OnRvRewardClaimed);
				}
				else
				{
					if (Callback != null)
					{
						Callback(true);
					}
				}
			}
			else
			{
				Debug.Log("Do nothing");
				if (Callback != null)
				{
					Callback(false);
				}
			}
		}

		void OnDestroy()
		{
			Debug.Log("Destroying rv button");
			isDestroyed = true;
			if (countdown != null)
			{
				countdown.onCountdownUpdate -= UpdateCooldownText;
				countdown.onCountdownComplete -= UpdateButtonState;
			}
			OnVideoAvailable = null;
		}

		private void UpdateCooldownText(int secondsLeft, string parsedTimeLeft)
		{
			if (!IronSourceManager.HasLimitReached(rvType))
			{
				// The time shown comes from the cooldown end minus the estimated server time,
				// clamped at zero, not from the countdown's own arguments; for example, an end of
				// 1000 and a current time of 940 shows 60.
				int timeLeft = Mathf.Max(IronSourceManager.CooldownEndTime(rvType) - MetaGameServerManager.Instance.EstimatedServerTime, 0);

				TextMeshProUGUI textTimer = button.transform.Find("TextTimer").GetComponent<TextMeshProUGUI>();
				var str = string.Format("Available in:\n{0}", Helpers.SecondsToTimerString4(timeLeft, false));
				textTimer.text = str;
			}
		}

		private string GetRewardText()
		{
			string reward = string.Empty;
			if (rvType == VideoRewardType.Coins)
			{
				reward = string.Format("<sprite name=coins>{0}{1}", Configurations.general.rvCoinReward, textRewardSuffix);
			}
			else if (rvType == VideoRewardType.ReshuffleBoosters)
			{
				// ReshuffleBoosters keeps whatever text the label already shows.
				reward = button.transform.Find("TextReward").GetComponent<TMP_Text>().text;
            }
			else if (rvType == VideoRewardType.DropSkip)
			{
				UserState userState = MainUser.Instance.GetUserState();
				// Clamped so that a count above the cap shows 0; for example, a cap of 3 and a
				// count of 5 gives 0.
				int availableToWatch = Mathf.Max(0, Configurations.general.adsDailyBoosterSkipCap - userState.stats.dailyBoosterSkipCount);
				reward = string.Format("Skip {0} hour{1}\n({2} left)", Configurations.general.adsDailyBoosterSkipAmount, Configurations.general.adsDailyBoosterSkipAmount > 1 ? "s" : string.Empty, availableToWatch);
			}
			else if (rvType == VideoRewardType.FreeBoosterTimeDecrease)
			{
				UserState userState = MainUser.Instance.GetUserState();
				// The watched counter counts only while its reset time is still ahead; once that
				// time has passed, the full cap is available.
				int availableToWatch = userState.nextBoostersRVWatchedResetTime > MetaGameServerManager.Instance.EstimatedServerTime ? Configurations.general.boosterRVCap - userState.boosterRVWatchedCounter : Configurations.general.boosterRVCap;
				int boosterRVTimeDecrease = Configurations.general.boosterRVTimeDecrease;
				if (extraParams != null && extraParams.ContainsKey("boosterType")) {
					string boosterTypeStr = extraParams["boosterType"];
					// Enum.Parse throws if the string does not match a SpecialAbilityType name.
					SpecialAbilityType boosterType = (SpecialAbilityType)System.Enum.Parse(typeof(SpecialAbilityType), boosterTypeStr);
                    if (userState.freeBoosterTimes.ContainsKey(boosterType))
                    {
						int boosterFreeLeft = userState.freeBoosterTimes[boosterType] - MetaGameServerManager.Instance.EstimatedServerTime;
						// If one decrease covers the remaining wait, the label shows FREE; for
						// example, a decrease of 600 with 450 left.
						if (Configurations.general.boosterRVTimeDecrease >= boosterFreeLeft)
						{
							reward = $"FREE\n({availableToWatch} Left)";
						}
                    }
                }

				if (string.IsNullOrEmpty(reward))
				{
					// The decrease is in seconds, and integer division shows whole minutes: 900
					// gives "Skip 15m", and 90 gives "Skip 1m".
					reward = string.Format("Skip {0}m\n({1} left)", boosterRVTimeDecrease / 60, availableToWatch);
				}
			}
			
			return reward;
		}

		private void EmitCoins(Vector3 sourcePosition)
		{
			// The first particle to reach coinTarget turns auto-update back on and refreshes the
			// top bar, which ends the pause begun in OnClicked.
			EmitterParams coinsEmitterParams = new EmitterParams()
			{
				amount = 5,
				lifetime = .1f,
				minDuration = 1.2f,
				maxDuration = 1.4f,
				spread = 1.4f,
				enableSpinning = true,
				firstParticleReachedTarget = () =>
				{
					AppManager.Flow.topBar.AutoUpdateCoins = true;
					AppManager.Flow.topBar.UpdateInfo(true);
				}
			};
			OnScreenEffects.EmitParticlesCluster(PrefabTypes.Effects.CoinParticle, sourcePosition, coinTarget, coinsEmitterParams);
		}
	}
}
