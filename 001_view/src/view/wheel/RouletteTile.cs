/*
 * One wheel slot: Init sets the currency icon, the shortened prize text and the stored prizes, and
 * WheelEngine.Init calls SetToDefault on every tile. The win and lose animations only touch the
 * prize text and shine, and SetToDefault undoes both, so it has to run before a tile is reused.
 */
namespace view.wheel
{
    using System;
    using DG.Tweening;
    using Doozy.Engine;
    using Match3Engine;
    using services;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using utils;

    public class RouletteTile : MonoBehaviour
    {
        private const float PRIZE_WIN_SCALE = 1.5f;

        private int            sortingOrderWin = 1000;
        private int            sortingOrder    = 230;
        private TextMeshPro    prizeText;
        private Transform      tileCenter;
        private GameObject     shine;
        private GameObject     gemIcon;
        private GameObject     coinIcon;
        public  Vector3           prizeTextScale;
        private long count;

        /// <summary>
        /// Sibling index under the parent. It picks the tile's prize config entry and its place in
        /// WheelEngine's sorted list, so reordering tiles in the hierarchy changes their prizes.
        /// </summary>
        public int Position
        {
            get { return transform.GetSiblingIndex(); }
        }

        public int Prize { get; private set; }
        public WheelDataModel BasePrize { get; private set; }

        void Awake()
        {
            prizeTextScale = transform.localScale;
            prizeText      = transform.Find("TextPrize").GetComponent<TextMeshPro>();
            shine          = transform.Find("Shine").gameObject;
            gemIcon        = transform.Find("Icons/Gem").gameObject;
            coinIcon       = transform.Find("Icons/Coin").gameObject;
        }

        public void Init(WheelDataModel basePrize, int prize)
        {
            // Only Gems and Coins have icons, so any other currency type leaves both hidden.
            gemIcon.SetActive(basePrize.prizeType == CurrencyType.Gems);
            coinIcon.SetActive(basePrize.prizeType == CurrencyType.Coins);

            prizeText.text = Helpers.ShortenNumberToString(prize, 10000, false);
            Debug.LogFormat("RouletTile Pos {0} with text: {1}..... {2}", Position, prizeText.text, gameObject.activeInHierarchy);

            Prize = prize;
            BasePrize = basePrize;
        }

        public void PlayWinAnimation(Action onIconAnimationComplete = null)
        {
            shine.SetActive(true);

            prizeText.sortingOrder = sortingOrderWin;

            // Pulses the text up to scale 1.4 and back every 0.4 seconds with no loop limit, so it
            // runs until the tweens on this transform are killed.
            prizeText.transform.DOScale(1.4f, 0.4f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }

        public void PlayLoseAnimation()
        {
            prizeText.DOColor(new Color(1f, 1f, 1f, 0.5f), 0.5f);
        }

        public void SetToDefault()
        {
            shine.SetActive(false);

            prizeText.color = new Color(1f, 1f, 1f, 1f);
            // Stops the endless win pulse first, or it would keep overriding the scale tween
            // below.
            prizeText.transform.DOKill();
            prizeText.sortingOrder = sortingOrderWin;
            prizeText.transform.DOScale(1f, 0.5f);
        }
    }
}
