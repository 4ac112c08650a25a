using controls;
using network;
using TMPro;
using UnityEngine;
using utils;

namespace ui
{
    public class OnFireStatus : MonoBehaviour
    {
        public OnFireState currentState { get; private set; }

        private Countdown countdown;
        private TMP_Text timeText;

        private void Awake()
        {
            timeText = transform.Find("TimeText").GetComponent<TMP_Text>();
            countdown = GetComponent<Countdown>();
            countdown.onCountdownUpdate += (time, text) => timeText.text = text;
            countdown.onCountdownComplete += UpdateState;
            UpdateState();
        }

        public void UpdateState()
        {
            int onFireEndTime = MainUser.Instance.GetUserState().onFireEndTime;
            currentState = onFireEndTime > MetaGameServerManager.Instance.EstimatedServerTime ? OnFireState.Active : OnFireState.Inactive;
            gameObject.SetActive(currentState == OnFireState.Active);
            if (currentState == OnFireState.Active)
            {
                countdown.StartCountdown(onFireEndTime, true);
            }
        }
    }
}
