/*
 * Shows the player's coin balance as text, can count it up or down to a new value, and sends taps
 * on its child button to either the coin shop popup or the store's coins section. Awake reads the
 * current balance from MainUser and subscribes to user state updates, and OnDestroy removes that
 * subscription. When autoUpdate is set, each update animates to the new balance. playerMoney holds
 * the value currently on screen, and each path that changes it first kills the running tween under
 * this instance's id.
 */
namespace ui.screens
{
	using controls;
	using DG.Tweening;
	using Match3Engine.Data;
	using services;
	using System;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using view.store;

	public class CoinBalanceView : MonoBehaviour
	{
		private int playerMoney;
		private TMP_Text playerMoneyText;
		private Button coinsButton;
		private string tween_id;
		public bool suppressSounds = false;
		public bool useCoinShopPopup = false;
		public bool autoUpdate = false;

		private void Awake()
		{
			// -1 makes the first UpdateAmount differ from any non-negative balance, so the text is
			// written at least once.
			playerMoney = -1;
			playerMoneyText = transform.Find("Text").GetComponent<TMP_Text>();
			UpdateAmount(false, MainUser.Instance.GetUserState().coinBalance);

			coinsButton = GetComponentInChildren<Button>();

			if (coinsButton != null)
			{
				coinsButton.onClick.AddListener(() =>
					{
						if (useCoinShopPopup)
						{
							PopupCoinShop popup = AppManager.Instance.flow.GoToPopup(AppPlace.PopupCoinShop)
								.GetComponent<PopupCoinShop>();
							popup.Init(false);
						}
						else
						{
							StoreScreen store = AppManager.Flow.GoToPlace(AppPlace.Store)
								.GetComponent<StoreScreen>();
							store.GoToCoins();
						}
					});
			}

			// Adding the instance id gives each view its own tween id, so killing this view's
			// tween leaves other balance views animating.
			tween_id = "CoinUpdateTween" + gameObject.GetInstanceID();
			MainUser.Instance.onUserStateUpdated += OnUserStateChanged;
		}

		private void OnUserStateChanged(UserState oldState, UserState newState)
		{
			if (autoUpdate)
			{
				UpdateAmount(true, newState.coinBalance);
			}
		}

		public void UpdateAmount(bool shouldTween, int newBalance)
		{
			if (newBalance == playerMoney)
			{
				return;
			}

			if (shouldTween)
			{
				DOTween.Kill(tween_id, false);
				AnimateCoinsTo(newBalance);
			}
			else
			{
				DOTween.Kill(tween_id, false);
				playerMoney = newBalance;
				SetText(playerMoney);
			}
		}

		public void AnimateCoinsTo(int amount)
		{
			const float duration = 1f;

			if (playerMoney != amount)
			{
				DOTween.Kill(tween_id, false);
				
				if (!suppressSounds)
				{
					SoundsManager.PlaySound(SFX.SFX_COINS_FLYING, 0, 0.9f);
				}

				// The tween starts from the value on screen, so a tween killed without completing
				// is followed by one that starts where it stopped; each step rounds the tweened
				// float to a whole number.
				DOVirtual.Float(playerMoney, amount, duration, delegate(float newValue)
					{
						playerMoney = Mathf.RoundToInt(newValue);
						SetText(playerMoney);
					})
					.OnComplete(delegate
					{
						// Snapping to the exact target keeps the final text right even if the last
						// rounded step fell short.
						playerMoney = amount;
						SetText(playerMoney);
					})
					.SetId(tween_id);
			}
		}

		private void SetText(int amount)
		{
			playerMoney = amount;
			string text;

			// Balances of one million or more show in millions with up to two decimals: 1,234,567
			// gives "1.23M" and 12,500,000 gives "12.5M". Smaller balances use the current
			// culture's digit grouping, e.g. "999,999".
			if (playerMoney >= 1000000)
			{
				text = (playerMoney/Math.Pow(10, 6)).ToString("0.##") + "M";
			}
			else
			{
				text = playerMoney.ToString("N0");
			}

			playerMoneyText.text = text;
			// Strings longer than six characters, such as "999,999", switch to the smaller font
			// size.
			playerMoneyText.fontSize = text.Length > 6 ? 34 : 38;
		}

		public void SetCoinsButtonEnabled(bool isEnabled)
		{
			if (coinsButton != null)
			{
				coinsButton.interactable = isEnabled;
			}
		}

		private void OnDestroy()
		{
			DOTween.Kill(tween_id, false);
			MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
		}
	}
}
