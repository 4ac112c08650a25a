/*
 * One wheel slot: its index, prize amount and currency; an unset prizeType is Coins.
 */
using Match3Engine;


namespace Match3Engine
{
    public class WheelDataModel
    {
        public int index;
        public int prize;
        public CurrencyType prizeType;
    }
}
