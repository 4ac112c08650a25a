using System.Collections.Generic;
using DG.Tweening;
using services;
using TMPro;
using UnityEngine;

namespace view.abilities
{
    /// <summary>
    /// Disco time: the glowing slots can be tapped until the countdown ends
    /// </summary>
    public class TapTimeEffect : AbilityGenericEffect
    {
        private static float activatedTime = -1f;

        public List<SlotView> glowingSlots = new List<SlotView>();

        private TextMeshPro countdownText;

        private void Awake()
        {
            countdownText = transform.Find("Countdown").GetComponent<TextMeshPro>();
        }

        /// <summary>
        /// Forgets when disco time started (a new game starts)
        /// </summary>
        public static void ResetActivatedTimeByTurn()
        {
            activatedTime = -1f;
        }

        public Sequence PlayDiscoSequence(BoardView board, List<SlotView> glowingSlots, int time)
        {
            this.glowingSlots = glowingSlots;
            if (activatedTime < 0)
            {
                activatedTime = Time.time;
            }
            int remaining = Mathf.Max(0, time - (int)(Time.time - activatedTime));

            float duration;
            Sequence sequence = GetEffect(board.isLeft, out duration);
            sequence.InsertCallback(0f, () => SoundsManager.PlaySound(SFX.SFX_DISCO_STINGER, 0f, 0.9f));
            sequence.InsertCallback(duration, () =>
            {
                glowingSlots.ForEach(slot => slot.AddColorGlow());
                for (int second = 0; second <= remaining; second++)
                {
                    int left = remaining - second;
                    DOVirtual.DelayedCall(second, () => countdownText.text = left.ToString()).SetTarget(this);
                }
            });
            return sequence;
        }

        public Sequence EndDiscoTime()
        {
            activatedTime = -1f;
            DOTween.Kill(this);
            Sequence sequence = DOTween.Sequence();
            sequence.AppendCallback(() => glowingSlots.ForEach(slot => slot.RemoveColorGlow()));
            sequence.Append(Hide());
            return sequence;
        }
    }
}
