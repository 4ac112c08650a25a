/*
 * Empties a border-shaped fill image as a countdown and invokes timedUp when the time runs out.
 * StartCounting splits the total time across five segments in proportion to the lengths of the
 * rectangle's edges. Update maps elapsed time to a fill by interpolating between fixed fill marks
 * within the current segment. StopCounting, also called on destroy, kills the timer without firing
 * the callback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ui
{
    public class RematchTimer : MonoBehaviour
    {
        public Action timedUp;

        private Tween declineTimer = null;
        private Image countdownImage;
        /// <summary>
        /// Fill reached at the end of each of the five segments, in the same order as
        /// segmentPoints.
        /// </summary>
        private float[] segmentsFillAmount = new float[] {0.14f, 0.36f, 0.65f, 0.86f, 1f};
        private List<float> timePerSegment;
        private List<float> commulativeTimePerSegment;
        private bool isStarted = false;

        private void Awake()
        {
            countdownImage = GetComponent<Image>();
        }

        private void Update()
        {
            if (!isStarted)
                return;

            if (declineTimer != null)
            {
                var currElapsed = declineTimer.Elapsed(true);
                int currSegment = 0;
                // Stops at the first segment whose cumulative end time is still ahead of the
                // elapsed time.
                for (; currSegment < commulativeTimePerSegment.Count; currSegment++)
                {
                    if (currElapsed < commulativeTimePerSegment[currSegment])
                    {
                        break;
                    }
                }

                var currSegmentFillAmount = segmentsFillAmount[currSegment];
                var prevSegmentFillAmount = currSegment == 0 ? 0f : segmentsFillAmount[currSegment - 1];
                var prevSegmentElapsed = currSegment == 0 ? 0f : commulativeTimePerSegment[currSegment - 1];
                var currSegmentTime = timePerSegment[currSegment];
                // Example with a 200 by 100 rect and 6 s: segment times are 1, 1, 2, 1, 1, with
                // cumulative ends 1, 2, 4, 5, 6. At 3 s the segment is index 2 and alpha is (3 -
                // 2) / 2 = 0.5, so fill lerps from 0.36 to 0.65 to give 0.505, and the image shows
                // 0.495.
                var alpha = ((currElapsed - prevSegmentElapsed) / currSegmentTime);
                var fill = Mathf.Lerp(prevSegmentFillAmount, currSegmentFillAmount, alpha);
                if (!declineTimer.IsComplete())
                {
                    var clampedFillAmount = Mathf.Clamp((1 - fill), 0, 1);
                    countdownImage.fillAmount = clampedFillAmount;
                }
            }
            else
            {
                // Once stopped after starting, the image stays empty.
                countdownImage.fillAmount = 0;
            }
        }

        private void OnDestroy()
        {
            StopCounting();
        }

        public void StartCounting(float time)
        {
            StartDeclineTimer(time);
        }

        public void Hide()
        {
            countdownImage.DOColor(Color.clear, .25f);
        }

        public void StopCounting()
        {
            if (declineTimer != null)
            {
                declineTimer.Kill(false);
                declineTimer = null;
            }
        }

        private void StartDeclineTimer(float time)
        {
            Debug.Log("Rematch - StartDeclineTimer " + time);
            isStarted = true;
            StopCounting();
            timePerSegment = new List<float>();
            commulativeTimePerSegment = new List<float>();
            // Perimeter, truncated to an int, so timeFrac is seconds per unit of border length.
            var contourPoints = (int) (countdownImage.rectTransform.rect.width * 2 + countdownImage.rectTransform.rect.height * 2);
            var timeFrac = time / contourPoints;
            var segmentPoints = new float[]
            {
                countdownImage.rectTransform.rect.width / 2,
                countdownImage.rectTransform.rect.height,
                countdownImage.rectTransform.rect.width,
                countdownImage.rectTransform.rect.height,
                countdownImage.rectTransform.rect.width / 2
            };
            float currCommulativeTime = 0;
            foreach (var segment in segmentPoints)
            {
                var segmentTime = timeFrac * segment;
                timePerSegment.Add(segmentTime);
                currCommulativeTime += segmentTime;
                commulativeTimePerSegment.Add(currCommulativeTime);
            }

            // The callback runs only when the delay completes, so a Kill from StopCounting skips
            // it.
            declineTimer = DOVirtual.DelayedCall(time, () => { timedUp(); });
        }
    }
}
