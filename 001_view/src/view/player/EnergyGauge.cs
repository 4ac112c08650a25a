/*
 * Shows energy progress as a mask whose width grows to 162.5 units when full, next to a count
 * label, and records in isReady whether the gauge has reached exactly full.
 */
using DG.Tweening;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace view.player {
  public class EnergyGauge : MonoBehaviour {
    private Image image;
    public bool isSelect;
    public const float WIDTH_TILL_REACHES_BUTTON = 162.5f;
    private float maskMaxWidth;
    private RectTransform mask;
    private TextMeshProUGUI textCount;
    private ParticleSystem postFillPS;
    public bool isReady;

    private void Awake() {
      mask = transform.Find("Mask").GetComponent<RectTransform>();
      // Starts near-empty; 0.01 is the same floor that SetEnergy keeps the width above.
      mask.sizeDelta = new Vector2(0.01f, mask.sizeDelta.y);
      image = transform.Find("Mask/Image").GetComponent<Image>();
      maskMaxWidth = WIDTH_TILL_REACHES_BUTTON;
      textCount = transform.Find("TextCount").GetComponent<TextMeshProUGUI>();
      postFillPS = transform.Find("PostFillExplosion").GetComponent<ParticleSystem>();
    }
    public void SetSelect(bool isSelect, string selectString = "SELECT") {
      if (isSelect == this.isSelect) return;
      this.isSelect = isSelect;
    }

    public void PostFillFX() {
      postFillPS.Play();
    }

    public void SetEnergy(int current, int required) {
      float progressRatio = (float)current / (float)required;

      if (current == required) {
        textCount.text = "Full";
      } else {
        textCount.text = string.Format("{0}/{1}", current, required);
      }

      // Example: 3 of 4 gives 0.75 × 162.5 = 121.875 units, tweened over 0.3 s.
      float targetMaskWidth = Mathf.Max(maskMaxWidth * progressRatio, 0.01f);
      Sequence s = DOTween.Sequence();
      s.Append(mask.DOSizeDelta(new Vector2(targetMaskWidth, mask.sizeDelta.y), 0.3f));
      // isReady turns true only at an exact ratio of 1 and turns false once the ratio drops below
      // 1; a ratio above 1 leaves it unchanged.
      if (isReady) {
        if (progressRatio < 1) isReady = false;
      } else if (progressRatio == 1) {
        isReady = true;
      }
    }
  }
}
