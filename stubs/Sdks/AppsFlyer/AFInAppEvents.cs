// Stand-in for AFInAppEvents (AppsFlyer Unity plugin): names of the standard in-app events and their values.
public class AFInAppEvents
{
	public const string PURCHASE = "af_purchase";
	public const string CURRENCY = "af_currency";
	public const string REVENUE = "af_revenue";
	public const string QUANTITY = "af_quantity";
}
