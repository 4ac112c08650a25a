/*
 * Draws a row of move slots whose fills scale between 0 and 1 to show remaining moves, and dims
 * frames, fills and glows when out of focus. SetMovesOrder flips slot order, and SetMoves,
 * RefillMove and ExtraMoveTarget each map a move to a child index through that flag. Setting test
 * plays a scripted focus and moves sequence from Update.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerMoves : MonoBehaviour {
    public bool test;
	
    private List<Transform> fills = new List<Transform>();
    private List<Transform> frames = new List<Transform>();
    private List<Image> glows = new List<Image>();
    private float GLOW_ALPHA = 0.3137255f;
    private void Awake() {
        // Each child must be named Move0, Move1 and so on, with Fill, Frame and Fill/Glow below
        // it; the child count sets the slot count.
        for (var i = 0; i < transform.childCount; i++) {
            var fillTf = transform.Find(string.Format("Move{0}/Fill", i));
            var frameTf = transform.Find(string.Format("Move{0}/Frame", i));
            var glow = fillTf.Find("Glow").GetComponent<Image>();
            fills.Add(fillTf);
            frames.Add(frameTf);
            glows.Add(glow);
        }
    }

    public Transform ExtraMoveTarget {
        get {
            // The empty slot beside the filled ones: with 3 slots, 1 move left and left-to-right
            // order, index is 3 - 1 - 1 = 1. Valid only while movesLeft is below the slot count.
            var index = movesOrderLeftToRight ? fills.Count - 1 - movesLeft: movesLeft;
            return fills[index];
        }
    }

    public void InitTour() {
        SetMovesOrder(true);

        for (var i = 0; i < fills.Count; i++) {
            fills[i].localScale = Vector3.zero;
        }
    }

    private bool movesOrderLeftToRight;
    public void SetMovesOrder(bool leftToRight) {
        movesOrderLeftToRight = leftToRight;
    }
    
    private int movesLeft;
    public void SetMoves(int movesLeft) {
        this.movesLeft = movesLeft;
        for (var i = 0; i < fills.Count; i++) {
            // Left-to-right fills from the last index: 3 slots and 2 moves leave indices 2 and 1
            // full, 0 empty.
            var index = movesOrderLeftToRight ? fills.Count - 1 - i : i;
            var fill = fills[index];
            var isFull = i < movesLeft;
            var scale = isFull ? 1 : 0;
            fill.DOScale(scale, 0.1f).SetEase(Ease.InSine);
        }
    }

    public void RefillMove(int moveIndex) {
        // Maps the index opposite to SetMoves and leaves movesLeft unchanged.
        var index = movesOrderLeftToRight ? moveIndex : fills.Count - 1 -moveIndex;
        var fill = fills[index];
        fill.DOScale(1, 0.5f).SetEase(Ease.OutExpo);

        var glow = glows[index];
        // Stops any fade from SetFocus, then flashes the glow to full white and fades it to its
        // resting alpha over 1 s.
        glow.DOKill();
        glow.color = Color.white;
        glow.DOFade(GLOW_ALPHA, 1.0f).SetEase(Ease.Linear);
    }

    private bool focus;
    public void SetFocus(bool focus) {
        this.focus = focus;
        foreach (var tf in frames) {
            var value = focus ? 1f : 0.8f;
            var hsv = tf.GetComponent<_2dxFX_HSV>();
            hsv._Saturation = value;
            hsv._ValueBrightness = value;
        }
        
        foreach (var tf in fills) {
            var value = focus ? 1f : 0.9f;
            var hsv = tf.GetComponent<_2dxFX_HSV>();
            hsv._Saturation = value;
            hsv._ValueBrightness = value;
        }
        
        foreach (var glow in glows) {
            glow.DOKill();
            glow.DOFade(focus ? GLOW_ALPHA : 0, 0.3f);
        }
    }

    private void Update() {
        if (test) {
            // Cleared at once so the sequence plays once per toggle.
            test = false;
            SetMoves(2);
            var seq = DOTween.Sequence();
            seq.AppendCallback(() => SetFocus(true));
            seq.AppendInterval(0.7f);
            seq.AppendCallback(() => SetFocus(false));
            seq.AppendInterval(0.7f);
            seq.AppendCallback(() => SetFocus(true));
            seq.AppendInterval(0.7f);
            seq.AppendCallback(() => SetMoves(1));
            seq.AppendInterval(0.7f);
            seq.AppendCallback(() => SetMoves(2));
            seq.AppendInterval(0.7f);
            seq.AppendCallback(() => SetMoves(1));
            seq.AppendInterval(0.7f);
            seq.AppendCallback(() => SetMoves(0));
            seq.AppendInterval(0.7f);
            seq.AppendCallback(() => SetFocus(false));
        }
    }
}
