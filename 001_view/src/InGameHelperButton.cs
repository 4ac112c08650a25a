/*
 * A Unity Button for one board ability that can also run a one-time unlock tutorial. A PlayerPrefs
 * key built from the ability type goes from absent to 1 when SetHelperTutorialTrigger arms it. It
 * then goes to 2 when Init on a left-side button consumes it and plays ShowUnlockSequence four
 * seconds later. The unlock shakes the button, restores its sprite with a sound and an effect,
 * then shows a bobbing tooltip until HideTooltip ends it. Init must run before SetState, Hide or
 * ShowTooltip, because it caches the badge, tooltip and sprites they use.
 */
using System;
using DG.Tweening;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

public class InGameHelperButton : Button {
  private Transform tooltip;

  public BoardAbilityType type;
  Sprite regularSprite, pressedSprite;
  Transform usesLeftBadge;
  TMP_Text usesLeftText;
  private bool isLeft;

  /// <summary>
  /// Sticky: once any SetState call passes more than one use, the badge stays visible, so a later
  /// count of 1 still shows "1".
  /// </summary>
  private bool showUsesLeftBadge;
  /// <summary>Sets the helper tutorial trigger.</summary>
  /// <param name="type">Type.</param>
  public static void SetHelperTutorialTrigger(BoardAbilityType type) {
    string prefKey = "ShowHelperTutorial" + type.ToString();
    // Arms the tutorial only when the key is absent, so a key already at 2 is never reset to 1.
    if (!PlayerPrefs.HasKey(prefKey)) {
      PlayerPrefs.SetInt(prefKey, 1);
    }

  }

  public void Init(BoardAbilityType type, bool isLeft, bool isLocked) {
    this.type = type;
    this.isLeft = isLeft;
    usesLeftBadge = transform.Find("UsesLeft");
    usesLeftText = usesLeftBadge.Find("Text").GetComponent<TMP_Text>();
    usesLeftBadge.gameObject.SetActive(false);
    // Caches the inspector sprites so SetState can swap the pressed and regular looks and the
    // unlock can restore the regular one.
    regularSprite = image.sprite;
    pressedSprite = spriteState.pressedSprite;
    if (isLocked) {
      gameObject.SetActive(false);
    }
    tooltip = transform.Find("Tooltip");

    if (isLeft) {
      string key = "ShowHelperTutorial" + type.ToString();
      if (PlayerPrefs.GetInt(key, 0) == 1) {
        PlayerPrefs.SetInt(key, 2);
        Sequence s = DOTween.Sequence();
        s.SetTarget(this);
        s.AppendInterval(4);
        s.Append(ShowUnlockSequence());
      }
    }
  }

  public Sequence ShowUnlockSequence() {
    Sequence s = DOTween.Sequence();
    s.SetTarget(this);
    image.sprite = spriteState.disabledSprite;
    float origY = transform.localPosition.y;
    float delta = 8;
    float flicerDuration = 0.05f;
    // Seven down-up pairs of 0.05 s each make a 0.7 s shake of ±8 local units.
    for (int i = 0; i < 7; i++) {
      s.Append(transform.DOLocalMoveY(origY - delta, flicerDuration));
      s.Append(transform.DOLocalMoveY(origY + delta, flicerDuration));
    }
    // Gives 0.5 s, partway through the shake: the sound, sprite restore and LockFx spawn happen at
    // 0.5 s, the tooltip opens at 0.8 s and it closes at 9.5 s.
    float showTooltipTime = flicerDuration * 10;
    s.InsertCallback(showTooltipTime, () => {
      services.SoundsManager.PlaySound(services.SFX.SFX_BOMB_PIECE_ACTIVATED, 0f, 0.9f);
      image.sprite = regularSprite;
      GameObject explosion = PrefabManager.InstantiatePrefab(PrefabTypes.OnBoardingPrefabs.LockFx);
      explosion.transform.position = transform.position;
      Destroy(explosion, 3f);
    });
    s.InsertCallback(showTooltipTime + 0.3f, () => {
      ShowTooltip();
    });
    s.InsertCallback(showTooltipTime + 9, () => {
      HideTooltip();
    });
    return s;
  }


  public void ShowTooltip() {
    tooltip.gameObject.SetActive(true);
    tooltip.localScale = Vector3.zero;
    // All three tweens share the helper_tutorial id so HideTooltip can stop them together; the two
    // looping ones run until then.
    tooltip.DOScale(1, 0.3f).SetEase(Ease.OutBack).SetId("helper_tutorial");
    tooltip.DOMoveY(0.3f, 1.1f).SetRelative().SetLoops(-1, LoopType.Yoyo).SetId("helper_tutorial");
    transform.DOScale(1.1f, 1.1f).SetLoops(-1, LoopType.Yoyo).SetId("helper_tutorial");
  }
  public void HideTooltip() {
    // Kills every tween with this id, including those started by other helper buttons, completing
    // them first.
    DOTween.Kill("helper_tutorial", true);
    if (tooltip != null) {
      tooltip.DOScale(0, 0.3f);
      transform.localScale = Vector3.one;
    }
  }
  public void SetState(bool pressed, bool hide = false, bool animate = false, int usesLeft = 1) {
    // Only left-side buttons accept input.
    interactable = isLeft;
    image.sprite = pressed ? pressedSprite : regularSprite;
    if (!showUsesLeftBadge && usesLeft > 1) {
      showUsesLeftBadge = true;
    }
    usesLeftBadge.gameObject.SetActive(showUsesLeftBadge);
    usesLeftText.text = usesLeft.ToString();
    if (hide) {
      Hide(animate);
    }
  }
  public void Hide(bool animate) {
    if (tooltip != null) {
      HideTooltip();
    }
    if (animate) {
      transform.DOLocalMoveY(-1600, 0.5f).SetEase(Ease.InBack);
    } else {
      transform.localPosition = new Vector3(transform.localPosition.x, -1600, transform.localPosition.z);
    }
  }
  public void MoveX(bool animate, float targetX) {
    if (animate) {
      transform.DOLocalMoveX(targetX, 0.5f).SetEase(Ease.OutSine).SetDelay(0.3f);
    } else {
      transform.localPosition = new Vector3(targetX, transform.localPosition.y, transform.localPosition.z);
    }
  }

  public Tween ToggleFocus(bool isOn) {
    return image.DOColor(isOn ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.3f), 0.3f);
  }
}
