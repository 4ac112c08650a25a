/*
 * Value bundle of deceleration settings: timings, end velocity, slot count and a DOTween easing
 * curve, with no behaviour.
 */
namespace view.wheel
{
    using System;
    using DG.Tweening;
    using UnityEngine;

    [Serializable]
    public struct SlowdownParams
    {
        public float Duration { get; set; }
        public float EndVelocity { get; set; }
        public int SlotsCount { get; set; }
        public float EndTime { get; set; }
        public float EndDuration { get; set; }
        public Ease Ease { get; set; }
    }
}
