/*
 * Drives a prize-wheel screen. On entry it resets the wheel and counts the spins available: the
 * stored spin balance plus one when a pending-wheel flag is set. With none left it switches to buy
 * mode and starts a cooldown countdown. A spin click starts the engine, asks the server for the
 * prize index and multiplier, and passes the index to the engine as its stop target. When the
 * engine reports completion, a DOTween sequence plays the win effects, then either resets for
 * another spin or fades a light flash into buy mode. isWaitingBuy decides whether the spin button
 * spins or buys, and isCanBack gates the Escape key.
 */
using System;
using System.Linq;
using controls;
using Match3Engine;
using Match3Engine.Models;
using network;
using ui;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Match3Engine.Data;
using services;
using TMPro;
using utils;

namespace view.wheel
{
	public class WheelView : MenuItem
	{
		/// <summary>
		/// Passed to data.LoadPrizes on every reset. It starts at 1 and is replaced by the server's
		/// multiplier after each spin, so the next reset loads prizes with that value.
		/// </summary>
		private float                    multiplier   = 1;
		private int                      wheelLevel   = 1;
		private bool                     isImmediate  = true;
		private StoreItemData            spinPack;
		/// <summary>
		/// Kept so Exit can kill this tween before its callbacks fire on a screen that has been
		/// left.
		/// </summary>
		private Tween                    onSpinCompleteTween;
		private Tween                    resetWheelTween;
		private Tween                    enterDelayTween;
		/// <summary>
		/// Tile whose Position equals the server's prize index; both the completion handler and the
		/// win handler read it.
		/// </summary>
		private RouletteTile             targetTile;
		private Countdown                freeSpinCountdown;
		private WheelData                data;
		private Button                   buttonTransparent;
		private WheelButton              buttonSpin;
		private WheelEngine              engine;
		private WheelLights              lights;
		private Transform                particles;
		private SpriteRenderer           light;
		private SpriteRenderer           spotlight;
		private SpriteRenderer           backLight;
		private WheelWinPopup            winPopup;
		private SpriteRenderer           normalWheel;
		private SpriteRenderer           normalTitle;
		private TextMeshProUGUI          textMultiplier;
		private TextMeshProUGUI          textTitleMultiplier;
		private WheelArrow               arrow;
		private TextMeshProUGUI          textBuy;
		private TextMeshProUGUI          textBuyTitle;
		private Transform                textTitle;
		/// <summary>
		/// True while in buy mode; it makes the spin button call OnBuyClicked instead of spinning.
		/// </summary>
		private bool                     isWaitingBuy;
		private Transform                NoThanksContainer;
		/// <summary>
		/// Gates the Escape key in Update; it is false during a spin and turns true after delays or
		/// handler outcomes.
		/// </summary>
		private bool                     isCanBack;
	
		/// <summary>
		/// Undoes what Enter and the spin flow set up: it stops the countdown, restores the bars
		/// and removes the video handler Enter added.
		/// </summary>
		public override Tween Exit()
		{
			freeSpinCountdown.StopCounting();
			AppManager.Flow.topBar.SetEnable(true);
			AppManager.Flow.bottomBar.Hide(false, false);
			AppManager.Flow.bottomBar.onVideoFinish -= OnVideoFinish;

			if (onSpinCompleteTween != null)
			{
				onSpinCompleteTween.Kill();
			}
			if (resetWheelTween != null)
			{
				resetWheelTween.Kill();
			}
			return base.Exit();
		}

		public override Tween Enter()
		{
			Debug.Log("Enter");
			isCanBack = false;
			// The first configured spin pack supplies the value and price shown in buy mode.
			spinPack = Configurations.general.store.spinPacks[0];
			// Paired with the unsubscribe in Exit, so rewarded-video results reach this screen
			// only while it is shown.
			AppManager.Flow.bottomBar.onVideoFinish += OnVideoFinish;
			AppPlace prevPlace = AppManager.Flow.CurrentPlace;
			isWaitingBuy = false;

			float topHideDelay;
			// Coming from the store delays hiding the top bar by 0.4 s; from anywhere else it
			// hides at once.
			if (prevPlace == AppPlace.Store)
			{
				topHideDelay = 0.4f;
			}
			else
			{
				topHideDelay = 0;
			}
			AppManager.Flow.topBar.Hide(true, topHideDelay);

			engine.Init();
			// Example: a balance of 2 with a pending wheel gives 3 spins; a balance of 0 with no
			// pending wheel gives 0.
			int spinBalance = (MainUser.IsPendingWheel ? 1 : 0) + MainUser.Instance.GetUserState().spinBalance;
			ResetWheel();
			arrow.Show("TAP TO SPIN");

			// Only a total of zero enters buy mode. SetBuyMode calls ResetWheel again, after the
			// reset just above.
			if(spinBalance == 0)
			{
				SetBuyMode ();
				Debug.Log("==================");
				Debug.Log(MainUser.Instance.GetUserState().lastSpinTime + (int)(Configurations.general.wheelSpinCooldown * 3600));
				// Target time is the last spin time plus the cooldown hours in seconds; a cooldown
				// of 4 adds 14400. The int cast drops any fractional second.
				freeSpinCountdown.StartCountdown(MainUser.Instance.GetUserState().lastSpinTime + (int)(Configurations.general.wheelSpinCooldown * 3600), false);
			}
			return base.Enter();
		}

		/// <summary>
		/// Children are found by fixed paths under "Container", so a renamed child makes Find
		/// return null and the following GetComponent call throw.
		/// </summary>
		private void Awake()
		{
			data = GetComponent<WheelData>();

			Transform container = transform.Find("Container");
			particles = container.Find("Particles");
			particles.gameObject.SetActive(false);

			buttonSpin = container.Find("Canvas/ButtonSpin").GetComponent<WheelButton>();
			engine = GetComponent<WheelEngine>();
			// Engine completion and button clicks are wired once here, not in Enter, so they are
			// never added twice.
			engine.onSpinComplete += OnSpinComplete;
			buttonSpin.clicked += OnSpinClicked;

			lights = GetComponent<WheelLights>();

			light = container.Find("SoftLight").GetComponent<SpriteRenderer>();
			spotlight = container.Find("Spotlight").GetComponent<SpriteRenderer>();

			winPopup = container.Find("Canvas/Collect").GetComponent<WheelWinPopup>();
			winPopup.clicked += OnWinClicked;

			normalWheel = container.Find("Wheel/Regular").GetComponent<SpriteRenderer>();
			normalTitle = container.Find("Title/Regular").GetComponent<SpriteRenderer>();

			arrow = container.Find("ArrowContainer").GetComponent<WheelArrow>();
			textMultiplier = container.Find("Canvas/TextMultiplier").GetComponent<TextMeshProUGUI>();
			textTitleMultiplier = container.Find("Canvas/TextTitleMultiplier").GetComponent<TextMeshProUGUI>();

			textBuy = container.Find("Canvas/ButtonSpin/TextBuy").GetComponent<TextMeshProUGUI>();
			textBuyTitle = container.Find("Canvas/ButtonSpin/TextBuyTitle").GetComponent<TextMeshProUGUI>();
			textTitle = container.Find("Canvas/ButtonSpin/TextTitle");

			ToggleSpinWheelBuyText(false);

			freeSpinCountdown = GetComponent<Countdown>();
			// The update handler is assigned with =, replacing any earlier one, while the
			// completion handler is added with +=.
			freeSpinCountdown.onCountdownUpdate = OnFreeCoinsCountdownUpdate;
			freeSpinCountdown.onCountdownComplete += OnFreeCoinsCountdownComplete;
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape) && isCanBack)
			{
				AppManager.Flow.GoToPlace(AppPlace.Home);
			}
		}

		/// <summary>
		/// Reloads prizes with the current multiplier and leaves buy mode. It returns the engine to
		/// idle, re-enables the button, restarts the lights and refreshes the spin texts and bars.
		/// </summary>
		public void ResetWheel(bool delayedTopHide = false)
		{
			Debug.Log("Reset Wheel " + delayedTopHide);
			data.LoadPrizes(multiplier);

			isWaitingBuy = false;

			freeSpinCountdown.StopCounting();

			winPopup.Init ();
			
			light.gameObject.SetActive (false);
			// If the spotlight is still animating, it is hidden when its first tween completes
			// rather than cut off mid-animation.
			if(DOTween.IsTweening(spotlight.transform))
			{
				DOTween.TweensByTarget (spotlight.transform)[0].OnComplete (()=>{spotlight.gameObject.SetActive(false);});
			}
			else
			{
				spotlight.gameObject.SetActive(false);
			}

			engine.ResetToIdleState();
			buttonSpin.ToggleIntractable(true, true);

			lights.PlayOff();
			lights.Wave();

			UserState userState = MainUser.Instance.GetUserState();

			ToggleSpinWheelBuyText(false);
			string msgToShow = string.Empty;
            int spinBalance = (MainUser.IsPendingWheel ? 1 : 0) + MainUser.Instance.GetUserState().spinBalance;

			// The ads button is offered only when there is no stored spin and no pending wheel.
			if (userState.spinBalance == 0 && !MainUser.IsPendingWheel)
			{
                msgToShow = string.Empty;

                AppManager.Flow.bottomBar.TryToShowAdsButton ();
            }

            UpdateSpinsLeftText();

			AppManager.Flow.bottomBar.Show(msgToShow);

			// The delayed path waits 1.3 s before hiding the top bar, which leaves it visible for
			// a moment after a win.
			if (delayedTopHide)
			{
				resetWheelTween = DOVirtual.DelayedCall(1.3f, () =>
				{
					AppManager.Flow.topBar.Hide (true, 0.25f);
				});
			}
			else
			{
				AppManager.Flow.topBar.Hide (true, 0.3f);
			}

			// Escape becomes active 2 s after a reset; OnSpinClicked kills this tween so a spin
			// started sooner keeps Escape off.
			enterDelayTween = DOVirtual.DelayedCall (2f, () => {isCanBack = true;});


		}

		private void OnSpinClicked()
		{

			if(enterDelayTween != null) enterDelayTween.Kill();
			if (isWaitingBuy)
			{
				OnBuyClicked();
			}
			else
			{
				SoundsManager.PlaySound(SFX.SFX_WHEELSPIN_SPIN_BUTTON);
				isCanBack = false;
				StartSpin();
				lights.PlayOff();
			}
		}

		/// <summary>
		/// The engine starts spinning before the server replies; the stop target arrives later
		/// through SetTarget in the response callback.
		/// </summary>
		private void StartSpin()
		{
			buttonSpin.GetComponent<WheelButton>().StopGlow();
			buttonSpin.ToggleIntractable(false, true);

			engine.StartSpin();
			arrow.Hide();
			AppManager.Flow.bottomBar.Hide (false, false);

			// Let's generate multiplier and call response.
			UserStatsModel stats =  controls.MainUser.Instance.GetUserState().stats;
			int spinsCount = 0;

			if(stats.spins.HasValue)
			{
				spinsCount = stats.spins.Value;
			}

			// Killswitch: prevent empty response from server blocking the game
			Tween killSwitch = DOVirtual.DelayedCall(7.0f, () => OnSpinFailed("Timeout")).SetTarget(transform);

			// On success the response supplies prizeIndex and multiplier; the multiplier is kept
			// for the next ResetWheel.
			network.MetaGameServerManager.Instance.SpinWheel((response) =>
			{
				// Killing the timeout first keeps a slow but valid reply from also triggering
				// OnSpinFailed.
				killSwitch.Kill();

				if(!response.isSuccessful)
				{
                    OnSpinFailed("Bad Response");
					return;
				}

				int prizeIndex = response.responseData["prizeIndex"].ToObject<int>();
				multiplier = response.responseData["multiplier"].ToObject<float>();

				// Tiles are matched by Position, not by list index; if none matches, Find yields
				// null.
				targetTile = engine.Tiles.Find(tile => tile.Position == prizeIndex);
				engine.SetTarget(prizeIndex);
            });
		}

        /// <summary>
        /// Stops the sound bus so the spin sound does not continue, then leaves for home.
        /// </summary>
        private void OnSpinFailed(string reason)
        {
            Debug.LogError("Wheel —\u00A0Could not get spin data! Reason: " + reason);
            SoundsManager.StopSFXBus();
            AppManager.Flow.GoToPlace(AppPlace.Home);
        }

		private void MockSpin()
		{
			multiplier = 1;
			// Random.Range with int bounds excludes the maximum, so the target is 0 to Count-1.
			int target = UnityEngine.Random.Range(0, engine.Tiles.Count);
			targetTile = engine.Tiles.Find(tile => tile.Position == target);
			engine.SetTarget(targetTile.Position);
		}

		/// <summary>
		/// Plays lose animations on every tile except the target. A sequence then fires at 0 s
		/// (spotlight and win animation), 0.2 s (particles) and 0.3 s (OnWinClicked).
		/// </summary>
		private void OnSpinComplete()
		{
			Debug.Log("OnSpinComplete");
			lights.PlayOff();
			lights.Loops(true);
			foreach (var tile in engine.Tiles)
			{
				if (tile != targetTile) 
				{
					tile.PlayLoseAnimation();
				}
			}

			effects.EmitterParams emitterParams = new effects.EmitterParams();
			emitterParams.spread = 1f;
			emitterParams.lifetime = 0.6f;
			emitterParams.minDuration = 0.5f;
			emitterParams.maxDuration = 0.8f;
			emitterParams.extraEndDuration = MINIMUM_ACTION_DURATION;
			emitterParams.minStartSize = 1;
			emitterParams.maxStartSize = 1;
			emitterParams.minMidSize = 1;
			emitterParams.maxMidSize = 1.2f; 
			emitterParams.minEndSize = 1;
			emitterParams.maxEndSize = 1;
			emitterParams.showTrail = true;
			emitterParams.fadeInDuration = 0.01f;
			emitterParams.fadeOutDuration = 0.05f;
			emitterParams.amount = 12;


			Sequence coinsSequence = DOTween.Sequence();
			coinsSequence.InsertCallback(0, () => {
				spotlight.gameObject.SetActive(true);
				spotlight.transform.localScale = Vector3.zero;
				// Any earlier spotlight tween is killed so it cannot fight the new scale-in.
				DOTween.Kill(spotlight.transform);
				spotlight.transform.DOScale(1, 0.25f).OnComplete(()=>{
					// Incremental looping adds 10 degrees each loop, so the spotlight keeps
					// turning until OnWinClicked kills its tweens.
					spotlight.transform.DORotate(Vector3.forward*10, MINIMUM_ACTION_DURATION, RotateMode.Fast).SetLoops(-1, LoopType.Incremental);
				}).SetEase(Ease.OutBack);
				targetTile.PlayWinAnimation(null);
			});
			coinsSequence.InsertCallback(0.2f, () => {
				particles.gameObject.SetActive(true);
				foreach(Transform particle in particles)
				{
					particle.GetComponent<ParticleSystem>().Stop();
					particle.GetComponent<ParticleSystem>().Play();
				}

				Vector2 targetPos; 
				object prefabType;
				// A coin prize refreshes the top bar's coin count; any other prize type takes the
				// gem icon branch.
				if(targetTile.BasePrize.prizeType == CurrencyType.Coins)
				{
					AppManager.Flow.topBar.SetCoins(true, MainUser.Instance.GetUserState().coinBalance);
					targetPos = AppManager.Flow.topBar.GetCoinIconTransform().position;
					prefabType = PrefabTypes.Effects.CoinParticle;
				}
				else
				{
					targetPos = AppManager.Flow.topBar.GetGemIconTransform().position;
					prefabType = PrefabTypes.Effects.GemParticle;
				}

				Vector2 sourcePos = targetTile.GetComponentInChildren<TextMeshPro>().transform.position;
			});

			coinsSequence.InsertCallback (0.3f, () => {
				
				OnWinClicked();

			});

			// Stored so Exit can kill the sequence if the screen is left before 0.3 s.
			onSpinCompleteTween = coinsSequence;

			AppManager.Flow.topBar.Show();
			AppManager.Flow.topBar.SetEnable(false);

			LocalNotificationsWrapper.AfterWheelSpinComplete();
		}

		void OnNoClicked()
		{
            AppManager.Flow.GoToPlace(AppPlace.Home);		}

		/// <summary>
		/// Clears the win state, then either resets for another spin or, with none left, plays a
		/// light flash that ends in buy mode.
		/// </summary>
		void OnWinClicked()
		{
			targetTile.SetToDefault();
			DOTween.Kill (spotlight.transform);
			spotlight.transform.DOScale(0, 0.3f).OnComplete(()=>
			{
				spotlight.gameObject.SetActive(false);
			}) .SetEase(Ease.InBack);

			if(MainUser.Instance.GetUserState().spinBalance > 0 || MainUser.IsPendingWheel)
			{
				Debug.LogFormat("Spins.... - {0},{1}", MainUser.Instance.GetUserState().spinBalance,MainUser.IsPendingWheel);
				ResetWheel(delayedTopHide: true);
			}
			else
			{
				// The light scales from 0 to 100 over 0.4 s. The fade is inserted at Duration
				// minus 0.2, so it starts at 0.2 s and overlaps the last half of the scale.
				light.gameObject.SetActive(true);
				light.transform.localScale = Vector3.zero;
				light.color = Color.white;
				Sequence lightSequence = DOTween.Sequence()
					.Append(light.transform.DOScale(100, 0.4f).SetEase(Ease.OutSine));
				lightSequence
					.Insert(lightSequence.Duration(true) - 0.2f, light.DOColor(Color.clear, 0.4f).OnStart( () =>
					{
						// Buy mode is entered when the fade starts, so the wheel changes while the
						// flash covers it.
						SetBuyMode();
						buttonSpin.ToggleIntractable(true, false);
						AppManager.Flow.bottomBar.Show(string.Empty);
						Debug.Log("SHOW ! ! ! ");

						isCanBack = true; 
						SoundsManager.PlaySound(SFX.SFX_WHEELSPIN_SUPER_SPIN);
					})
					.OnComplete(()=>{light.gameObject.SetActive(false);}));
			}
		}

		void OnBuyClicked()
		{
			isCanBack = false;
		}

		/// <summary>
		/// Restores the spin-ready UI without reloading prizes or resetting the engine.
		/// </summary>
		private void OnPurchaseSuccess(string productId, MetaGameNetworkResponse response)
		{
			Debug.LogFormat("WheelView::OnPurchaseSuccess for " + productId);

			PostPurchaseResetWheel ();
			isCanBack = true;
		}

		private void OnPurchaseFailed(string productId, MetaGameNetworkResponse response)
		{
			Debug.LogFormat("WheelView::OnPurchaseFailed for " + productId);

			SetBuyMode();

			isCanBack = true;
		}

		/// <summary>
		/// ResetWheel runs first because it clears isWaitingBuy and hides the buy texts; both are
		/// set again afterwards.
		/// </summary>
		private void SetBuyMode()
		{
			ResetWheel(true);

			isWaitingBuy =  true;

			ToggleSpinWheelBuyText (true);
			Transform title = normalTitle.transform;
			// Example: a pack value of 3 gives "3\nSPINS", a value of 1 gives "1\nSPIN".
			textBuyTitle.text = string.Format("{0}\nSPIN{1}", spinPack.value, spinPack.value > 1 ? "S" : string.Empty);
			textBuy.text = string.Format("{0}", spinPack.localizedPriceString);
			Debug.Log(spinPack.localizedPriceString);
			buttonSpin.ToggleIntractable(true, true);

		}

		void OnFreeCoinsCountdownUpdate(int totalSeconds, string timeLeftText)
		{
		}

		void OnFreeCoinsCountdownComplete()
		{
		}

		/// <summary>
		/// Buy texts and the normal title are always shown one or the other, never together.
		/// </summary>
		private void ToggleSpinWheelBuyText(bool val)
		{
			textBuy.gameObject.SetActive(val);
			textBuyTitle.gameObject.SetActive(val);
			textTitle.gameObject.SetActive(!val);
		}

		/// <summary>
		/// Only a finished video is reported to the server, and the wheel is made ready only on a
		/// successful response; otherwise buy mode stays.
		/// </summary>
		private void OnVideoFinish(bool finished)
		{
			if (finished)
			{
				Debug.Log("Adding spin");
				MetaGameServerManager.Instance.RewardedVideoWatched("spin", null, response =>
					{
						if (response.isSuccessful)
						{
							Debug.Log("Spin added");
							PostPurchaseResetWheel();
						}
					});
				
			}
			else
			{
				Debug.Log("Do nothing");
			}
		}

		private void PostPurchaseResetWheel()
		{
			freeSpinCountdown.StopCounting();

			textMultiplier.text = MainUser.Instance.GetUserState().spinBalance.ToString();

			AppManager.Flow.bottomBar.HideRewardVideoButton();

			arrow.Show("TAP TO SPIN");
			isWaitingBuy = false;
			ToggleSpinWheelBuyText(false);
			UpdateSpinsLeftText();

			buttonSpin.ToggleIntractable(true, true);
		}

		/// <summary>
		/// Example: balance 1 plus a pending wheel shows "2 spins left", balance 1 alone shows "1
		/// spin left", and balance 0 with no pending wheel shows "Out of spins".
		/// </summary>
		private void UpdateSpinsLeftText()
		{
			UserState userState = MainUser.Instance.GetUserState();
			textTitleMultiplier.text = string.Empty;

			if (userState.spinBalance == 0 && !MainUser.IsPendingWheel)
			{
				textMultiplier.text = "Out of spins";
			}
			else
			{
				int spinBalance = userState.spinBalance + (MainUser.IsPendingWheel ? 1 : 0);
				textMultiplier.text = string.Format("{0} spin{1} left", spinBalance, spinBalance > 1 ? "s" : string.Empty);
			}
		}
	}
}
