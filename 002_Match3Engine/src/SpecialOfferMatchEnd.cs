/*
 * Plain data describing a special offer shown at match end.
 */
namespace Match3Engine
{
	public class SpecialOfferMatchEnd
	{
		public string id;

		public int coinValue;

		public int offerIndex;
	}
}
