/*
 * Gives Vegas cells a background at 165 units that flips between 0 and 90 degrees in an endless
 * loop. Each SetSprite that gets past the deferral check first kills tweens on the cell transform,
 * which stops that loop. While the previous model is Vegas, SetSprite only records
 * changeSpriteOnExplode. In Explode's callback, a former Vegas cell that is the first Vegas cell
 * in its combo shows a "DoubleScore" label and sound. The callback then resets the previous model
 * and applies any recorded change.
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using view.effects;
using _ = services.SharedSpritesMap;

namespace view.board.CellsEffects
{
    public class VegasViewsCellEffects : BaseCellEffects
    {
        private Sprite vegasSprite;
        private bool changeSpriteOnExplode;

        public VegasViewsCellEffects(CellView cellView) : base(cellView)
        {
            vegasSprite = _.GetSprite("mixer-vegas-cell-background");
        }

        public override void SetSprite(bool isShowCreation)
        {
            // Keeps the Vegas look until Explode applies the recorded change.
            if (cellView.prevCellModel.cellType == CellType.Vegas)
            {
                changeSpriteOnExplode = true;
                return;
            }

            // The flip loop is tagged with the cell transform, so this kill also ends a loop
            // started by an earlier call.
            DOTween.Kill(cellView.transform);
            if (cellView.cellModel.cellType == CellType.Vegas && cellView.image.sprite != vegasSprite)
            {
                cellView.image.sprite = vegasSprite;
                if (isShowCreation)
                {
                    cellView.image.color = new Color(1, 1, 1, 0);
                    cellView.image.DOFade(1, .3f);
                }
                else
                {
                    cellView.image.color = Color.white;
                }

                // The starting angle is random, 0 or 90 degrees, and the flip callback below turns
                // to the other angle.
                int originalRotation = Random.value < .5f ? 0 : 90;

                cellView.image.transform.localEulerAngles = new Vector3(0, 0, originalRotation);

                var seq = DOTween.Sequence();

                seq.AppendCallback(() =>
                {
                    cellView.image.transform.localEulerAngles =
                        new Vector3(0, 0, originalRotation);
                });

                // Each instance waits between 1 and 1.1 s, so neighbouring Vegas tiles drift out
                // of step.
                seq.AppendInterval(Random.Range(1f, 1.1f));

                seq.AppendCallback(() =>
                {
                    cellView.image.transform.localEulerAngles =
                        new Vector3(0, 0, originalRotation == 0 ? 90 : 0);
                });

                // With -1 loops and Yoyo, the sequence plays forward and backward without end. The
                // tile swaps angle about once a second until the tweens on the cell transform are
                // killed.
                seq.SetLoops(-1, LoopType.Yoyo).SetTarget(cellView.transform);

                cellView.image.GetComponent<RectTransform>().sizeDelta = Vector2.one * 165f;
            }
            else
            {
                cellView.image.GetComponent<RectTransform>().sizeDelta = Vector2.one * 140f;
                base.SetSprite(isShowCreation);
            }
        }

        public override Sequence Explode(DestroyViewModel destroyModel)
        {
            var seq = DOTween.Sequence();
            seq.AppendCallback(() =>
            {
                if (cellView.prevCellModel.cellType == CellType.Vegas)
                {
                    var currentPoint = new Point(cellView.x, cellView.y);
                    var combo = destroyModel.combosToDestroy.Find(c => c.positions.Contains(currentPoint));
                    // The origin is the first position in the combo whose cell was Vegas before
                    // the explosion.
                    var origin = combo.positions.Find(p =>
                        cellView.boardView.GetCellView(p).prevCellModel.cellType == CellType.Vegas);

                    // Only the origin cell announces, so a combo holding several Vegas cells shows
                    // one label and plays one sound.
                    if (currentPoint == origin)
                    {
                        OnScreenEffects.ShowFlyingSpriteLabel(
                            cellView.transform.position + Vector3.up * 1.5f,
                            "DoubleScore", 0.4f, true, 1.25f);
                        services.SoundsManager.PlaySound(services.SFX.SFX_DOUBLE_SCORE);
                    }
                }

                // The reset happens after the origin check, because that check reads prevCellModel
                // on this and other cells.
                cellView.prevCellModel = new CellModel();
                if (changeSpriteOnExplode)
                {
                    changeSpriteOnExplode = false;
                    SetSprite(true);
                }
            });
            return seq;
        }
    }
}
