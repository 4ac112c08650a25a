using DG.Tweening;
using UnityEngine;

namespace view
{
    /// <summary>
    /// Dark overlay over the board while an ability plays, with see-through masks on the acting player's podium and helper button
    /// </summary>
    public class Darkness : MonoBehaviour
    {
        private const float DARK_ALPHA = 0.7f;

        private SpriteRenderer background;
        private Transform podiumMaskLeft;
        private Transform podiumMaskRight;
        private Transform buttonMask;
        private bool isLeft;

        private void Awake()
        {
            background = transform.Find("Background").GetComponent<SpriteRenderer>();
            podiumMaskLeft = transform.Find("PodiumMaskLeft");
            podiumMaskRight = transform.Find("PodiumMaskRight");
            buttonMask = transform.Find("ButtonMask");
        }

        public void EnablePodiumMask()
        {
            podiumMaskLeft.gameObject.SetActive(isLeft);
            podiumMaskRight.gameObject.SetActive(!isLeft);
        }

        public Tween Darken(float duration, bool isLeft, float maskSize, Transform boardAbilityBtn, bool showPodiumMask)
        {
            this.isLeft = isLeft;
            DOTween.Kill(transform);
            gameObject.SetActive(true);

            podiumMaskLeft.gameObject.SetActive(false);
            podiumMaskRight.gameObject.SetActive(false);
            if (showPodiumMask)
            {
                EnablePodiumMask();
            }
            (isLeft ? podiumMaskLeft : podiumMaskRight).localScale = Vector3.one * maskSize;

            buttonMask.gameObject.SetActive(boardAbilityBtn != null);
            if (boardAbilityBtn != null)
            {
                buttonMask.position = boardAbilityBtn.position;
            }

            background.color = new Color(0, 0, 0, 0);
            return background.DOFade(DARK_ALPHA, duration).SetTarget(transform);
        }

        public Tween Fade(float duration, bool isLeft)
        {
            DOTween.Kill(transform);
            return background.DOFade(0, duration).SetTarget(transform).OnComplete(() => gameObject.SetActive(false));
        }
    }
}
