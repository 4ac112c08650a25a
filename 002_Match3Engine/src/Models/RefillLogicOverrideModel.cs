using System;

namespace Match3Engine.Models
{
	[Serializable]
	public class RefillLogicOverrideModel
	{
		public int preventMatchChance;
		public int preventComboChance;
	}
}
