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
                WheelDataModel basePrize = Configurations.general.wheelPrizes[tile.Position];
                int            prize     = basePrize.prize;
                if (basePrize.prizeType == CurrencyType.COIN)
                {
                    prize = Mathf.RoundToInt(prize * multiplier);
                }
             
                tile.Init(basePrize, prize);
            }
        }
    }
}
