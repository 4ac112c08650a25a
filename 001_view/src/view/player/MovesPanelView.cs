/*
 * Positions and animates a turn-countdown panel with an arrow and two move bars. Open shifts the
 * arrow by 35 units per remaining turn, mirrors the layout for the opponent and pops the panel in;
 * Close shrinks it away. Both keep the running sequence in openCloseTween and kill it without
 * completing, so a new open or close starts from the current scale. Open relights both bars
 * through SetMoves unless manualMode is set.
 */
using System.Collections.Generic;
using DG.Tweening;
using Match3Engine.Data;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
namespace view.player {
  public class MovesPanelView : MonoBehaviour {
    /// <summary>
    /// When set, Open does nothing and Close runs with zero duration.
    /// </summary>
    public bool Hide;
    public bool opponent;
    private const float PIVOT_DISTANCE = 0.35f;
    private const float ARROW_DISTANCE = 35f;
    private const float CLOSED_PANEL = 0.15f;
    private const float ARROW_SCALE = 1;
    public Transform arrow;
    private Transform panelContainer;
    public Transform innerPanel;
    private RectTransform rectTransform;
    private float panelInitX;
    public List<MoveBar> moves;
    private _2dxFX_Shiny_Reflect shinyReflect;
    private Tween openCloseTween;
    public bool manualMode;
    private void Awake() {
      arrow = transform.Find("Arrow");
      panelContainer = transform.Find("PanelContainer");
      innerPanel = panelContainer.Find("Panel");
      rectTransform = GetComponent<RectTransform>();
      shinyReflect = innerPanel.Find("Back").GetComponent<_2dxFX_Shiny_Reflect>();

      panelInitX = panelContainer.localPosition.x;
      moves = new List<MoveBar>() { new MoveBar(innerPanel.Find("Bar1")), new MoveBar(innerPanel.Find("Bar2")) };
      panelContainer.localScale = Vector3.zero;
      arrow.localScale = Vector3.zero;
      manualMode = false;
    }
    public void Open(int turnsLeft) {
      if (Hide) return;
      bool shouldHide = turnsLeft <= 0;
      if (shouldHide) {
        // Zero or negative turns are laid out as 2, with a transparent arrow.
        turnsLeft = 2;
      }
      int leftSide = turnsLeft - 6;
      int closingOffset = opponent ? 40 : 150;
      float arrowOpening = turnsLeft > 1 ? 20 : 0;
      int flip = opponent ? -1 : 1;

      if (openCloseTween != null) openCloseTween.Kill(false);
      if (opponent) leftSide *= -1;
      panelContainer.localScale = Vector3.one;
      Vector3 arrowPos = arrow.localPosition;
      Vector3 panelPos = panelContainer.localPosition;
      Vector3 innerPanelPos = innerPanel.localPosition;
      // Example for the player side: 6 turns gives arrow x 180; 2 turns gives 180 − 4 × 35 = 40;
      // the opponent mirrors this, with 2 turns at −40.
      arrowPos.x = flip * 180 + leftSide * ARROW_DISTANCE;
      panelPos.x = arrowPos.x + panelInitX;
      // Cancels the container offset so that container x plus inner x equals panelInitX + flip ×
      // (arrowOpening + closingOffset) at unit scale. The panel stays in place while the point it
      // scales from follows the arrow. Example, player with 2 turns: −40 + 170 = 130.
      innerPanelPos.x = -arrowPos.x + flip * (arrowOpening + closingOffset);
      float angle = 0;
      if (turnsLeft <= 2) {
        if (turnsLeft == 2) {
          angle = 15;
        }
        if (turnsLeft == 1) {
          angle = ARROW_DISTANCE;
          // Applied after the panel offsets were computed, so only the arrow moves; with 1 turn
          // the player arrow goes from 5 to 15.
          arrowPos.x += flip * 10;
        }
      }
      arrow.localRotation = Quaternion.Euler(0, 0, angle * flip);
      arrow.localPosition = arrowPos;
      arrow.GetComponent<Image>().color = shouldHide ? Color.clear : Color.white;
      panelContainer.localPosition = panelPos;
      innerPanel.localPosition = innerPanelPos;
      panelContainer.localScale = Vector3.zero;
      arrow.localScale = Vector3.zero;
      shinyReflect.UseShinyCurve = false;
      float duration = 0.25f;
      float overshootAmount = 1.1f;
      Sequence s = DOTween.Sequence();
      // Aims at a 0.15-wide, 1.1-tall sliver while the X scale is pushed toward 1.1 from 0.125 s;
      // all axes end at 1.1 at 0.375 s.
      s.Insert(0, panelContainer.DOScale(new Vector3(CLOSED_PANEL, overshootAmount), duration));
      s.Insert(0, arrow.DOScale(ARROW_SCALE, duration));
      s.Insert(duration / 2, panelContainer.DOScaleX(overshootAmount, duration / 2).SetEase(Ease.OutCirc));
      s.Insert(duration, panelContainer.DOScale(1.1f, duration / 2).SetEase(Ease.InCirc));
      s.OnComplete(() => {
        // Once the panel is open, sweeps the reflection light from −0.1 to 0.7 and back over 1 s.
        DOVirtual.Float(-0.1f, 0.7f, 0.5f, (value) => {
          shinyReflect.Light = value;
        }).SetLoops(2, LoopType.Yoyo);
      });
      openCloseTween = s;
      SetMoves(2);
    }

    public void SetMoves(int movesLeft) {
      if (manualMode) return;
      for (int i = 0; i < moves.Count; i++) {
        MoveBar m = moves[i];
        // Bar i is lit when i < movesLeft: 1 lights only Bar1, 0 lights none, and 2 or more light
        // both.
        m.Set(i < movesLeft);
      }
    }

    public Tween Close() {
      if (openCloseTween != null) openCloseTween.Kill(false);
      float duration = Hide ? 0 : 0.25f;
      Sequence s = DOTween.Sequence();
      s.Insert(0, panelContainer.DOScaleX(CLOSED_PANEL, duration));
      s.Insert(duration / 2, panelContainer.DOScale(0, duration));
      s.Insert(duration / 2, arrow.DOScale(0, duration));
      openCloseTween = s;
      return s;
    }

    private void TestMoves() {
      Open(6);
      for (int i = 0, len = 2; i <= len; i++) {
        int moves = i;
        // Copies the loop variable into moves so each delayed call gets its own value (0, 1 and 2
        // at 0, 1.5 and 3 s) rather than the shared i.
        DOVirtual.DelayedCall(i * 1.5f, () => {
          SetMoves(moves);
        });
      }
    }
    private void TestCountdown() {
      int countTo = 6;
      Sequence s = DOTween.Sequence();
      for (int i = 0; i <= countTo; i++) {
        int turnsLeft = countTo - i;
        // Calls Open with 6 down to 0 every 3 s, the last call laying out the hidden-arrow case,
        // and repeats forever.
        s.InsertCallback(i * 3, () => {
          Open(turnsLeft);
        });
      }
      s.SetLoops(-1);
    }


    public class MoveBar {
      private GameObject on;
      private Tween tween;
      private bool state;

      private const float FADE_DURATION = 0.3f;
      public MoveBar(Transform t) {
        on = t.Find("On").gameObject;
        state = false;
        // Returns at once because state is already false, so the On child keeps its scene state
        // until the first Set(true).
        Set(state);
      }

      public void Set(bool isOn) {
        if (isOn == state) return;
        state = isOn;

        // Killed without completing, so a pending fade's OnComplete cannot deactivate a bar that
        // was just relit.
        if (tween != null) {
          tween.Kill(false);
        }
        if (isOn) {
          on.SetActive(true);
          on.transform.localScale = Vector3.one * 0.5f;
          Sequence s = DOTween.Sequence();
          s.Append(on.GetComponent<Image>().DOFade(1, 0));
          // Uses CLOSED_PANEL as a 0.15 s duration, so the bar pops 0.5 → 1.3 → 1 in 0.3 s.
          s.Append(on.transform.DOScale(1.3f, CLOSED_PANEL).SetEase(Ease.OutCirc));
          s.Append(on.transform.DOScale(1, CLOSED_PANEL).SetEase(Ease.InCirc));
          tween = s;
        } else {
          tween = on.GetComponent<Image>().DOFade(0, FADE_DURATION).OnComplete(() => {
            on.SetActive(false);
          });
        }
      }
    }

  }

}
