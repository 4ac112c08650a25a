/*
 * Renders cells whose model type is Funky: SetSprite swaps in a larger shared background sprite,
 * and Explode builds a tween sequence that shows a label, plays a sound, then glows and clears
 * every position of the manual combo originating at this cell. The isExploding flag makes
 * SetSprite do nothing while that sequence runs, and its last callback clears the flag and
 * re-applies the sprite. For other cell types, SetSprite defers to the base class.
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using view.effects;
using _ = services.SharedSpritesMap;

namespace view.board.CellsEffects
{
    public class FunkyTilesCellEffects : BaseCellEffects
    {
        private Sprite funkySprite;
        /// <summary>
        /// True from the start of a Funky explosion until its 0.8s callback; while true, SetSprite
        /// leaves the image as it is.
        /// </summary>
        private bool isExploding;

        public FunkyTilesCellEffects(CellView cellView) : base(cellView)
        {
            funkySprite = _.GetSprite("funky_cell_bg");
        }

        public override void SetSprite(bool isShowCreation)
        {
            if (isExploding)
            {
                return;
            }

            // Reassigning only when the sprite differs means repeated calls on a Funky cell don't
            // restart the fade-in.
            if (cellView.cellModel.cellType == CellType.Funky && cellView.image.sprite != funkySprite)
            {
                cellView.image.sprite = funkySprite;
                if (isShowCreation)
                {
                    cellView.image.color = new Color(1, 1, 1, 0);
                    cellView.image.DOFade(1, .3f);
                }
                else
                {
                    cellView.image.color = Color.white;
                }

                // The Funky sprite is sized to 200 square; every other path resets the size to 140
                // before the base sprite logic runs.
                cellView.image.GetComponent<RectTransform>().sizeDelta = Vector2.one * 200f;
            }
            else
            {
                cellView.image.GetComponent<RectTransform>().sizeDelta = Vector2.one * 140f;
                base.SetSprite(isShowCreation);
            }
        }

        public override Sequence Explode(DestroyViewModel destroyModel)
        {
            if (cellView.cellModel.cellType == CellType.Funky)
            {
                isExploding = true;

                var seq = DOTween.Sequence();
                var currentPoint = new Point(cellView.x, cellView.y);

                // Only a manual combo whose origin is this cell triggers the effect; without one,
                // the flag is reset and null is returned.
                var funkyCombo = destroyModel.combosToDestroy.Find(
                    c => c.type == ComboType.Manual && c.origin == currentPoint);

                if (funkyCombo == null)
                {
                    isExploding = false;
                    return null;
                }

                seq.InsertCallback(0f, () =>
                {
                    Vector3 pos =
                        (cellView.transform.position + Vector3.up * 1.5f);
                    OnScreenEffects.ShowFlyingSpriteLabel(
                        pos,
                        "Funky",
                        0.4f, false, 1.1f);
                    services.SoundsManager.PlaySound(services.SFX.SFX_MIXER_FUNKY);
                });

                int pointIndex = 0;
                foreach (Point point in funkyCombo.positions)
                {
                    SlotView slotView = cellView.boardView.GetSlotView(point);
                    CellView cellView1 = cellView.boardView.GetCellView(point);
                    // Integer division starts glows in batches of four: positions 0–3 at 0.2s, 4–7
                    // at 0.4s, 8–11 at 0.6s. Yellow is used when no slot view exists.
                    seq.Insert(0.2f + (pointIndex / 4) * 0.2f,
                        cellView1.ShowCellGlow(slotView != null ? slotView.Slot.color : SlotColor.Yellow));
                    // Every glow is hidden at 0.8s, whenever it started.
                    seq.Insert(0.8f, cellView1.HideCellGlow());
                    pointIndex++;
                }

                seq.InsertCallback(0.8f, () =>
                {
                    cellView.prevCellModel = new CellModel();
                    // The flag must be cleared before SetSprite, or that call would return early.
                    isExploding = false;
                    SetSprite(false);
                });
                return seq;
            }

            return null;
        }
    }
}
