using System;

namespace Match3Engine.Models
{
	/// <summary>
	/// Settings of the bots' analyzers (AIAnalyzer.Init).
	/// </summary>
	[Serializable]
	public class AIModel
	{
		/// <summary>Simulated visits the MCTS analyzer spends on one decision.</summary>
		public int mctsIterations = 150;

		/// <summary>Random moves played after the visited move in each MCTS playout.</summary>
		public int mctsDepth = 2;

		/// <summary>Share (percent) of the best next move that the Advanced analyzer adds (own move) or subtracts (opponent's).</summary>
		public int lookAheadPercent = 50;
	}
}
