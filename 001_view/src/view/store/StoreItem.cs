/*
 * Two store tiles. StoreItem shows a coin pack: its amount floored and rounded to a step of 25,
 * its localized price and optional green and red badges, and it reports taps through its clicked
 * callback. StorePiggyItem shows one chest tier with its coin price, tier art and sale badge, and
 * on tap opens the chest-details popup with its model. StoreItem finds its children lazily in
 * Init, which SetCoinData calls itself; StorePiggyItem finds them in Awake.
 */
using System;
using System.Dynamic;
using DG.Tweening;
using Match3Engine;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityToolbag;
using utils;

namespace view.store
{
    public class StoreItem : MonoBehaviour
    {
        /// <summary>
        /// Displayed coin amounts are rounded to multiples of this with Helpers.RoundToStep.
        /// </summary>
        private const int ROUND_STEPS = 25;
        private bool init;
        private Image iconImage;
        private TMP_Text itemValue;
        private TextMeshProUGUI itemPrice;

        private GameObject greenBadge;
        private GameObject redBadge;

        /// <summary>
        /// Called with this tile when its button is pressed; with no listener, the press does
        /// nothing.
        /// </summary>
        public Action<StoreItem> clicked;

        public ItemType type = ItemType.Case;

        public enum ItemType
        {
            Stack,
            Sack,
            Case,
            Wheelbarrow,
            Truckload,
            Mountain
        }

        public StoreItemData Data { get; set; }

        public void SetCoinData(StoreItemData data){
            Init();

            Data = data;
            // The fraction is dropped before step rounding, so 1234.9 becomes 1234.
            int rawValue = Mathf.FloorToInt((float)data.value);
            int actualValue = Helpers.RoundToStep(rawValue, ROUND_STEPS);

            itemValue.text = Helpers.AddCommasToNumber(actualValue);
            if (itemPrice != null)
            {
                itemPrice.text = data.localizedPriceString;
            }

            // Only null hides a badge; an empty string still shows it, with blank text.
            if (data.greenBadgeText != null)
            {
                greenBadge.SetActive(true);
                greenBadge.GetComponentInChildren<TMP_Text>().text = data.greenBadgeText;
            }
            else
            {
                greenBadge.SetActive(false);
            }
            if (data.redBadgeText != null)
            {
                redBadge.SetActive(true);
                redBadge.GetComponentInChildren<TMP_Text>().text = data.redBadgeText;
            }
            else
            {
                redBadge.SetActive(false);
            }
        }

        private void OnButtonClick()
        {
            clicked?.Invoke(this);
        }

        public void Init() {
            // The guard stops repeated SetCoinData calls from adding duplicate click listeners.
            if (!init) {
                iconImage = transform.Find("InnerBg/Icon").GetComponent<Image>();
                itemValue = transform.Find("ItemValue").GetComponent<TMP_Text>();
                itemPrice = transform.Find("PriceButton/Text").GetComponent<TextMeshProUGUI>();
                greenBadge = transform.Find("Deals/Best").gameObject;
                redBadge = transform.Find("Deals/Popular").gameObject;
                GetComponent<Button>().onClick.AddListener(OnButtonClick);
                init = true;
            }
        }
    }

    public class StorePiggyItem : MonoBehaviour
    {
        TextMeshProUGUI titleText;
        TextMeshProUGUI priceText;

        public ChestTierModel Data { get; private set; }

        /// <summary>
        /// Set relies on this having run, since it writes priceText without a null check.
        /// </summary>
        private void Awake()
        {
            titleText = transform.Find("ItemName").GetComponent<TextMeshProUGUI>();
            priceText = transform.Find("PriceButton/Text").GetComponent<TextMeshProUGUI>();
            GetComponent<Button>().onClick.AddListener(OnButtonClick);
        }

        void OnButtonClick()
        {
            // The popup is reached by navigating the app flow, and then it receives this tile's
            // chest model.
            var popupDetails = controls.AppManager.Instance.flow.GoToPlace(services.AppPlace.PopupChestDetails).GetComponent<ui.screens.PopupChestDetails>();
            popupDetails.Init(Data);
        }

        public void Set(ChestTierModel chestModel)
        {
            Data = chestModel;

            if (titleText != null)
            {
                titleText.text = chestModel.name;
            }
            // TextMeshPro rich text: an enlarged inline coin sprite, followed by the price.
            priceText.text = $"<size=52><sprite name=large_coin></size> {chestModel.coinPrice}";

            string chestTierName = Data.tier.ToString();
            // Only the InnerBg child whose name equals the tier's name stays active; all its
            // siblings are hidden.
            foreach (Transform item in transform.Find("InnerBg"))
            {
                item.gameObject.SetActive(item.name == chestTierName);
            }

            // The enum name is the tier followed by "Chest", and Enum.Parse throws if no such
            // value exists.
            Chest chest = PrefabManager.GetPrefab<Chest>((utils.PrefabTypes.Chest)Enum.Parse(typeof(utils.PrefabTypes.Chest), $"{chestModel.tier}Chest"));
            Destroy(chest.gameObject);

            Transform saleBadge = transform.Find("SaleBadge");
            // Null or empty sale text hides this badge, while StoreItem's badges check only for
            // null.
            if (!string.IsNullOrEmpty(chestModel.saleText))
            {
                saleBadge.gameObject.SetActive(true);
                saleBadge.GetComponentInChildren<TMP_Text>().text = chestModel.saleText;
            }
            else
            {
                saleBadge.gameObject.SetActive(false);
            }
        }

    }
}
