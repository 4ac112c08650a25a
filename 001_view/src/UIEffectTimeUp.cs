/*
 * Shows a countdown number as two stacked texts, Front and Back, animated by a timeline read from
 * named entries of an AnimationSequenceParams copy. Awake instantiates that copy from
 * animationParamsPrefab, parents it under this transform, and hides the object unless isTest. Show
 * re-centres both texts, applies "init scale" and "init alpha" (falling back to zero), writes the
 * number into both, and inserts the "fade in", "fade out", "scale 1" and "scale 2" tweens at each
 * entry's start time. Only Front's colour is tweened, while both texts are scaled together.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class UIEffectTimeUp : MonoBehaviour
{
  private TMP_Text front, back;
  public AnimationSequenceParams animationParamsPrefab;
  private AnimationSequenceParams animationParams;

  public bool isTest;

  private void Awake()
  {
    front = transform.Find("Front").GetComponent<TMP_Text>();
    back = transform.Find("Back").GetComponent<TMP_Text>();
    animationParams = Instantiate(animationParamsPrefab.gameObject).GetComponent<AnimationSequenceParams>();
    animationParams.transform.SetParent(transform);

    if (!isTest) gameObject.SetActive(false);
  }

  public void Show(int countdown)
  {
    gameObject.SetActive(true);
    back.transform.localPosition = front.transform.localPosition = Vector3.zero;
    // For example, an "init scale" of 0.5 sets both texts to (0.5, 0.5, 0.5); a missing entry
    // starts them at zero size.
    back.transform.localScale = front.transform.localScale = animationParams["init scale"] != null ? animationParams["init scale"].floatValue * Vector3.one : Vector3.zero;
    front.color = new Color(1, 1, 1, animationParams["init alpha"] != null ? animationParams["init alpha"].floatValue : 0);
    back.text = front.text = countdown.ToString();

    var seq = DOTween.Sequence();

    // Unlike the init entries, these four are read without a null check, so each must exist in the
    // parameters.
    var p = animationParams["fade in"];
    // The RGB comes from vector3Value and the alpha from floatValue, reached over p.duration with
    // p.ease starting at p.start.
    seq.Insert(p.start, front.DOColor(new Color(p.vector3Value.x, p.vector3Value.y, p.vector3Value.z, p.floatValue), p.duration).SetEase(p.ease));
    p = animationParams["fade out"];
    seq.Insert(p.start, front.DOColor(new Color(p.vector3Value.x, p.vector3Value.y, p.vector3Value.z, p.floatValue), p.duration).SetEase(p.ease));
    p = animationParams["scale 1"];
    // Front and back get identical scale tweens so the two layers stay aligned.
    seq.Insert(p.start, front.transform.DOScale(p.floatValue, p.duration).SetEase(p.ease));
    seq.Insert(p.start, back.transform.DOScale(p.floatValue, p.duration).SetEase(p.ease));
    p = animationParams["scale 2"];
    seq.Insert(p.start, front.transform.DOScale(p.floatValue, p.duration).SetEase(p.ease));
    seq.Insert(p.start, back.transform.DOScale(p.floatValue, p.duration).SetEase(p.ease));
  }
}
