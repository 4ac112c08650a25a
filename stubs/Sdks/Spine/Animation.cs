// Stand-in for Spine.Animation (spine-csharp runtime): a named animation. No skeleton data is shipped, so every
// animation lasts a nominal second.
namespace Spine
{
	public class Animation
	{
		public Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}

		public string Name { get; private set; }
		public float Duration { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
