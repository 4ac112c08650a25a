/*
 * Draws a bullseye overlay on a cell and keeps its score badge in step with the board. The first
 * SetSprite call for a Bullseye cell instantiates a prefab as a child of the cell. Each later call
 * reads the board's special score at the cell and animates the badge when that score changes.
 * Explode plays a collect animation when the slot's score exceeds 1. While it runs, isExploding
 * stops SetSprite from touching the badge. A callback at 1.5 s clears the flag and calls SetSprite
 * again to resync. The base SetSprite always runs last.
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using utils;
using view.effects;
using static controls.GameClientSide;

namespace view.board.CellsEffects
{
    public class BullseyeCellEffects : BaseCellEffects
    {
        private Transform bullseyeCell;
        private Transform scoreContainer;
        private TMP_Text bullseyeScoreText;
        private ParticleSystem collectPS;
        private Canvas scoreCanvas;
        /// <summary>
        /// Set from the start of Explode's sequence until its 1.5 s callback; while true, SetSprite
        /// skips the score comparison.
        /// </summary>
        private bool isExploding;
        /// <summary>
        /// Last score shown, starting at 0, so the first positive score grows the badge in rather
        /// than punching it.
        /// </summary>
        private int currentScore;

        public BullseyeCellEffects(CellView cellView) : base(cellView)
        {
        }

        public override void SetSprite(bool isShowCreation)
        {
            if (cellView.cellModel.cellType == CellType.Bullseye)
            {
                // The prefab is created once per effects instance; later calls reuse the cached
                // child references.
                if (bullseyeCell == null)
                {
                    bullseyeCell = PrefabManager.InstantiatePrefab(PrefabTypes.Slots.BullseyeCell).transform;
                    bullseyeScoreText = bullseyeCell.GetComponentInChildren<TMP_Text>();
                    scoreContainer = bullseyeCell.Find("ScoreContainer");
                    scoreCanvas = scoreContainer.GetComponent<Canvas>();
                    collectPS = bullseyeCell.GetComponentInChildren<ParticleSystem>();
                    
                    DOTween.Kill(cellView.transform);
                    bullseyeCell.SetParent(cellView.transform);
                    bullseyeCell.localPosition = Vector3.zero;
                    bullseyeCell.localScale = Vector3.one;
                }
            }
            
            

            if (!isExploding && cellView.cellModel.cellType == CellType.Bullseye)
            {
                var newScore = BoardSpecialScore(cellView.x, cellView.y);

                if (currentScore != newScore)
                {
                    Debug.Log($"SetSprite bullseye {currentScore},{newScore}");
                    // Score tweens use bullseyeCell as their target, so this stops any running
                    // badge animation before a new one starts.
                    DOTween.Kill(bullseyeCell);
                    // A new score of 0 or less only stops the animation, but currentScore is still
                    // updated below.
                    if (newScore > 0)
                    {
                        var seq = DOTween.Sequence();
                        seq.SetTarget(bullseyeCell);

                        // A drop, e.g. 3 to 1, shrinks the badge to 0 over 0.3 s and leaves the
                        // text unchanged.
                        if (newScore < currentScore)
                        {
                            seq.Insert(0f, scoreContainer.transform.DOScale(0, 0.3f).SetEase(Ease.InBack));
                        }
                        else
                        {
                            bullseyeScoreText.text = "+" + newScore;
                            seq.InsertCallback(0f, () =>
                            {
                                services.SoundsManager.PlaySound(services.SFX.SFX_MIXER_BULLSEYE_COUNTER);
                            });

                            // From 0 the badge scales up from hidden; from a positive score, e.g.
                            // 2 to 4, it punches by 0.3 over 0.8 s.
                            if (currentScore == 0)
                            {
                                seq.Insert(0, scoreContainer.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack));
                            }
                            else
                            {
                                seq.Insert(0,
                                    scoreContainer.transform.DOPunchScale(Vector3.one * 0.3f, 0.8f, 10, 1));
                            }
                        }
                    }
                }

                // This is updated even when nothing changed, so repeat calls with the same score
                // animate nothing.
                currentScore = newScore;
            }

            base.SetSprite(isShowCreation);
        }

        public override Sequence Explode(DestroyViewModel destroyModel)
        {
            var currentPoint = new Point(cellView.x, cellView.y);
            // Slot scores of 1 or less get no collect animation, and neither do non-bullseye
            // cells; both return null.
            if (cellView.cellModel.cellType == CellType.Bullseye && cellView.boardView.GetSlotView(currentPoint).Slot.score > 1)
            {
                var bullseyeCombo = destroyModel.combosToDestroy.Find(c => c.positions.Contains(currentPoint));
                // Combos with the BULLSEYE_ALWAYS ability skip the collect animation and get the
                // base null result.
                if(bullseyeCombo.specialAbilityType == SpecialAbilityType.BULLSEYE_ALWAYS)
                    return base.Explode(destroyModel);

                destroyModel.player.SetScoreTabCloseDelayLong();
                
                isExploding = true;

                DOTween.Kill(bullseyeCell);
                var seq = DOTween.Sequence();
                // Timeline: from 0 s the badge grows to 2x over 0.8 s. From 1.2 s it shrinks to 0,
                // ending at 1.5 s, when the reset callback fires.
                seq.Insert(0f, scoreContainer.transform.DOScale(Vector3.one * 2f, 0.8f).SetEase(Ease.OutElastic, 1, 0.3f));
                seq.InsertCallback(0f, () =>
                    {
                        services.SoundsManager.PlaySound(services.SFX.SFX_MIXER_BULLSEYE_COLLECT);
                        OnScreenEffects.ShowFlyingSpriteLabel(
                            cellView.transform.position + Vector3.up * 1.5f,
                            "Bullseye", 1, false, 1.25f);
                        collectPS.Play();
                    });
                seq.Insert(1.2f, scoreContainer.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack));
                seq.InsertCallback(1.5f, () =>
                {
                    isExploding = false;
                    // Re-running SetSprite after the flag clears picks up the board's score after
                    // the explosion.
                    SetSprite(false);
                });
                return seq;
            }

            return null;
        }

        private int BoardSpecialScore(int x, int y)
        {
            // The cast requires the current game's board to be a BullseyeBoard; any other board
            // type throws InvalidCastException.
            return ((BullseyeBoard) CurrentGame.Logic.Board).BoardSpecialScore(new Point(x, y));
        }
    }
}
