namespace Match3Engine.Models
{
    /// <summary>
    /// Purchase item model.
    /// Used as config variable
    /// </summary>
    public class PurchaseItemModel
    {
        public string id;
        public float price;
        public int coins;
    }
}
