// Stand-in for DOTween's DG.Tweening.Plugins.Options.QuaternionOptions: names the kind of value a TweenerCore animates.
namespace DG.Tweening.Plugins.Options
{
	public struct QuaternionOptions
	{
	}
}
