// Stand-in for UnityEngine.Purchasing.ProductDefinition (Unity IAP): a product's id and kind.
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}

		public string id { get; private set; }
		public ProductType type { get; private set; }
	}
}
