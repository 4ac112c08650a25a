/*
 * Shows the reward chest earned through star progress. ClaimStarChest is the entry point. It opens
 * this popup and starts a 10-second timeout that closes it, then asks the meta server to claim
 * "progress_chest". On success the returned chest data goes to Show. Show builds a card for the
 * first prize and moves its renderers onto the popups camera's sorting layer. It then plays a logo
 * pop, a shrinking shake and the card reveal, and closes the popup after a 2s pause. Enter does no
 * animation; Start fades the backdrop in and hides the logo until Show scales it.
 */
using Crosstales.BWF;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using Newtonsoft.Json.Linq;
using services;
using TMPro;
using UnityEngine;
using view;
using view.chests;
using System.Linq;
using UnityEngine.UI;
using Facebook.Unity;
using GameAnalyticsSDK;

public class PopupStarPrize : ui.screens.PopupItem
{
	/// <summary>
	/// Starts false and is reset to false when a claim opens. Exit sets it to true. A new claim is
	/// therefore refused only while the flow is at this place and Exit has not yet run.
	/// </summary>
	public static bool openComplete = false;

	public static void ClaimStarChest()
	{
		if(controls.AppManager.Flow.CurrentPlace == AppPlace.PopupStarPrize && !openComplete)
		{
			Debug.LogWarning("Already in star prize popup");
			return;
		}
		openComplete = false;
		controls.AppManager.Flow.topBar.DisableAutoUpdate();
		var popup = controls.AppManager.Flow.GoToPlace(AppPlace.PopupStarPrize).GetComponent<PopupStarPrize>();
		// If the server has not answered within 10s, the popup closes. The "ChestTimeout" id lets
		// the response callback kill this call once an answer arrives, whether it succeeded or
		// failed.
		DOVirtual.DelayedCall(10.0f, () => {
			Debug.Log("Star prize timed out");
			popup.BackClicked();
		}).SetId("ChestTimeout");

		MetaGameServerManager.Instance.ClaimChest("progress_chest", null, false, res => {
			DOTween.Kill("ChestTimeout");
			if(res.isSuccessful)
			{
				var chestData = res.responseData["chestData"].ToObject<ChestModel>();
				popup.Show(chestData);
			}
			else
			{
				popup.BackClicked();
			}
		});
	}

	void Awake()
	{
		// The backdrop starts fully transparent; FadeIn in Start raises its alpha to 1.
		backdrop.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	}

	public void Show(ChestModel chestData)
	{
		Debug.Log("Showing star prize popup");
		// Only prizes[0] is displayed. Its rarity tier is cast directly to CardColor, so the two
		// numberings must match.
		var prize = chestData.prizes[0];
		var cardInfo = new CardInfo{cardColor = (CardColor)prize.rarityTier, cardAmount = 1, prizeType = prize.prizeType};

		if(prize.prizeType == PrizeType.Booster)
		{
			// First throws InvalidOperationException if no configured ability maps to the prize's
			// boosterType.
			var ability = controls.Configurations.logic.specialAbilities.abilities.First(abilityModel => abilityModel.ToType() == prize.boosterType);
			var abilityName  = ability.title;
			cardInfo.abilityType = prize.boosterType;
			cardInfo.abilityName = abilityName;
			cardInfo.description = ability.description;
			cardInfo.rarity = ability.rarity;
		}

		if(prize.prizeType == PrizeType.Currency)
		{
			cardInfo.cardColor = CardColor.Blue; // Ignore rarity
			cardInfo.coinsAmount = prize.coinAmount;
		}
		cardInfo.backCardColor = CardColor.Blue; // Always blue
		var slot = content.Find("Container/Slot").GetComponent<CardSlot>();

		ChestCard card = (Instantiate(Resources.Load("Prefabs/chests/ChestCard")) as GameObject).GetComponent<ChestCard>();
		card.transform.SetParent(content.Find("Container/CardContainer"));
		card.Init(cardInfo);
		card.transform.position = Vector3.zero;
		card.transform.localScale = Vector3.one;

		// Each card renderer is moved to the popups canvas's sorting layer. Its own order is
		// raised by the canvas order plus 1, which keeps the renderers' order relative to each
		// other. For example, with canvas order 10, a renderer at order 2 becomes 13.
		var cardRenderers = card.GetComponentsInChildren<Renderer>(true);
		foreach (var render in cardRenderers)
		{
			render.sortingLayerName = controls.MainCameraController.Instance.CameraPopupsUI.GetComponent<Canvas>().sortingLayerName;
			render.sortingOrder += controls.MainCameraController.Instance.CameraPopupsUI.GetComponent<Canvas>().sortingOrder + 1;
		}

		var logo = content.Find("Container/logo");

		var sequence = DOTween.Sequence().SetId("ChestOpeningSequence");
		sequence.InsertCallback(0, () => {
			SoundsManager.PlaySound(SFX.SFX_STAR_PRIZE, 0.0f, 0.9f); });

		sequence.Insert(0.2f, logo.DOScale(1.0f, 0.4f).SetEase(Ease.OutBack));
		// AppendInterval adds time after the current end of the sequence. The logo tween ends at
		// 0.6s, so this pause covers 0.6–0.9s.
		sequence.AppendInterval(0.3f);

		var startPos = card.transform.localPosition.x;
		var shakeAmplitude = 0.15f;
		var shakeDuration = 0.15f;
		// This makes five left-right swings whose half-duration shrinks by 0.03s each time: 0.15,
		// 0.12, 0.09, 0.06, 0.03. That is about 0.9s in total. After the loop shakeDuration is
		// about zero, so the return to startPos below is near-instant.
		for (int i = 0; i < 5; i++)
		{

			sequence.Append(card.transform.DOLocalMoveX(startPos - shakeAmplitude, shakeDuration));
			sequence.Append(card.transform.DOLocalMoveX(startPos + shakeAmplitude, shakeDuration));
			shakeDuration -= 0.03f;
		}
		sequence.Append(card.transform.DOLocalMoveX(startPos, shakeDuration));
		sequence.Append(card.Reveal(slot));
		sequence.AppendInterval(2.0f);
		// BackClicked runs after the reveal plus a 2s hold, and it leads to Exit.
		sequence.AppendCallback(() =>
		{
			BackClicked();
		});
	}

	void Start()
	{
		var renderers = GetComponentsInChildren<Renderer>(true);
		// The lowest sorting order is taken as an absolute value. Adding it plus the canvas order
		// lifts every renderer together. For example, orders -3, 0 and 5 with canvas order 10
		// become 10, 13 and 18. Min throws if the popup has no renderers.
		var minSortingOrder = Mathf.Abs(renderers.Min(renderer => renderer.sortingOrder));

		foreach (var render in renderers)
		{
			render.sortingLayerName = controls.MainCameraController.Instance.CameraPopupsUI.GetComponent<Canvas>().sortingLayerName;
			render.sortingOrder += controls.MainCameraController.Instance.CameraPopupsUI.GetComponent<Canvas>().sortingOrder + minSortingOrder;
		}

		FadeIn();

		var logo = content.Find("Container/logo");
		logo.localScale = Vector3.zero;
	}

	void FadeIn()
	{
		backdrop.DOFade(1.0f, 0.3f);
	}

	void FadeOut()
	{
		backdrop.DOFade(0.0f, 0.3f);
		// Without the includeInactive flag, only active sprite and TextMeshPro children are faded.
		var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
		foreach (var renderer in spriteRenderers)
		{
			renderer.DOFade(0.0f, MINIMUM_ACTION_DURATION);
		}
		var textMeshProRenderers = GetComponentsInChildren<TextMeshPro>();
		foreach (var renderer in textMeshProRenderers)
		{
			renderer.DOFade(0.0f, MINIMUM_ACTION_DURATION);
		}
	}

	public override Tween Exit()
	{
		// Setting openComplete to true lets the next ClaimStarChest proceed. The object is
		// destroyed at once, and a zero-delay tween is returned because there is no exit
		// animation.
		openComplete = true;
		Destroy(gameObject);
		return DOVirtual.DelayedCall(0.0f, () => { });
	}

	public override Tween Enter()
	{
		return DOVirtual.DelayedCall(0.0f, () => { });
	}
}
