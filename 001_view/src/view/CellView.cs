using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using UnityEngine.UI;
using view.board.CellsEffects;

namespace view
{
    /// <summary>
    /// Board cell under a slot: shows the cell type of the board mode (funky, bullseye, treasure...)
    /// </summary>
    public class CellView : MonoBehaviour
    {
        private const float GLOW_DURATION = 0.2f;

        public int x;
        public int y;
        public BoardView boardView { get; private set; }
        public Image image;
        public CellModel cellModel;
        public CellModel prevCellModel;

        private BaseCellEffects cellEffects;
        private Transform glow;

        private void Awake()
        {
            image = transform.Find("Image").GetComponent<Image>();
            glow = transform.Find("Glow");
            glow.gameObject.SetActive(false);
        }

        public void InitEffects(ArenaItemConfig config)
        {
            cellEffects = new BaseCellEffects(this);
            if (config == null)
            {
                return;
            }

            switch (config.GetBoardModelName())
            {
                case BoardModelName.FunkyTilesBoard:
                    cellEffects = new FunkyTilesCellEffects(this);
                    break;
                case BoardModelName.BullseyeBoard:
                    cellEffects = new BullseyeCellEffects(this);
                    break;
                case BoardModelName.BuriedTreasureBoard:
                    cellEffects = new BuriedTreasureCellEffects(this);
                    break;
                case BoardModelName.ExtraMovesBoard:
                    cellEffects = new ExtraMovesCellEffects(this);
                    break;
                case BoardModelName.RocketRiotBoard:
                    cellEffects = new RocketRiotCellEffects(this);
                    break;
                case BoardModelName.TetrisBoard:
                    cellEffects = new TetrisCellEffects(this);
                    break;
                case BoardModelName.VegasViewsBoard:
                    cellEffects = new VegasViewsCellEffects(this);
                    break;
            }
        }

        public void SetPosition(int x, int y)
        {
            this.x = x;
            this.y = y;
            boardView = GameBuilder.GameBoard.Find("View").GetComponent<BoardView>();
        }

        public void SetCell(CellModel cell)
        {
            prevCellModel = cellModel;
            cellModel = cell;
            cellEffects.SetSprite(false);
        }

        public Tween Convert(CellModel cell)
        {
            var sequence = DOTween.Sequence();
            sequence.AppendCallback(() =>
            {
                prevCellModel = cellModel;
                cellModel = cell;
                cellEffects.SetSprite(true);
            });
            return sequence;
        }

        public Tween Explode(DestroyViewModel destroyModel)
        {
            return cellEffects.Explode(destroyModel);
        }

        public Tween ShowCellGlow(SlotColor color)
        {
            glow.gameObject.SetActive(true);
            foreach (Transform child in glow)
            {
                child.gameObject.SetActive(child.name == color.ToString());
            }
            glow.localScale = Vector3.zero;
            return glow.DOScale(1f, GLOW_DURATION).SetTarget(transform);
        }

        public Tween HideCellGlow()
        {
            return glow.DOScale(0f, GLOW_DURATION).SetTarget(transform).OnComplete(() => glow.gameObject.SetActive(false));
        }
    }
}
