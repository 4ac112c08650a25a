/*
 * Shows the details of a chest tier and lets the player buy it. Init shows the description, price,
 * sale badge and a chest prefab placed on the popups sorting layer, and plays a sound that depends
 * on the tier. Buy either asks the meta server to buy the chest or, when coins are short, opens
 * the coin shop with the price. A MainUser state handler, subscribed in Awake and removed in
 * OnDestroy, refreshes the price colour. When another popup covers this one the chest is hidden;
 * when focus returns, the buy button is re-enabled and the price is checked again.
 */
using controls;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
using view.chests;

namespace ui.screens
{
	public class PopupChestDetails : PopupItem
	{
		TextMeshProUGUI text;
		Button priceButton;
		TextMeshProUGUI priceText;
		ChestTierModel tierModel;
		Chest chest;

		void Awake()
		{
			appPlace = AppPlace.PopupChestDetails;
			// Lists the places allowed to open on top of this popup. The coin shop is the one that
			// Buy opens.
			allowedPopupOnTop = new List<AppPlace>() { AppPlace.PopupCoinShop, AppPlace.PopupOutOfCoins };
			text = content.Find("Text").GetComponent<TextMeshProUGUI>();
			priceButton = content.Find("PriceButton").GetComponent<Button>();
			priceText = priceButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
			priceButton.onClick.AddListener(Buy);
			// This subscription is paired with the removal in OnDestroy. Otherwise the MainUser
			// instance would keep calling UpdatePrice on a destroyed popup.
			MainUser.Instance.onUserStateUpdated += OnUserStateChanged;
		}

		public void Init(ChestTierModel tierModel)
		{
			// tierModel must be set before UpdatePrice and Buy run, because both read its
			// coinPrice.
			this.tierModel = tierModel;
			text.text = tierModel.description;

			var coinBalance = GetComponentInChildren<CoinBalanceView>();
			coinBalance.useCoinShopPopup = true;
			coinBalance.autoUpdate = true;
			coinBalance.UpdateAmount(false, MainUser.Instance.GetUserState().coinBalance);

			UpdatePrice();

			var chestPlace = content.Find("ChestPlace");
			// The prefab is chosen by name: tier Magic maps to the enum member MagicChest.
			// Enum.Parse throws if no member has that name.
			chest = PrefabManager.GetPrefab<Chest>((PrefabTypes.Chest)Enum.Parse(typeof(PrefabTypes.Chest), $"{tierModel.tier}Chest"));
			var chestRenderers = chest.GetComponentsInChildren<Renderer>(true);
			foreach (var render in chestRenderers)
			{
				render.sortingLayerName = MainCameraController.Instance.CameraPopupsUI.GetComponent<Canvas>().sortingLayerName;
				// Adding the canvas order keeps the chest's renderers in their relative order
				// while drawing them on the popups canvas layer.
				render.sortingOrder += MainCameraController.Instance.CameraPopupsUI.GetComponent<Canvas>().sortingOrder;
			}
			chest.transform.SetParent(chestPlace, true);
			chest.transform.localPosition = Vector3.zero;
			chest.transform.localScale = new Vector3(100, 100, 1);

			// Only chests whose contents are cards get the preview animation.
			if (tierModel.contentType == BoxContentType.Cards)
			{
				chest.InitPreview();
				chest.Preview();
			}

			// The small sound is the default. Magic uses medium, Royal uses big, and any other
			// tier stays small.
			SFX tierInfoSound = SFX.SFX_CHEST_INFO_POPUP_SMALL;
			if (tierModel.tier == ChestTier.Magic)
			{
				tierInfoSound = SFX.SFX_CHEST_INFO_POPUP_MEDIUM;
			}
			else if (tierModel.tier == ChestTier.Royal)
			{
				tierInfoSound = SFX.SFX_CHEST_INFO_POPUP_BIG;
			}
			SoundsManager.PlaySound(tierInfoSound, 0.0f, 0.9f);

			var saleBadge = content.Find("SaleBadge");
			// The badge is shown only when saleText is non-empty; a null or empty value hides it.
			if (!string.IsNullOrEmpty(tierModel.saleText))
			{
				saleBadge.gameObject.SetActive(true);
				saleBadge.GetComponentInChildren<TMP_Text>().text = tierModel.saleText;
			}
			else
			{
				saleBadge.gameObject.SetActive(false);
			}
		}

		void UpdatePrice()
		{
			var userState = MainUser.Instance.GetUserState();
			// A balance equal to the price counts as enough. A balance of 90 against a price of
			// 100 shows "100" in red.
			if (userState.coinBalance >= tierModel.coinPrice)
			{
				priceText.text = tierModel.coinPrice.ToString();
			}
			else
			{
				priceText.text = $"<color=red>{tierModel.coinPrice}</color>";
			}
		}

		void OnDestroy()
		{
			// This kills any tween with the id "ShinySequence" that is still running when the
			// popup goes away.
			DOTween.Kill("ShinySequence");
			MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
		}

		void OnUserStateChanged(UserState oldState, UserState newState)
		{
			UpdatePrice();
		}

		public override Tween Exit()
		{
			chest.transform.DOScale(0.0f, 0.2f); //Fail safe in case the chest doesn't get destroyed
			return base.Exit();
		}

		void Buy()
		{
			// The button is disabled to block repeated purchases. OnReturnToFocus is what turns it
			// back on.
			priceButton.interactable = false;
			var mainUserState = MainUser.Instance.GetUserState();
			if (mainUserState.coinBalance >= tierModel.coinPrice)
			{
				// Any response closes this popup first. On success the returned chestId is handed
				// to ChestOpenView.ClaimChest; on failure the reason is only logged.
				MetaGameServerManager.Instance.BuyChest(tierModel.tier.ToString(), (response) =>
				{
					BackClicked();
					if (response.isSuccessful)
					{
						ChestOpenView.ClaimChest(response.responseData["chestId"].ToString());
					}
					else
					{
						Debug.LogError("BuyChest failed with " + response.failureReason);
					}
				});
			}
			else
			{
				var coinShop = AppManager.Instance.flow.GoToPopup(AppPlace.PopupCoinShop).GetComponent<PopupCoinShop>();
				// The coin shop receives the chest price so it can relate its offers to the cost.
				coinShop.Init(true, tierModel.coinPrice);
			}
		}

		public override void OnHiddenByAnotherMenuItem()
		{
			chest.gameObject.SetActive(false);
		}

		/// <summary>
		/// The chest is shown again and the price is refreshed, since the balance may have changed
		/// while the coin shop was on top.
		/// </summary>
		public override void OnReturnToFocus()
		{
			chest.gameObject.SetActive(true);
			priceButton.interactable = true;
			UpdatePrice();
		}
	}
}
