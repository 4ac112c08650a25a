/*
 * Supplies one fixed purchase item for a popup: a new model each call, 1500 coins for 0.99.
 */
using UnityEngine;

namespace services
{
    public class IAPWrapper
    {
        public IAPWrapper() {}

        public static Match3Engine.Models.PurchaseItemModel GetPopupPurchaseItem()
        {
            return new Match3Engine.Models.PurchaseItemModel()
            {
                id = "popup item",
                coins = 1500,
                price = 0.99f
            };
        }
    }
}
