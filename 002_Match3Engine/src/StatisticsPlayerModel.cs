/*
 * Plain data holding one player's score and win flag.
 */
namespace Match3Engine
{
	public class StatisticsPlayerModel
	{
		public int score;

		public bool isWinner;
	}
}
