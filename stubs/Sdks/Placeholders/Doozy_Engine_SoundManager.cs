// Stand-in for the namespace Doozy.Engine.SoundManager (Doozy UI asset, sound manager): the client only names it in a `using` line and uses no member,
// so it holds one placeholder type (a namespace from a referenced assembly needs a type to be importable).
namespace Doozy.Engine.SoundManager
{
	public static class Placeholder
	{
	}
}
