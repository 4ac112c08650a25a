// Stand-in for the namespace VoxelBusters.EssentialKit (Essential Kit asset): the client only names it in a `using` line and uses no member,
// so it holds one placeholder type (a namespace from a referenced assembly needs a type to be importable).
namespace VoxelBusters.EssentialKit
{
	public static class Placeholder
	{
	}
}
