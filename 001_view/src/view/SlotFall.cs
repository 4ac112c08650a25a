using System;
using DG.Tweening;
using UnityEngine;

namespace view
{
    /// <summary>
    /// Drops a slot to the row set as its target, with a small bounce on landing
    /// </summary>
    public class SlotFall : MonoBehaviour
    {
        private const float FALL_SPEED = 12f;
        private const float BOUNCE_HEIGHT = 0.1f;
        private const float BOUNCE_DURATION = 0.2f;

        public Action onComplete;

        public bool IsFalling { get; private set; }

        private float? targetY;
        private Tween bounceTween;

        public void SetTarget(float y)
        {
            targetY = y;
        }

        /// <summary>
        /// Starts the fall to the target (after delay, unless it is the first of its column)
        /// </summary>
        /// <returns>false when there is no target to fall to</returns>
        public bool Fall(float delay, bool immediate)
        {
            if (targetY == null)
            {
                return false;
            }

            float target = targetY.Value;
            targetY = null;
            IsFalling = true;
            StopBounce();

            float duration = Mathf.Max(0.05f, Mathf.Abs(transform.position.y - target) / FALL_SPEED);
            transform.DOMoveY(target, duration)
                .SetDelay(immediate ? 0 : delay)
                .SetEase(Ease.InQuad)
                .OnComplete(() =>
                {
                    IsFalling = false;
                    bounceTween = transform.DOMoveY(target + BOUNCE_HEIGHT, BOUNCE_DURATION / 2).SetLoops(2, LoopType.Yoyo);
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            return true;
        }

        public void StopBounce()
        {
            if (bounceTween != null)
            {
                bounceTween.Kill(true);
                bounceTween = null;
            }
        }
    }
}
