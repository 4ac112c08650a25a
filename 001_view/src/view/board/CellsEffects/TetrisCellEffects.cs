/*
 * Shows blue or red disco-light sprites at 200 units for cells whose current or previous colour is
 * blue or red. Such cells are redrawn only when SetSprite is reached through Explode; other calls
 * leave their image unchanged. All other cells are resized to 140 units and passed to the base.
 * Explode's callback resets the previous model, sets calledFromExplode, and calls SetSprite(true).
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using utils;
using _ = services.SharedSpritesMap;

namespace view.board.CellsEffects
{
    public class TetrisCellEffects : BaseCellEffects
    {
        private Sprite blueSprite;
        private Sprite redSprite;
        private bool calledFromExplode;

        public TetrisCellEffects(CellView cellView) : base(cellView)
        {
            blueSprite = _.GetSprite("disco-blue-light");
            redSprite = _.GetSprite("disco-red-light");
        }

        public override void SetSprite(bool isShowCreation)
        {
            if (cellView.cellModel.cellColor == SlotColor.Blue ||
                cellView.cellModel.cellColor == SlotColor.Red ||
                cellView.prevCellModel.cellColor == SlotColor.Blue ||
                cellView.prevCellModel.cellColor == SlotColor.Red)
            {
                // Outside an explode, blue or red cells keep their current image.
                if (!calledFromExplode)
                {
                    return;
                }

                // The flag is one-shot, so only the call made from Explode's callback redraws.
                calledFromExplode = false;
                
                // Only a blue result from GetSlotColor gives the blue sprite; any other colour,
                // e.g. a cell now green whose previous colour was red, gets the red sprite.
                cellView.image.sprite = GameColors.GetSlotColor(cellView.cellModel.cellColor) == SlotColor.Blue
                    ? blueSprite
                    : redSprite;

                if (isShowCreation)
                {
                    cellView.image.color = new Color(1, 1, 1, 0);
                    cellView.image.DOFade(1, .3f);
                }
                else
                {
                    cellView.image.color = Color.white;
                }

                // The disco sprite is drawn larger than the 140-unit default.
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
            var seq = DOTween.Sequence();
            seq.AppendCallback(() =>
            {
                // The previous model is reset first, so afterwards only the current colour can
                // select the disco branch.
                cellView.prevCellModel = new CellModel();
                calledFromExplode = true;
                SetSprite(true);
            });
            return seq;
        }
    }
}
