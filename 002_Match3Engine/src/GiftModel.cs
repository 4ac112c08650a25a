/*
 * Plain data holder for a gift record: a claimed flag, user identity fields, a numeric time and an
 * amount.
 */
namespace Match3Engine
{
    public class GiftModel
    {
        public bool IsClaimed { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string UserUrl { get; set; }
        public long Time { get; set;}
        public int Amount { get; set; }

        public GiftModel()
        {}
    }
}
