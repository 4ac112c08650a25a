/*
 * Currency kinds that prizes can be paid in, with fixed numeric values.
 */
namespace Match3Engine
{
    public enum CurrencyType
    {
        Coins = 0,
        Gems = 1,
    }
}
