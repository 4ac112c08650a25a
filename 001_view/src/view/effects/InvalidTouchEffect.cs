/*
 * Moves a text label to an anchored position, punches it upward, waits, fades the text to clear
 * and then hides the object. Calls made while a run is still going are ignored.
 */
using UnityEngine;
using DG.Tweening;
using utils;
using TMPro;

namespace view.effects
{
    public class InvalidTouchEffect : MonoBehaviour
    {
        TextMeshProUGUI textName;

        Color textColor;

        Tween tween;

        public float time = 1;
        public float timeBeforeFade = 0.5f;
        public float timeFade = 0.25f;
        public float left = 50;
        public int vibrato = 2;
        public float elasticity = 0.5f;

        private void Awake()
        {
            textName = transform.Find("Container/Text").GetComponent<TextMeshProUGUI>();
            // The starting colour is kept so each run can restore it after the previous fade to
            // clear.
            textColor = textName.color;
            gameObject.SetActive(false);

        }
        public void Animate(Vector3 position, string name) {
            
            if (tween != null && !tween.IsComplete()) {
                return;
            }
            
            gameObject.SetActive(true);

            transform.GetComponent<RectTransform>().anchoredPosition = position;
            textName.color = textColor;

            // This is reached only when there is no tween or a finished one.
            if (tween != null) {
                tween.Kill();
            }
		
            Sequence sequence = DOTween.Sequence();
            // With the defaults the run lasts time + timeBeforeFade + timeFade = 1 + 0.5 + 0.25 =
            // 1.75 s.
            sequence.Append(transform.DOPunchPosition(Vector3.up * left, time, vibrato, elasticity));
            sequence.AppendInterval(timeBeforeFade);
            sequence.Append(textName.DOColor(Color.clear, timeFade));
            sequence.OnComplete(() =>
            {
                // Clearing the field lets the next Animate call start a new run.
                tween = null;
                gameObject.SetActive(false);
            });
            
            tween = sequence;
        }
    }
}
