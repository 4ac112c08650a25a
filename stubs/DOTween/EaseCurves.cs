// Stand-in for DOTween's easing equations (DG.Tweening.Core.Easing.EaseManager): maps the linear 0..1 time of a tween to its eased progress.
using System;

namespace DG.Tweening
{
	internal static class EaseCurves
	{
		const float HalfPi = (float)(Math.PI / 2);
		const float TwoPi = (float)(Math.PI * 2);

		internal static float Evaluate(Ease ease, float t, float overshootOrAmplitude, float period)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
				case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
				case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
				case Ease.InQuad: return t * t;
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: t -= 1f; return t * t * t + 1f;
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
				case Ease.InQuart: return t * t * t * t;
				case Ease.OutQuart: t -= 1f; return 1f - t * t * t * t;
				case Ease.InQuint: return t * t * t * t * t;
				case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
				case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
				case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case Ease.OutCirc: t -= 1f; return (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case Ease.InOutCirc:
					t *= 2f;
					if (t < 1f)
						return -0.5f * ((float)Math.Sqrt(Math.Max(0f, 1f - t * t)) - 1f);
					t -= 2f;
					return 0.5f * ((float)Math.Sqrt(Math.Max(0f, 1f - t * t)) + 1f);
				case Ease.OutElastic: return OutElastic(t, overshootOrAmplitude, period);
				case Ease.InBack: return t * t * ((overshootOrAmplitude + 1f) * t - overshootOrAmplitude);
				case Ease.OutBack: t -= 1f; return t * t * ((overshootOrAmplitude + 1f) * t + overshootOrAmplitude) + 1f;
				case Ease.InOutBack:
					float s = overshootOrAmplitude * 1.525f;
					t *= 2f;
					if (t < 1f)
						return 0.5f * (t * t * ((s + 1f) * t - s));
					t -= 2f;
					return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
				case Ease.OutBounce: return OutBounce(t);
				default: return -t * (t - 2f);
			}
		}

		static float OutElastic(float t, float amplitude, float period)
		{
			if (t <= 0f || t >= 1f)
				return t <= 0f ? 0f : 1f;
			if (period == 0f)
				period = 0.3f;
			float s;
			if (amplitude < 1f)
			{
				amplitude = 1f;
				s = period / 4f;
			}
			else
				s = period / TwoPi * (float)Math.Asin(1f / amplitude);
			return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * TwoPi / period) + 1f;
		}

		static float OutBounce(float t)
		{
			if (t < 1f / 2.75f)
				return 7.5625f * t * t;
			if (t < 2f / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return 7.5625f * t * t + 0.75f;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return 7.5625f * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}
}
