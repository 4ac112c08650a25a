/*
 * Pops a running score label: Animate shows the object, counts its text from the displayed number
 * up to the new score, and punches, grows and tilts it; Hide fades both texts and then destroys
 * the object. Each Animate call kills the previous one without completing it, so repeated scores
 * keep counting from whatever value is on screen.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace view.effects {
  public class ScoreAccumulator : MonoBehaviour {
    public float duration;
    public float rotation;
    public float maxSize = 1;
    public float minSize = 4;
    public float scoreSizeRatio = 0.05f;
    private TextMeshProUGUI textScore, textPoints;
    private Sequence currentScoreSequence;
    private int currentScore;
    private void Awake() {
      Init();
    }

    public void Init() {
      textScore = GetComponent<TextMeshProUGUI>();
      textPoints = transform.Find("TextPoints").GetComponent<TextMeshProUGUI>();
      textScore.text = "0";
      transform.localScale = Vector3.zero;
      textScore.color = textPoints.color = Color.white;
      gameObject.SetActive(false);
    }

    public Sequence Hide(float delay) {
      Sequence s = DOTween.Sequence();
      s.Insert(0, textScore.DOFade(0, 0.25f));
      s.Insert(0, textPoints.DOFade(0, 0.25f));

      return s.OnComplete(() => {
        Destroy(gameObject);
      }).SetDelay(delay);
    }
    public Sequence Animate(int score) {
      currentScore = score;
      // Capped by maxSize; with the default values, 4 + score × 0.05 exceeds 1 for any
      // non-negative score, so extraSize is 1.
      float extraSize = Mathf.Min(minSize + currentScore * scoreSizeRatio, maxSize);
      if (currentScoreSequence != null) {
        currentScoreSequence.Kill(false);
      }
      currentScoreSequence = DOTween.Sequence();
      currentScoreSequence.AppendCallback(() => {
        gameObject.SetActive(true);
      });

      currentScoreSequence.Append(
        textScore.transform.DOPunchScale(Vector3.one * extraSize, duration, 1));
      currentScoreSequence.Insert(duration * 0.5f, textScore.transform.DOScale(extraSize, duration * 0.5f).SetEase(Ease.InSine));
      currentScoreSequence.Insert(0, textScore.transform.DORotate(new Vector3(0, 0, Random.Range(-rotation, rotation)), duration).SetEase(Ease.InOutSine));

      // Starts from the parsed current text, so the text must stay numeric; Init sets it to "0".
      // Ceil keeps the counting values whole.
      currentScoreSequence.Insert(0, DOTween.To((value) => {
        textScore.text = Mathf.Ceil(value).ToString();
      }, float.Parse(textScore.text), currentScore, duration * 0.75f));
      return currentScoreSequence;
    }
  }
}
