// Stand-in for DOTween's callback delegates DG.Tweening.TweenCallback and TweenCallback<T>.
namespace DG.Tweening
{
	public delegate void TweenCallback();

	public delegate void TweenCallback<in T>(T value);
}
