/*
 * Shows a prize label on an arrow that sways sideways while visible, and fades both out before the
 * object is deactivated.
 */
namespace view.wheel
{
    using DG.Tweening;
    using TMPro;
    using UnityEngine;
    using UnityEngine.U2D;

    public class WheelArrow : MonoBehaviour
    {
        private TextMeshPro    textPrizes;
        private Transform      arrow;
        private SpriteRenderer arrowSprite;

        void Awake()
        {
            arrow       = transform.Find("Arrow");
            arrowSprite = arrow.GetComponentInChildren<SpriteRenderer>();
            textPrizes  = arrow.transform.Find("Text").GetComponent<TextMeshPro>();
        }

        public void Show(string text)
        {
            gameObject.SetActive(true);

            arrowSprite.color           = Color.white;
            textPrizes.text             = text;
            textPrizes.color            = Color.white;
            arrow.transform.localPosition = Vector3.zero;

            // Kills any earlier sway so repeated Show calls don't stack tweens. The new sway moves
            // between local x 0 and -1 over 1.5 seconds, forever.
            arrow.transform.DOKill();
            arrow.transform.DOLocalMoveX(-1, 1.5f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

        }

        public void Hide()
        {
            // An already hidden object skips the fade, so Hide can be called repeatedly.
            if (!gameObject.activeSelf) return;

            textPrizes.DOColor(Color.clear, 0.25f);
            arrowSprite.DOColor(Color.clear, 0.25f)
                       .OnComplete(() =>
                           {
                               // The sway loops forever, so it has to be killed here once both
                               // 0.25 second fades have finished.
                               DOTween.Kill(arrow.transform);
                               gameObject.SetActive(false);
                           });

        }
    }
}
