using System;

namespace Match3Engine.Models
{
	/// <summary>Progress towards today's outfit (UserState.dailyOutfitProgress).</summary>
	[Serializable]
	public class DailyOutfitProgressModel
	{
		public int progress;
		public int target;
		public bool claimed;
	}
}
