using System.Collections.Generic;
using DG.Tweening;
using network;
using UnityEngine;
using UnityEngine.Events;

namespace view.store
{
    public class CoinItemsSection : MonoBehaviour
    {
        private StoreItem[] items;
        private UnityAction<string, MetaGameNetworkResponse> onSuccess;
        private UnityAction<string, MetaGameNetworkResponse> onFailed;

        public void Init(UnityAction<string, MetaGameNetworkResponse> onSuccess, UnityAction<string, MetaGameNetworkResponse> onFailed)
        {
            this.onSuccess = onSuccess;
            this.onFailed = onFailed;

            items = GetComponentsInChildren<StoreItem>(true);
            var coins = controls.Configurations.general.store.coins;
            for (int i = 0; i < items.Length; i++)
            {
                items[i].gameObject.SetActive(i < coins.Length);
                if (i >= coins.Length)
                {
                    continue;
                }
                items[i].SetCoinData(coins[i]);
                items[i].clicked = OnItemClicked;
            }
        }

        private void OnItemClicked(StoreItem item)
        {
            ui.notifications.DisconnectionHandler.IsProhibitShow = true;
            controls.AppManager.Flow.topBar.AutoUpdateCoins = false;
            PurchaseHandler.Instance.Buy(item.Data.id, null, onSuccess, onFailed);
        }

        public void BounceCoinPack(int coinsAmount)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                if (item.gameObject.activeSelf && item.Data != null && item.Data.value >= coinsAmount)
                {
                    item.transform.DOPunchScale(Vector3.one * 0.15f, 0.6f, 6, 0.5f);
                    return;
                }
            }
        }
    }
}
