// Stand-in for DOTween Pro's TextMesh Pro shortcuts DG.Tweening.ShortcutExtensionsTMPText: colour and fade on TMP_Text.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensionsTMPText
	{
		public static TweenerCore<Color, Color, ColorOptions> DOColor(this TMP_Text target, Color endValue, float duration)
		{
			return TweenValues.Colour(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMP_Text target, float endValue, float duration)
		{
			return TweenValues.Fade(target, () => target.color, c => target.color = c, endValue, duration);
		}
	}
}
