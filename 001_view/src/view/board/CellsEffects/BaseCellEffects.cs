/*
 * Base per-cell visual behaviour: the cell image's starting sprite and colour are captured once at
 * construction, and SetSprite restores them for Normal cells only. Explode returns null, so
 * callers get no sequence unless a subclass overrides it.
 */
using DG.Tweening;
using Match3Engine.Data;
using UnityEngine;

namespace view.board.CellsEffects
{
    public class BaseCellEffects
    {
        protected CellView cellView;
        protected Sprite defaultSprite;
        protected Color defaultColor;

        public BaseCellEffects(CellView cellView)
        {
            this.cellView = cellView;
            // These values are read when the effects object is built, so they are whatever the
            // image showed at that moment.
            defaultSprite = cellView.image.sprite;
            defaultColor = cellView.image.color;
        }

        public virtual void SetSprite(bool isShowCreation)
        {
            if (cellView.cellModel.cellType == CellType.Normal)
            {
                cellView.image.sprite = defaultSprite;
                if (isShowCreation)
                {
                    // With creation shown, the colour tweens back over 0.2 s instead of snapping.
                    cellView.image.DOColor(defaultColor, 0.2f);
                }
                else
                {
                    cellView.image.color = defaultColor;
                }
            }
        }

        public virtual Sequence Explode(DestroyViewModel destroyModel)
        {
            return null;
        }
    }
}
