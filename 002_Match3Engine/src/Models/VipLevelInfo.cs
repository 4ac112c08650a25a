/*
 * Per-level record holding a name and float multipliers for xp, free coins, gifts, tokens, spins
 * and store coins, plus a daily spins value.
 */
namespace Match3Engine.Models
{
	public class VipLevelInfo
	{
		public string name;
		public float xpMul;
        public float freeCoinsMul;
        public float giftsMul;
        public float tokensMul;
		public float dailySpins;
		public float spinsMul;
		public float coinsStoreMul;
    }
}
