// Stand-in for BranchUniversalObject (Branch Unity SDK): the content a link opened the app with.
using Newtonsoft.Json;

public class BranchUniversalObject
{
	public BranchContentMetadata metadata = new BranchContentMetadata();

	public string ToJsonString()
	{
		return JsonConvert.SerializeObject(new { metadata = metadata.GetCustomMetadata() });
	}
}
