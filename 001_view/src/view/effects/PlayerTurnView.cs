/*
 * Animates a colored player-turn banner with DOTween. ShowOnBoardCenter and Show build sequences
 * that reveal the text in the user or opponent color, and Hide scales the text away, then
 * deactivates the object. The show methods, and Hide on a visible banner, call Stop first, so only
 * one sequence is tracked in currentSequence. The isShake flag is cleared while a show runs and
 * set again on completion or Stop, and Shake runs only while it is set.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace view.effects {
  public class PlayerTurnView : MonoBehaviour {
    private bool isLeft;
    public TextMeshProUGUI textPlayer;
    /// <summary>
    /// isLeft picks userColor, otherwise opponentColor.
    /// </summary>
    private Color userColor = utils.Helpers.FromHexRGBA(0x1F73ECFF);
    private Color opponentColor = utils.Helpers.FromHexRGBA(0xF1104AFF);
    private bool isShake;
    private Sequence currentSequence;
    public bool IsShow => gameObject.activeSelf;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Read in Awake before any animation moves the banner; ShowOnBoardCenter slides back to this
    /// Y.
    /// </summary>
    private float originalPositionY;

    private void Awake() {
      textPlayer = transform.Find("TextPlayer").GetComponent<TextMeshProUGUI>();
      canvasGroup = GetComponent<CanvasGroup>();
      // Show grows the text from this zero scale to 1.
      textPlayer.transform.localScale = Vector3.zero;
      gameObject.SetActive(false);
      originalPositionY = GetComponent<RectTransform>().anchoredPosition.y;
    }

    public Sequence ShowOnBoardCenter(bool isLeft, string text) {
      Stop();
      isShake = false;
      Color targetColor = isLeft ? userColor : opponentColor;
      this.isLeft = isLeft;
      GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
      canvasGroup.alpha = 0;
      textPlayer.transform.localScale = Vector3.one;
      Sequence s = DOTween.Sequence();
      // Color, activation and text are set in a time-0 callback, so they apply when the sequence
      // plays rather than when it is built.
      s.InsertCallback(0, () => {
        textPlayer.outlineColor = targetColor;
        textPlayer.fontSharedMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, targetColor);
        gameObject.SetActive(true);
        textPlayer.text = text;
      });
      s.Insert(0, canvasGroup.DOFade(1, 0.3f));
      // Two yoyo loops of 0.4 s scale to 1.3 and back; the slide starting at 0.5 s overlaps the
      // end of it.
      s.Insert(0f, transform.DOScale(Vector3.one * 1.3f, 0.4f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack));
      s.Insert(0.5f, GetComponent<RectTransform>().DOAnchorPosY(originalPositionY, 0.5f).SetEase(Ease.InOutBack, 0.9f));
      s.OnComplete(() => {
        currentSequence = null;
        isShake = true;
      });
      currentSequence = s;
      return s;
    }
    public Sequence Show(bool isLeft, string text) {
      isShake = false;
      Color targetColor = isLeft ? userColor : opponentColor;
      float duration = 0.75f;
      this.isLeft = isLeft;
      Stop();
      Sequence s = DOTween.Sequence();
      s.InsertCallback(0, () => {
        textPlayer.outlineColor = targetColor;
        gameObject.SetActive(true);
        textPlayer.text = text;
      });
      s.Insert(0, textPlayer.transform.DOScale(1, duration).SetEase(Ease.OutBack));
      s.OnComplete(() => {
        currentSequence = null;
        isShake = true;
      });
      currentSequence = s;
      return s;
    }
    public Sequence Hide() {
      float duration = 0.3f;
      Sequence s = DOTween.Sequence();
      if (!IsShow) {
        // A hidden banner still returns a sequence, so callers can wait on it.
        s.Insert(0, DOVirtual.DelayedCall(0.1f, () => {
          duration = 0.0f;
        }));
        return s;
      }
      Stop();
      s.Insert(0, textPlayer.transform.DOScale(0, duration).SetEase(Ease.InBack));
      s.OnComplete(() => {
        gameObject.SetActive(false);
        currentSequence = null;
        isShake = true;
      });
      currentSequence = s;
      return s;
    }
    public void Shake(bool moveUp = false) {
      if (!isShake) return;
      isShake = false;
      Sequence s = DOTween.Sequence();
      if (moveUp) {
        // Moves to anchored Y -750 and back.
        s.Insert(0, GetComponent<RectTransform>().DOAnchorPosY(-750, 0.25f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo));
      } else {
        s.Insert(0, transform.DOPunchPosition(Vector3.up * 25, 0.8f, vibrato: 5, elasticity: 1f));
      }
      s.Insert(0, transform.DOPunchScale(Vector3.one * 0.2f, 0.8f, 6, 1));
      // Restores scale 1 after the punches.
      s.Append(transform.DOScale(1, 0.1f));

      s.OnComplete(() => {
        isShake = true;
      });
    }
    private void Stop() {
      if (currentSequence != null) {
        // A sequence under 1 s in is jumped to its end with callbacks, so its OnComplete runs.
        if (currentSequence.fullPosition < 1) {
          currentSequence.Complete(true);
        }
        currentSequence = null;
        isShake = true;
      }
    }
  }
}
