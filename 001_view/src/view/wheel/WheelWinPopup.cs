namespace view.wheel
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    public class WheelWinPopup : MonoBehaviour
    {
        public event Action clicked;

        private Button button;

        void Awake()
        {
            button = GetComponentInChildren<Button>(true);
            button.onClick.AddListener(() =>
            {
                button.interactable = false;
                clicked?.Invoke();
            });
        }

        public void Init()
        {
            transform.DOKill();
            transform.localScale = Vector3.zero;
            gameObject.SetActive(false);
            button.interactable = true;
        }
    }
}
