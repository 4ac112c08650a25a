// Stand-in for DOTween's DG.Tweening.Ease: the easing curves (Unset takes the default, OutQuad).
namespace DG.Tweening
{
	public enum Ease
	{
		Unset,
		Linear,
		InSine,
		OutSine,
		InOutSine,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuart,
		OutQuart,
		InQuint,
		InExpo,
		OutExpo,
		InCirc,
		OutCirc,
		InOutCirc,
		OutElastic,
		InBack,
		OutBack,
		InOutBack,
		OutBounce
	}
}
