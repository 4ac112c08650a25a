/*
 * Fills each wheel tile with its prize from the general configuration and scales coin amounts by a
 * multiplier. It relies on a WheelEngine on the same object.
 */
namespace view.wheel
{
    using controls;
    using Doozy.Engine;
    using Match3Engine;
    using UnityEngine;

    public class WheelData : MonoBehaviour
    {
        private WheelEngine engine;

        void Awake()
        {
            engine = GetComponent<WheelEngine>();
        }

        public void LoadPrizes(float multiplier)
        {
            foreach (var tile in engine.Tiles)
            {
                // tile.Position indexes the config list, so the list needs an entry for every
                // sibling index.
                WheelSlotModel slot = Configurations.general.wheelPrizes[tile.Position];
                WheelDataModel basePrize = new WheelDataModel { index = slot.index, prize = slot.prizeData.coinAmount, prizeType = CurrencyType.Coins };
                int            prize     = basePrize.prize;
                if (basePrize.prizeType == CurrencyType.Coins)
                {
                    // Example: 250 coins at a multiplier of 1.25 gives 312.5, which
                    // Mathf.RoundToInt rounds to the even 312.
                    prize = Mathf.RoundToInt(prize * multiplier);
                }
             
                tile.Init(basePrize, prize);
            }
        }
    }
}
