/*
 * Plays a one-shot label burst. Init picks the text child to show and scales the beams, glow and
 * text up from zero while the two beam layers spin in opposite directions. It then grows or
 * shrinks each part, fades it out, and destroys the object when the sequence completes.
 */
using DG.Tweening;
using UnityEngine;

namespace view.effects {
  public class FlyingSpriteLabel : MonoBehaviour {
    Transform beamsThick;
    Transform beamsThin;
    Transform textBG;
    Transform text;
    Transform glow;

    public FlyingSpriteLabel () {
    }

    public void Init(string textLabelName,
                     bool showBeams, float showDuration = 1.5f,
                     float hideDelay = 0, Color? glowColor = null) {
      beamsThick = transform.Find("BeamsThick");
      beamsThin = transform.Find("BeamsThin");
      textBG = transform.Find("TextBG");
      text = transform.Find("Text");
      glow = transform.Find("Glow");
      if (glowColor != null) {
        glow.GetComponent<SpriteRenderer>().color = (Color)glowColor;
      }

      beamsThick.gameObject.SetActive(showBeams);
      beamsThin.gameObject.SetActive(showBeams);

      foreach (Transform child in text) {
        // Only the child whose name equals textLabelName stays active, so with no match no label
        // text is shown.
        child.gameObject.SetActive(child.name == textLabelName);
      }

      beamsThick.localScale = Vector3.zero;
      beamsThin.localScale = Vector3.zero;
      text.localScale = Vector3.zero;
      glow.localScale = Vector3.zero;

      float hideSpeedUp = showDuration / 3;
      float animationDuration = showDuration + hideDelay + hideSpeedUp;
      Sequence sequence = DOTween.Sequence();
      // Each loop turns 180 degrees in 1.5 seconds. With showDuration 1.5 and hideDelay 0, the
      // animation lasts 1.5 + 0 + 0.5 = 2 seconds, so 2 loops run and the sequence, and with it
      // the Destroy, ends at 3 seconds.
      int rotationLoops = Mathf.Max(1, Mathf.CeilToInt(animationDuration / 1.5f));
      sequence.Insert(0, beamsThick.DORotate(new Vector3(0, 0, 180), 1.5f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetLoops(rotationLoops, LoopType.Incremental));
      sequence.Insert(0, beamsThin.DORotate(new Vector3(0, 0, -180), 1.5f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetLoops(rotationLoops, LoopType.Incremental));

      float delayAtEnd = showDuration / 10;

      sequence.Insert(0, beamsThick.DOScale(1, showDuration / 2));
      sequence.Insert(0, beamsThin.DOScale(1, showDuration / 2));
      sequence.Insert(0, glow.DOScale(1.4f, showDuration / 2));
      // The text reaches full size a tenth of showDuration early, at 1.35 seconds with the
      // default.
      sequence.Insert(0, text.DOScale(1, showDuration - delayAtEnd).SetEase(Ease.OutElastic, 0.2f));

      // Hiding starts at showDuration + hideDelay and lasts a third of showDuration, which is 0.5
      // seconds with the default.
      sequence.Insert(showDuration + hideDelay, beamsThick.DOScale(1.5f, hideSpeedUp));
      sequence.Insert(showDuration + hideDelay, beamsThin.DOScale(0, hideSpeedUp));
      sequence.Insert(showDuration + hideDelay, text.DOScale(2, hideSpeedUp));
      sequence.Insert(showDuration + hideDelay, glow.DOScale(.5f, hideSpeedUp));

      sequence.Insert(showDuration + hideDelay, beamsThick.GetComponentInChildren<SpriteRenderer>().DOFade(0, hideSpeedUp));
      sequence.Insert(showDuration + hideDelay, beamsThin.GetComponentInChildren<SpriteRenderer>().DOFade(0, hideSpeedUp));
      foreach (Transform child in text) {
        // Only the label that is shown gets faded, since the inactive children never became
        // visible.
        if (child.gameObject.activeSelf) {
          sequence.Insert(showDuration + hideDelay, child.GetComponent<SpriteRenderer>().DOFade(0, hideSpeedUp));
        }
      }
      sequence.Insert(showDuration + hideDelay, glow.GetComponent<SpriteRenderer>().DOFade(0, hideSpeedUp));

      sequence.OnComplete(() => {
        Destroy(gameObject);
      });
    }
  }
}
