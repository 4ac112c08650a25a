/*
 * Builds one timed DOTween sequence for a balloon ability. A shiny label is tinted by side and
 * started. Then, for each board column holding affected slots, a balloon appears at the column's
 * highest-y slot, sways, rises and shrinks while that column's slots glow white one after another.
 * The logo later shrinks, glows are removed at the reported time, and this object is destroyed
 * after the sequence ends. The caller learns the total duration through the out parameter.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;
using services;
using UnityEngine;
using utils;
using view.effects;

namespace view.abilities
{
    public class BalloonBlastEffect : AbilityDestructiveEffect
    {
        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            // The duration is fixed at 3.8 seconds whatever the slot count, and it doubles as the
            // moment every glow is removed.
            time = 3.8f;
            
            ShinyLabelEffect effectsParent = GetComponent<ShinyLabelEffect>();
            effectsParent.transform.Find("BeamsThick/Sprite").GetComponent<_2dxFX_Color>()._Color
                = GameColors.GetAbilityColor(isLeft);
            effectsParent.transform.SetParent(transform);

            Transform logo = effectsParent.transform.Find("Text/Image");

            Sequence shinySequence = effectsParent.Init(null, 0.7f);

            shinySequence.InsertCallback(0f, () =>
            {
                SoundsManager.PlaySound(SFX.SFX_BALLOON_LOGO_APPEAR, 0f, 0.9f);
            });

            float enterDuration = effectsParent.EnterDuration;

            int width = 7;
            // The width falls back to 7 only when there are no slots, in which case no column
            // finds slots and no balloon is made.
            if (slots.Count > 0)
            {
                width = slots[0].boardView.WIDTH;
            }

            Transform balloonPrefab = base.transform.Find("BalloonTemplate");
            for (int x = 0; x < width; x++)
            {
                // Sorting on -y puts the highest y first, so the balloon starts there and the glow
                // runs down the column 0.1s per slot.
                List<SlotView> slotsInColumn = slots.FindAll(slot => slot.x == x).OrderBy(slot => -slot.y).ToList();

                if (slotsInColumn.Count > 0)
                {
                    float balloonAppearTime = 1f;
                    Transform balloon = Instantiate(balloonPrefab).GetComponent<Transform>();
                    balloon.SetParent(transform);
                    balloon.localScale = Vector3.zero;
                    balloon.position = slotsInColumn[0].transform.position;
                    balloon.localEulerAngles = new Vector3(0, 0, -15);

                    Sequence balloonSequence = DOTween.Sequence();
                    balloonSequence.InsertCallback(0f, () =>
                    {
                        SoundsManager.PlaySound(SFX.SFX_BALLOON_APPEAR, 0f, 0.9f);
                    });
                    // Four yoyo loops of 0.7s span 2.8s, so the sway outlasts the balloon, which
                    // has shrunk to zero by 2.3s.
                    balloonSequence.Insert(0f, balloon.DORotate(new Vector3(0, 0, 16), 0.7f).SetLoops(4, LoopType.Yoyo));
                    balloonSequence.Insert(0f, balloon.DOScale(0.6f, 0.3f).SetEase(Ease.OutBack));

                    balloonSequence.InsertCallback(balloonAppearTime, () =>
                    {
                        SoundsManager.PlaySound(SFX.SFX_BALLOON_FLYING, 0f, 0.9f);
                    });
                    balloonSequence.Insert(balloonAppearTime, balloon.DOMoveY(10f, 1.2f).SetRelative().SetEase(Ease.OutSine));
                    balloonSequence.Insert(balloonAppearTime + 1f, balloon.DOScale(0, 0.3f).SetEase(Ease.OutSine));

                    for (int i = 0; i < slotsInColumn.Count; i++)
                    {
                        SlotView slot = slotsInColumn[i];
                        balloonSequence.InsertCallback(balloonAppearTime + i * 0.1f, () => {slot.AddColorGlow(SlotColor.White, 1f);});
                    }
                    // Columns are staggered by 0.1s. For example, column 3's balloon appears at
                    // 1.1s, rises from 2.1s and vanishes by 3.4s.
                    shinySequence.Insert(0.8f + x * 0.1f, balloonSequence);
                }
            }

            // The template is removed only after the loop, because every column clones it.
            DestroyImmediate(balloonPrefab.gameObject);

            shinySequence.Insert(2f + 0.5f, logo.DOScale(0f, 0.3f).SetEase(Ease.InBack));
            shinySequence.InsertCallback(enterDuration, () =>
            {
                logo.SetParent(transform);
            });

            foreach (SlotView slot in slots)
            {
                shinySequence.InsertCallback(time, () =>
                {
                    slot.RemoveColorGlow(0.2f);
                });
            }

            shinySequence.AppendCallback(() =>
            {
                // Destruction is delayed 3s past the sequence's end.
                Destroy(gameObject, 3f);
            });

            return shinySequence;
        }
    }
}
