using System;

namespace Match3Engine.Models
{
	[Serializable]
	public class GemsWeightsModel
	{
		const int TOTAL_WEIGHT = 100;

		public int Blue;
		public int Orange;
		public int Green;
		public int Red;
		public int Yellow;
		public int Purple;
		public int White;

		public void NormalizeValues()
		{
			int sum = Blue + Orange + Green + Red + Yellow + Purple + White;
			if (sum == 0)
				return;
			Blue = Blue * TOTAL_WEIGHT / sum;
			Orange = Orange * TOTAL_WEIGHT / sum;
			Green = Green * TOTAL_WEIGHT / sum;
			Red = Red * TOTAL_WEIGHT / sum;
			Yellow = Yellow * TOTAL_WEIGHT / sum;
			Purple = Purple * TOTAL_WEIGHT / sum;
			White = White * TOTAL_WEIGHT / sum;
		}

		public GemsWeightsModel Clone()
		{
			return MemberwiseClone() as GemsWeightsModel;
		}
	}
}
