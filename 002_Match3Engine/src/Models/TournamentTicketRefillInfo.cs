/*
 * Plain data for a ticket refill: a discount string and a price.
 */
namespace Match3Engine.Models
{
	public class TournamentTicketRefillInfo
	{
		public string discount;
		public int price;
	}
}
