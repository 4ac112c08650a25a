using System;

namespace Match3Engine.Models
{
	[Serializable]
	public class BonusMissionConfig
	{
	}
}
