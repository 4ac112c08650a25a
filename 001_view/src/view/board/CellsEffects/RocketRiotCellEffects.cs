/*
 * Gives RocketTarget cells a red background at 165 units, rotated at random by 0 or 90 degrees.
 * While the previous model is a rocket target, SetSprite only records changeSpriteOnExplode and
 * returns. Explode's callback then resets the previous model and, if a change was recorded, calls
 * SetSprite(true) so the new state fades in after destruction.
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using _ = services.SharedSpritesMap;

namespace view.board.CellsEffects
{
    public class RocketRiotCellEffects : BaseCellEffects
    {
        private Sprite tileBG;
        private bool changeSpriteOnExplode;

        public RocketRiotCellEffects(CellView cellView) : base(cellView)
        {
            tileBG = _.GetSprite("red_cell_bg");
        }

        public override void SetSprite(bool isShowCreation)
        {
            // Holds the old rocket look until Explode runs the recorded change.
            if (cellView.prevCellModel.cellType == CellType.RocketTarget)
            {
                changeSpriteOnExplode = true;
                return;
            }

            // The sprite check means the fade-in and random rotation happen only when the tile
            // first becomes a target.
            if (cellView.cellModel.cellType == CellType.RocketTarget && cellView.image.sprite != tileBG)
            {
                cellView.image.sprite = tileBG;
                if (isShowCreation)
                {
                    cellView.image.color = new Color(1, 1, 1, 0);
                    cellView.image.DOFade(1, .3f);
                }
                else
                {
                    cellView.image.color = Color.white;
                }

                // Half the tiles end up upright and half turned a quarter, so neighbouring targets
                // differ.
                int originalRotation = Random.value < .5f ? 0 : 90;

                cellView.image.transform.localEulerAngles = new Vector3(0, 0, originalRotation);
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
            // Explode's sequence always resets prevCellModel, even when no change was recorded.
            seq.AppendCallback(() =>
            {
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
