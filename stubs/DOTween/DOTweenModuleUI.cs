// Stand-in for DOTween's UI module DG.Tweening.DOTweenModuleUI: shortcuts on CanvasGroup, uGUI graphics (Image, Text)
// and RectTransform.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class DOTweenModuleUI
	{
		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return TweenValues.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
		{
			return TweenValues.Colour(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
		{
			return TweenValues.Fade(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
		{
			return TweenValues.Float(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Make<Vector2, Vector2, VectorOptions>(target, duration, relative =>
			{
				float start = target.anchoredPosition.y;
				float end = relative ? start + endValue : endValue;
				return p =>
				{
					Vector2 v = target.anchoredPosition;
					v.y = TweenValues.Snap(TweenValues.Lerp(start, end, p), snapping);
					target.anchoredPosition = v;
				};
			});
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make<Vector2, Vector2, VectorOptions>(target, duration, relative =>
			{
				Vector2 start = target.sizeDelta;
				Vector2 end = relative ? new Vector2(start.x + endValue.x, start.y + endValue.y) : endValue;
				return p =>
				{
					Vector2 v = TweenValues.Lerp(start, end, p);
					target.sizeDelta = new Vector2(TweenValues.Snap(v.x, snapping), TweenValues.Snap(v.y, snapping));
				};
			});
		}
	}
}
