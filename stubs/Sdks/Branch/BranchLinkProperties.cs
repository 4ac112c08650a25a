// Stand-in for BranchLinkProperties (Branch Unity SDK): the parameters of the link the app was opened with.
using System.Collections.Generic;
using Newtonsoft.Json;

public class BranchLinkProperties
{
	public Dictionary<string, string> controlParams = new Dictionary<string, string>();

	public string ToJsonString()
	{
		return JsonConvert.SerializeObject(new { controlParams });
	}
}
