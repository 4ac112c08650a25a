/*
 * Switches the cell image to the extra-move background at 170 units when the cell is ExtraMove. In
 * the other branch the image is set to 140 units and the base handles it. Explode acts only for
 * Funky cells: it holds isExploding for 1 s, then resets the previous model and re-runs SetSprite.
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using _ = services.SharedSpritesMap;

namespace view.board.CellsEffects
{
    public class ExtraMovesCellEffects : BaseCellEffects
    {
        private Sprite xtraSprite;
        private bool isExploding;

        public ExtraMovesCellEffects(CellView cellView) : base(cellView)
        {
            xtraSprite = _.GetSprite("xtra_cell_bg");
        }

        public override void SetSprite(bool isShowCreation)
        {
            if (isExploding)
            {
                return;
            }

            // Stops any tweens on the cell transform before the image is changed.
            DOTween.Kill(cellView.transform);
            // Entry needs the sprite not to be set yet, so the fade-in below happens only on the
            // switch.
            if (cellView.cellModel.cellType == CellType.ExtraMove && cellView.image.sprite != xtraSprite)
            {
                cellView.image.sprite = xtraSprite;
                if (isShowCreation)
                {
                    // Starts fully transparent and fades to opaque over 0.3 s.
                    cellView.image.color = new Color(1, 1, 1, 0);
                    cellView.image.DOFade(1, .3f);
                }
                else
                {
                    cellView.image.color = Color.white;
                }

                cellView.image.GetComponent<RectTransform>().sizeDelta = Vector2.one * 170f;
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
                // For one second SetSprite returns early, after which the cell is refreshed
                // without a fade.
                seq.InsertCallback(1, () =>
                {
                    cellView.prevCellModel = new CellModel();
                    isExploding = false;
                    SetSprite(false);
                });
                return seq;
            }

            return null;
        }
    }
}
