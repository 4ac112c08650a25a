// Stand-in for DOTween's DG.Tweening.ShortcutExtensions: the tween shortcuts on Transform, Camera and Material,
// and DOKill on any component. The component is the tween's target.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return TweenValues.Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return TweenValues.Axis(target, () => target.position, v => target.position = v, 0, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return TweenValues.Axis(target, () => target.position, v => target.position = v, 1, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return TweenValues.Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return TweenValues.Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return TweenValues.Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return TweenValues.Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
		{
			return TweenValues.Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
		{
			return TweenValues.Axis(target, () => target.localScale, v => target.localScale = v, 1, endValue, duration, false);
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);
		}

		// Fast: the shortest way to the end angles; FastBeyond360: all the way from the start angles; the AxisAdd
		// modes turn by endValue around the world or the local axes.
		static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(Transform target, Func<Quaternion> get, Action<Quaternion> set, Vector3 endValue, float duration, RotateMode mode)
		{
			return DOTween.Make<Quaternion, Vector3, QuaternionOptions>(target, duration, relative =>
			{
				Quaternion startRotation = get();
				if (mode == RotateMode.WorldAxisAdd)
					return p => set(Quaternion.Euler(endValue.x * p, endValue.y * p, endValue.z * p) * startRotation);
				if (mode == RotateMode.LocalAxisAdd)
					return p => set(startRotation * Quaternion.Euler(endValue.x * p, endValue.y * p, endValue.z * p));
				Vector3 start = startRotation.eulerAngles;
				Vector3 change = relative ? endValue : new Vector3(endValue.x - start.x, endValue.y - start.y, endValue.z - start.z);
				if (mode == RotateMode.Fast && !relative)
					change = new Vector3(Shortest(change.x), Shortest(change.y), Shortest(change.z));
				return p => set(Quaternion.Euler(start.x + change.x * p, start.y + change.y * p, start.z + change.z * p));
			});
		}

		static float Shortest(float angle)
		{
			angle %= 360f;
			if (angle > 180f)
				angle -= 360f;
			else if (angle < -180f)
				angle += 360f;
			return angle;
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return TweenValues.Wobble(target, () => target.localScale, v => target.localScale = v, TweenWobble.Punch(punch, duration, vibrato, elasticity), duration, false);
		}

		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			return TweenValues.Wobble(target, () => target.localPosition, v => target.localPosition = v, TweenWobble.Punch(punch, duration, vibrato, elasticity), duration, snapping);
		}

		public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return TweenValues.Wobble(target, () => target.localEulerAngles, v => target.localEulerAngles = v, TweenWobble.Punch(punch, duration, vibrato, elasticity), duration, false);
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			Vector3[] points = TweenWobble.Shake(duration, new Vector3(strength, strength, strength), true, vibrato, fadeOut);
			return TweenValues.Wobble(target, () => target.localPosition, v => target.localPosition = v, points, duration, snapping);
		}

		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			Vector3[] points = TweenWobble.Shake(duration, strength, false, vibrato, fadeOut);
			return TweenValues.Wobble(target, () => target.localPosition, v => target.localPosition = v, points, duration, snapping);
		}

		public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			Vector3[] points = TweenWobble.Shake(duration, new Vector3(strength, strength, strength), true, vibrato, fadeOut);
			return TweenValues.Wobble(target, () => target.localEulerAngles, v => target.localEulerAngles = v, points, duration, false);
		}

		public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			Vector3[] points = TweenWobble.Shake(duration, new Vector3(strength, strength, strength), true, vibrato, fadeOut);
			return TweenValues.Wobble(target, () => target.localScale, v => target.localScale = v, points, duration, false);
		}

		public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			Transform t = target.transform;
			Vector3[] points = TweenWobble.Shake(duration, new Vector3(strength, strength, strength), true, vibrato, fadeOut);
			return TweenValues.Wobble(target, () => t.localPosition, v => t.localPosition = v, points, duration, false);
		}

		public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
		{
			return Jump(target, () => target.position, v => target.position = v, endValue, jumpPower, numJumps, duration, snapping);
		}

		public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
		{
			return Jump(target, () => target.localPosition, v => target.localPosition = v, endValue, jumpPower, numJumps, duration, snapping);
		}

		// Moves to endValue in a straight line while hopping numJumps times jumpPower high.
		static Sequence Jump(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping)
		{
			TweenerCore<Vector3, Vector3, VectorOptions> move = DOTween.Make<Vector3, Vector3, VectorOptions>(target, duration, relative =>
			{
				Vector3 start = get();
				return p =>
				{
					Vector3 v = TweenValues.Lerp(start, endValue, p);
					v.y += jumpPower * Math.Abs((float)Math.Sin(Math.PI * numJumps * p));
					set(TweenValues.Snap(v, snapping));
				};
			}).SetEase(Ease.Linear);
			return DOTween.Sequence().SetTarget(target).Append(move);
		}

		public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			return FollowPath(target, () => target.position, v => target.position = v, path, duration, pathType);
		}

		public static TweenerCore<Vector3, Path, PathOptions> DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			return FollowPath(target, () => target.localPosition, v => target.localPosition = v, path, duration, pathType);
		}

		// The path starts at the current position and goes through the waypoints.
		static TweenerCore<Vector3, Path, PathOptions> FollowPath(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3[] waypoints, float duration, PathType pathType)
		{
			return DOTween.Make<Vector3, Path, PathOptions>(target, duration, relative =>
			{
				var points = new Vector3[waypoints.Length + 1];
				points[0] = get();
				waypoints.CopyTo(points, 1);
				var path = new Path(pathType, points);
				return p => set(path.GetPoint(p));
			});
		}

		public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration)
		{
			return TweenValues.Float(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}
	}
}
