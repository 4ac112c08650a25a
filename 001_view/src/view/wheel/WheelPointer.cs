namespace view.wheel
{
    using DG.Tweening;
    using UnityEngine;

    public class WheelPointer : MonoBehaviour
    {
        private const string FAKE_HIT_TWEEN_ID = "WheelPointerFakeHit";

        public bool isFakeAnimation { get; private set; }

        private bool motorEnabled;
        private Quaternion restRotation;

        void Awake()
        {
            restRotation = transform.localRotation;
        }

        public void Init()
        {
            StopFakeHitAnimation();
            transform.localRotation = restRotation;
            EnableMotor();
        }

        // The motor pulls the pointer back to its rest angle after the pegs push it aside.
        public void EnableMotor()
        {
            motorEnabled = true;
        }

        public void DisableMotor()
        {
            motorEnabled = false;
        }

        void Update()
        {
            if (motorEnabled && !isFakeAnimation)
            {
                transform.localRotation = Quaternion.Lerp(transform.localRotation, restRotation, Mathf.Clamp01(10f * Time.deltaTime));
            }
        }

        public void StartFakeHitAnimation()
        {
            isFakeAnimation = true;
            transform.DOLocalRotate(new Vector3(0, 0, 20f), 0.05f).SetRelative().SetLoops(-1, LoopType.Yoyo).SetId(FAKE_HIT_TWEEN_ID);
        }

        public void StopFakeHitAnimation()
        {
            isFakeAnimation = false;
            DOTween.Kill(FAKE_HIT_TWEEN_ID);
            transform.localRotation = restRotation;
        }
    }
}
