/*
 * Property-based record of one daily mission: config id, title, target and progress, expiry value,
 * coin and star prizes, and whether it is claimed.
 */
namespace Match3Engine.Models
{
	public class DailyMissionModel
	{
		public string dailyMissionConfigId { get; set; }
		public string title { get; set; }
		public int target { get; set; }
		public int progress { get; set; }
		public int expireAt { get; set; }
		public int coinsPrize { get; set; }
		public int starsPrize { get; set; }
		public bool isClaimed { get; set; }
	}
}
