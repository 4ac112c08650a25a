/*
 * Gives BuriedTreasure and BuriedTreasureNoLuck cells a treasure overlay. The overlay is
 * instantiated as a child of the cell on demand and destroyed once the cell becomes any other
 * type. Explode builds a 1.5 s reveal: the question marks pulse in staggered waves and a glow
 * turns on. At 1.2 s a sound and a flying label chosen by the cell type appear. At 1.5 s the
 * previous model is reset, isExploding clears, and SetSprite runs again so the overlay is removed
 * or kept to match the new cell. Combos with the BULLSEYE_ALWAYS ability skip the reveal.
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using utils;
using view.effects;

namespace view.board.CellsEffects
{
    public class BuriedTreasureCellEffects : BaseCellEffects
    {
        private Transform treasureCell;
        private TMP_Text[] questionMarks;
        private ParticleSystem collectPS;
        private bool isExploding;

        public BuriedTreasureCellEffects(CellView cellView) : base(cellView)
        {
        }

        public override void SetSprite(bool isShowCreation)
        {
            // While the reveal runs, updates are ignored so the overlay isn't destroyed before its
            // timeline finishes.
            if (isExploding)
            {
                return;
            }

            DOTween.Kill(cellView.transform);

            if ((cellView.cellModel.cellType == CellType.BuriedTreasure) || (cellView.cellModel.cellType == CellType.BuriedTreasureNoLuck))
            {
                if (treasureCell == null)
                {
                    treasureCell = PrefabManager.InstantiatePrefab(PrefabTypes.Slots.BuriedTreasureCell).transform;
                    questionMarks = treasureCell.GetComponentsInChildren<TMP_Text>();
                    collectPS = treasureCell.GetComponentInChildren<ParticleSystem>();

                    DOTween.Kill(cellView.transform);
                    treasureCell.SetParent(cellView.transform);
                    treasureCell.localPosition = Vector3.zero;
                    treasureCell.localScale = Vector3.one;
                }
            }
            else
            {
                // Other cell types drop the overlay, and the base then restores the default image
                // for Normal cells.
                if (treasureCell != null)
                {
                    Object.Destroy(treasureCell.gameObject);
                    treasureCell = null;
                }

                base.SetSprite(isShowCreation);
            }
        }

        public override Sequence Explode(DestroyViewModel destroyModel)
        {
            if ((cellView.cellModel.cellType == CellType.BuriedTreasure) || (cellView.cellModel.cellType == CellType.BuriedTreasureNoLuck))
            {
                var currentPoint = new Point(cellView.x, cellView.y);
                // The first combo containing this cell decides whether the reveal is skipped.
                var bullseyeCombo = destroyModel.combosToDestroy.Find(c => c.positions.Contains(currentPoint));
                if(bullseyeCombo.specialAbilityType == SpecialAbilityType.BULLSEYE_ALWAYS)
                    return base.Explode(destroyModel);

                isExploding = true;

                DOTween.Kill(treasureCell);
                var seq = DOTween.Sequence();
                seq.InsertCallback(0f, () =>
                {
                    services.SoundsManager.PlaySound(services.SFX.SFX_BURIED_TREASURE_QUESTION_SHUFFLE);
                });
                
                // The label name also selects the sound played at 1.2 s.
                string labelName = cellView.cellModel.cellType == CellType.BuriedTreasure ? "BuriedTreasure" : "NoLuck";

                // Each mark runs five 0.2 s scale steps (1.0 s), and marks start 0.1 s apart. With
                // three marks, the last one finishes at 1.2 s.
                for (int i = 0; i < questionMarks.Length; i++)
                {
                    var internalSeq = DOTween.Sequence();
                    internalSeq.Insert(0f, questionMarks[i].transform.DOScale(2, .2f));
                    internalSeq.Append(questionMarks[i].transform.DOScale(1, .2f));
                    internalSeq.Append(questionMarks[i].transform.DOScale(2, .2f));
                    internalSeq.Append(questionMarks[i].transform.DOScale(1, .2f));
                    internalSeq.Append(questionMarks[i].transform.DOScale(0, .2f));
                    seq.Insert(i * 0.1f, internalSeq);
                }

                seq.InsertCallback(0f, () =>
                {
                    // The glow is looked up by the child name "Glow" in the prefab.
                    treasureCell.Find("Glow").gameObject.SetActive(true);
                });
                seq.InsertCallback(1.2f, () =>
                {
                    services.SoundsManager.PlaySound(labelName == "NoLuck" ? services.SFX.SFX_BURIED_TREASURE_NO_LUCK : services.SFX.SFX_BURIED_TREASURE_TREASURE_FOUND);
                    Vector3 pos =
                        (cellView.transform.position + Vector3.up * .8f);
                    OnScreenEffects.ShowFlyingSpriteLabel(
                        pos,
                        labelName,
                        0.4f, false, 1.25f, glowColor: new Color(0, 0, 0, 0.2f));
                });
                seq.InsertCallback(1.5f, () =>
                {
                    // The previous-state model is replaced with a fresh one before the refresh.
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
