// Stand-in for DOTween's getter/setter delegates DG.Tweening.Core.DOGetter<T> and DOSetter<T>, used by DOTween.To.
namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);
}
