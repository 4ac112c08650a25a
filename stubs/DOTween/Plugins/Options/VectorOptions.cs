// Stand-in for DOTween's DG.Tweening.Plugins.Options.VectorOptions: names the kind of value a TweenerCore animates.
namespace DG.Tweening.Plugins.Options
{
	public struct VectorOptions
	{
	}
}
