// Part of the DOTween stand-in: the offset points of shakes (random, fading) and punches (alternating, decaying);
// a tween walks through them linearly, starting and ending at zero.
using System;
using UnityEngine;

namespace DG.Tweening
{
	internal static class TweenWobble
	{
		static readonly System.Random random = new System.Random(1);

		// strength per axis; a uniform strength takes a random direction, the Vector3 form a random amount on each axis.
		internal static Vector3[] Shake(float duration, Vector3 strength, bool uniform, int vibrato, bool fadeOut)
		{
			int n = Math.Max(2, (int)Math.Round(vibrato * duration));
			var points = new Vector3[n + 1];
			for (int k = 1; k < n; k++)
			{
				float fade = fadeOut ? (float)(n - k) / n : 1f;
				Vector3 r = new Vector3(Next(), Next(), Next());
				if (uniform)
				{
					float len = (float)Math.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z);
					if (len > 0f)
						r = new Vector3(r.x / len, r.y / len, r.z / len);
				}
				points[k] = new Vector3(r.x * strength.x * fade, r.y * strength.y * fade, r.z * strength.z * fade);
			}
			return points;
		}

		internal static Vector3[] Punch(Vector3 punch, float duration, int vibrato, float elasticity)
		{
			int n = Math.Max(2, (int)Math.Round(vibrato * duration) + 1);
			var points = new Vector3[n + 1];
			for (int k = 1; k < n; k++)
			{
				float f = (float)(n - k) / (n - 1) * (k % 2 == 1 ? 1f : -elasticity);
				points[k] = new Vector3(punch.x * f, punch.y * f, punch.z * f);
			}
			return points;
		}

		internal static Vector3 At(Vector3[] points, float p)
		{
			int n = points.Length - 1;
			float f = Math.Max(0f, Math.Min(1f, p)) * n;
			int k = Math.Min(n - 1, (int)f);
			return TweenValues.Lerp(points[k], points[k + 1], f - k);
		}

		static float Next()
		{
			return (float)(random.NextDouble() * 2.0 - 1.0);
		}
	}
}
