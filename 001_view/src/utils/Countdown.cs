using System;
using network;
using UnityEngine;

namespace utils
{
    /// <summary>
    /// Counts down to a server time, reporting the seconds left (and their text) every second.
    /// </summary>
    public class Countdown : MonoBehaviour
    {
        public Action<int, string> onCountdownUpdate;
        public Action onCountdownComplete;

        public bool IsCounting { get; private set; }

        private int targetTime;
        private bool showSeconds;
        private int lastSecondsLeft = -1;

        /// <param name="targetServerTime">server time (seconds) at which the countdown ends</param>
        /// <param name="showSeconds">whether the text shows seconds</param>
        public void StartCountdown(int targetServerTime, bool showSeconds = true)
        {
            targetTime = targetServerTime;
            this.showSeconds = showSeconds;
            lastSecondsLeft = -1;
            IsCounting = true;
            Tick();
        }

        public void StopCounting()
        {
            IsCounting = false;
        }

        private void Update()
        {
            if (IsCounting)
            {
                Tick();
            }
        }

        private void Tick()
        {
            int secondsLeft = Mathf.Max(0, targetTime - MetaGameServerManager.Instance.EstimatedServerTime);
            if (secondsLeft == lastSecondsLeft)
            {
                return;
            }
            lastSecondsLeft = secondsLeft;

            if (onCountdownUpdate != null)
            {
                onCountdownUpdate(secondsLeft, Helpers.SecondsToTimerString4(secondsLeft, showSeconds));
            }
            if (secondsLeft == 0)
            {
                IsCounting = false;
                if (onCountdownComplete != null)
                {
                    onCountdownComplete();
                }
            }
        }
    }
}
