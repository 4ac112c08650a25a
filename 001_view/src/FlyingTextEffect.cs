/*
 * Fades a TextMeshPro label in after an optional delay and then bobs it up and down forever, or
 * fades it out and deactivates it. Enter and Exit each kill the running animation first, and
 * OnDestroy kills it as well.
 */
using System;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class FlyingTextEffect : MonoBehaviour {
  const string ANIMATION_ID = "FlyingText";

  public Action OnEnter;
  public Action OnExit;

  bool isDestroyed;

  TextMeshProUGUI text;
  public bool exitWhileEntering;
  bool enterAnimationIsPlaying;

  void Awake () {
    text = GetComponent<TextMeshProUGUI>();
    gameObject.SetActive(false);
  }

  public void Enter (float delay = 0, float localMoveY = 30) {
    // The id is one shared string, so this stops FlyingText tweens on every instance of this
    // component, not only on this one.
    DOTween.Kill(ANIMATION_ID);
    text.transform.localPosition = Vector3.up * 600;

    Sequence s = DOTween.Sequence().SetId(ANIMATION_ID).OnStart(() => {
      gameObject.SetActive(true);
      text.alpha = 0;
    });
    s.AppendInterval(delay);
    s.Append(text.DOFade(1, .25f));
    s.OnComplete(() => {
      text.transform.DOLocalMoveY(localMoveY, 1.0f).SetRelative().SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetId(ANIMATION_ID);
    });
  }

  public void Exit () {
    if (isDestroyed) return;
    DOTween.Kill(ANIMATION_ID);
    text.DOFade(0, .25f).OnComplete(()=> {
      gameObject.SetActive(false);
    }).SetId(ANIMATION_ID);
  }

  void OnDestroy () {
    isDestroyed = true;
    DOTween.Kill(ANIMATION_ID);
  }

  public void SetText (string newText) {
    text.text = newText;
  }

  public string GetText () {
    return text.text;
  }
}
