/*
 * Dims the board for onboarding by laying a shade sprite over every cell, with a hand pointer
 * above them. Highlight clears the shades over chosen cells and fades their checker backgrounds,
 * and StopFocus and Close reverse that; each of these sets services.Onboarding.IS_BOARD_HIDDEN.
 * Close stores the delayed deactivation of the object in activeTween. Highlight kills that tween,
 * so a later highlight is not switched off.
 */
using System.Collections.Generic;
using DG.Tweening;
using Match3Engine.Data;
using UnityEngine;
using UnityEngine.UI;
using view;

namespace view.effects {
  public class BoardHighlight:MonoBehaviour {
    public HandController hand;
    const float FADE_DURATION = 0.2f;

    Transform frame;
    GameObject[,] shades;
    Color fadeColor;
    Color normalColor;

    Tween activeTween = null;

    int W;
    int H;
    Transform checkers;

    public SpriteMask spotMask;

    public enum HandDirection {
      Up, Down, Right, Left
    }

    void Awake () {
      BoardView view = FindObjectOfType<BoardView>();
      // Awake needs a BoardView in the scene for its WIDTH, HEIGHT and cell positions, and it
      // throws when there is none.
      if (view == null) throw new System.Exception("Board view component wasn't found!");
      checkers = GameBuilder.BackgroundUnder.Checkers;
      normalColor = Color.black;
      fadeColor = normalColor;

      W = view.WIDTH;
      H = view.HEIGHT;

      fadeColor.a = 0;
      normalColor.a = 0.65f;

      frame = transform.Find("Frame");

      Transform shadesTransform = transform.Find("Shades");
      // One shade is made per cell. Each is placed at its cell's world position and starts fully
      // transparent.
      shades = new GameObject[W, H];

      for (int x = 0; x < W; x++) {
        for (int y = 0; y < H; y++) {
          GameObject obj = utils.PrefabManager.InstantiatePrefab((object)utils.PrefabTypes.OnBoardingPrefabs.SingleCellShade) as GameObject;

          shades[x,y] = obj;
          obj.transform.SetParent(shadesTransform);
          obj.transform.position = view.cells[x,y].transform.position;
          obj.GetComponentInChildren<SpriteRenderer>().color = fadeColor;
        }
      }

      hand = (utils.PrefabManager.InstantiatePrefab((object)utils.PrefabTypes.OnBoardingPrefabs.HandPointer) as GameObject).GetComponent<HandController>();
      hand.transform.SetParent(shadesTransform);
      hand.gameObject.SetActive(false);
    }

    public Tween StopFocus() {
      hand.Hide(FADE_DURATION);
      // An empty list clears no cell, so every shade goes back to the dimmed colour.
      return Highlight(new List<Point>());
    }

    public Tween Close() {
      SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
      foreach(SpriteRenderer shade in sprites) {
        shade.DOColor(fadeColor, FADE_DURATION);
      }
      for (int x = 0; x < W; x++) {
        for (int y = 0; y < H; y++) {
          // Restores the checker pattern: cells where x + y is even fade to alpha 0.2, and the
          // others fade to 0.7.
          float alpha = (x + y) % 2 == 0 ? FADE_DURATION : 0.7f;
          GetCellBackAt(x,y).DOFade(alpha, FADE_DURATION);
        }
      }
      activeTween = DOVirtual.DelayedCall(FADE_DURATION, () => {
        gameObject.SetActive(false);
      });
      hand.Hide(FADE_DURATION);

      services.Onboarding.IS_BOARD_HIDDEN = false;
      return activeTween;
    }

    /// <summary>
    /// With a null list no cell matches, so the whole board is dimmed, just as with an empty list.
    /// </summary>
    public Tween Highlight(List<Point> listPoint = null) {
      services.Onboarding.IS_BOARD_HIDDEN = true;

      if (activeTween != null) activeTween.Kill();
      gameObject.SetActive(true);

      for (int x = 0; x < W; x++) {
        for (int y = 0; y < H; y++) {
          if (listPoint != null && listPoint.Contains(new Point(x, y))) {
            shades[x,y].GetComponentInChildren<SpriteRenderer>().DOColor(fadeColor, FADE_DURATION);
            Image img = GetCellBackAt(x,y);
            // Only checker backgrounds above half alpha are faded out, so a cell that is already
            // cleared is not tweened again.
            if (img.color.a > 0.5f) {
              GetCellBackAt(x,y).DOFade(0, FADE_DURATION);
            }
          } else {
            shades[x,y].GetComponentInChildren<SpriteRenderer>().DOColor(normalColor, FADE_DURATION);
          }
        }
      }

      // The returned tween only marks the moment the fades, which last FADE_DURATION, have
      // finished.
      return DOVirtual.DelayedCall(FADE_DURATION, () => {});
    }

    public void HideBoardHighlight() {
      foreach (GameObject shade in shades) {
          shade.GetComponentInChildren<SpriteRenderer>().DOFade(0, 0.3f);
      }
      for (int x = 0; x < W; x++) {
        for (int y = 0; y < H; y++) {
          var alpha = (x + y) % 2 == 0 ? FADE_DURATION : 0.7f;
          GetCellBackAt(x,y).DOFade(alpha, FADE_DURATION);
        }
      }

      services.Onboarding.IS_BOARD_HIDDEN = false;
    }

    private Image GetCellBackAt(int x, int y) {
      // checkers holds one child per row, indexed by y. Each row holds one child per cell, indexed
      // by x.
      Transform row = checkers.GetChild(y);
      Transform cell = row.GetChild(x);
      return cell.GetComponent<Image>();
    }

    public void Point(Point position, Point from, Point to) {
      // Any from-to step that is not a single orthogonal move, including a zero step, keeps the
      // Down default.
      HandDirection direction = HandDirection.Down;
      Point diff = to - from;
      if (diff.x == 0 && diff.y == 1) {
        direction = HandDirection.Down;
      }
      if (diff.x == 0 && diff.y == -1) {
        direction = HandDirection.Up;
      }
      if (diff.x == 1 && diff.y == 0) {
        direction = HandDirection.Right;
      }
      if (diff.x == -1 && diff.y == 0) {
        direction = HandDirection.Left;
      }
      Point(position, direction);
    }

    public void Point(Point position, HandDirection direction) {
      // The hand shares the shades' parent, so a shade's local position is valid for it. The hand
      // sits half a unit below the cell.
      hand.transform.localPosition = shades[position.x, position.y].transform.localPosition + Vector3.down * .5f;
      switch (direction) {
        case HandDirection.Up:
          hand.PointUp();
          break;
        case HandDirection.Down:
          hand.PointDown();
          break;
        case HandDirection.Left:
          hand.PointLeft();
          break;
        case HandDirection.Right:
          hand.PointRight();
          break;
      }
    }
  }
}
