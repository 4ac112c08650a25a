// Part of the DOTween stand-in: value arithmetic (unclamped lerps, so eases may overshoot and incremental loops go on)
// and the makers of the common value tweens that the shortcut extensions share.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	internal static class TweenValues
	{
		internal static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		internal static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
		}

		internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
		}

		internal static Color Lerp(Color a, Color b, float t)
		{
			return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
		}

		internal static Vector3 Add(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		internal static float Snap(float v, bool snapping)
		{
			return snapping ? (float)Math.Round(v) : v;
		}

		internal static Vector3 Snap(Vector3 v, bool snapping)
		{
			return snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
		}

		internal static float Get(Vector3 v, int axis)
		{
			return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
		}

		internal static Vector3 With(Vector3 v, int axis, float value)
		{
			if (axis == 0)
				v.x = value;
			else if (axis == 1)
				v.y = value;
			else
				v.z = value;
			return v;
		}

		internal static TweenerCore<float, float, FloatOptions> Float(object target, Func<float> get, Action<float> set, float endValue, float duration)
		{
			return DOTween.Make<float, float, FloatOptions>(target, duration, relative =>
			{
				float start = get();
				float end = relative ? start + endValue : endValue;
				return p => set(Lerp(start, end, p));
			});
		}

		internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration, bool snapping)
		{
			return DOTween.Make<Vector3, Vector3, VectorOptions>(target, duration, relative =>
			{
				Vector3 start = get();
				Vector3 end = relative ? Add(start, endValue) : endValue;
				return p => set(Snap(Lerp(start, end, p), snapping));
			});
		}

		// Tweens one axis; the other axes keep whatever they hold at each step (so X and Y tweens can run together).
		internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(object target, Func<Vector3> get, Action<Vector3> set, int axis, float endValue, float duration, bool snapping)
		{
			return DOTween.Make<Vector3, Vector3, VectorOptions>(target, duration, relative =>
			{
				float start = Get(get(), axis);
				float end = relative ? start + endValue : endValue;
				return p => set(With(get(), axis, Snap(Lerp(start, end, p), snapping)));
			});
		}

		internal static TweenerCore<Color, Color, ColorOptions> Colour(object target, Func<Color> get, Action<Color> set, Color endValue, float duration)
		{
			return DOTween.Make<Color, Color, ColorOptions>(target, duration, relative =>
			{
				Color start = get();
				Color end = relative ? new Color(start.r + endValue.r, start.g + endValue.g, start.b + endValue.b, start.a + endValue.a) : endValue;
				return p => set(Lerp(start, end, p));
			});
		}

		// Tweens the alpha only; the colour keeps whatever it holds at each step.
		internal static TweenerCore<Color, Color, ColorOptions> Fade(object target, Func<Color> get, Action<Color> set, float endValue, float duration)
		{
			return DOTween.Make<Color, Color, ColorOptions>(target, duration, relative =>
			{
				float start = get().a;
				float end = relative ? start + endValue : endValue;
				return p =>
				{
					Color c = get();
					c.a = Lerp(start, end, p);
					set(c);
				};
			});
		}

		// Offsets that follow a list of points (a shake or a punch) from the start value and back to it.
		internal static Tweener Wobble(object target, Func<Vector3> get, Action<Vector3> set, Vector3[] points, float duration, bool snapping)
		{
			return DOTween.Make<Vector3, Vector3, VectorOptions>(target, duration, relative =>
			{
				Vector3 start = get();
				return p => set(Snap(Add(start, TweenWobble.At(points, p)), snapping));
			});
		}
	}
}
