// Stand-in for DOTween's DG.Tweening.Plugins.Core.PathCore.Path: a path through waypoints (straight segments or a
// Catmull-Rom curve), walked at constant speed by segment length.
using System;
using UnityEngine;

namespace DG.Tweening.Plugins.Core.PathCore
{
	public class Path
	{
		readonly PathType type;
		readonly Vector3[] points;
		readonly float[] ends;

		internal Path(PathType type, Vector3[] points)
		{
			this.type = type;
			this.points = points;
			ends = new float[points.Length];
			for (int i = 1; i < points.Length; i++)
			{
				Vector3 a = points[i - 1], b = points[i];
				float dx = b.x - a.x, dy = b.y - a.y, dz = b.z - a.z;
				ends[i] = ends[i - 1] + (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
			}
		}

		internal Vector3 GetPoint(float perc)
		{
			int last = points.Length - 1;
			if (last < 1 || ends[last] <= 0f)
				return points[last];
			float d = perc * ends[last];
			int i = 1;
			while (i < last && d > ends[i])
				i++;
			float t = (d - ends[i - 1]) / Math.Max(1e-6f, ends[i] - ends[i - 1]);
			if (type == PathType.Linear)
				return new Vector3(Mix(points[i - 1].x, points[i].x, t), Mix(points[i - 1].y, points[i].y, t), Mix(points[i - 1].z, points[i].z, t));
			Vector3 p0 = points[Math.Max(0, i - 2)], p1 = points[i - 1], p2 = points[i], p3 = points[Math.Min(last, i + 1)];
			return new Vector3(CatmullRom(p0.x, p1.x, p2.x, p3.x, t), CatmullRom(p0.y, p1.y, p2.y, p3.y, t), CatmullRom(p0.z, p1.z, p2.z, p3.z, t));
		}

		static float Mix(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		static float CatmullRom(float p0, float p1, float p2, float p3, float t)
		{
			return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t + (3f * p1 - p0 - 3f * p2 + p3) * t * t * t);
		}
	}
}
