// Stand-in for BranchContentMetadata (Branch Unity SDK): custom key/values of a link's content.
using System.Collections.Generic;

public class BranchContentMetadata
{
	readonly Dictionary<string, string> customMetadata = new Dictionary<string, string>();

	public Dictionary<string, string> GetCustomMetadata()
	{
		return customMetadata;
	}
}
