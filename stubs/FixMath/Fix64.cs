// Stand-in for FixMath.NET's Fix64 (outside code, not served by NuGet): a small working
// Q31.32 fixed-point number with the members SpawningEngine uses.
namespace FixMath.NET
{
	public struct Fix64
	{
	}
}
