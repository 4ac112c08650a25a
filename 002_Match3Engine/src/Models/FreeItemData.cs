/*
 * Serializable free-item settings: a cooldown and coin prices.
 */
namespace Match3Engine.Models
{
    [System.Serializable]
    public class FreeItemData
    {
		public int cooldown;
		public int coinPrice;
		public int minCoinPrice;
    }
}
