/*
 * Builds one DOTween sequence for the clover effect. It raises a leprechaun from below, fades in a
 * border and a glow, and starts two particle systems. For every target in sourceToTargetColored, a
 * copy of CloverTemplate appears at the source slot, spins as it flies to the target, and shrinks.
 * Each later source key starts 0.5 s after the previous one. The conversions argument is never
 * read, so sourceToTargetColored must be filled before GetEffect runs. Once every inserted step
 * has ended plus one second, everything exits, the glowing slots lose their glow, and the object
 * destroys itself.
 */
using services;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using view.effects;
using utils;
// using view.abilities.rainbowEffect;

namespace view.abilities
{
    public class CrazyCloversEffect : AbilityConversionEffect
    {
        public float leperEnterTime = 0f;
        public List<SlotView> glowingSlots;
        public List<Transform> clovers;


        public bool startTest = false;
        public SlotView sourceSlot = null;
        public List<SlotView> targetSlots = null;
        /// <summary>
        /// Drives clover creation: each key is a source slot, and each slot in its list gets one
        /// clover.
        /// </summary>
        public Dictionary<SlotView, List<SlotView>> sourceToTargetColored = new Dictionary<SlotView, List<SlotView>>();
        public Dictionary<SlotView, ConvertEffectModel> targetToConvertEffectModel = new Dictionary<SlotView, ConvertEffectModel>();

        /// <summary>
        /// GetEffect adds 0.5 to this for each source key and never restores it, so the value
        /// carries over to any later call.
        /// </summary>
        public float cloverAppearTime = 1.2f;
        public float conversionStartTime = 1.6f;


        public override Sequence GetEffect(ConvertEffectModel[] conversions, bool isLeft, out float time)
        {
            glowingSlots = new List<SlotView>();
            clovers = new List<Transform>();
            Sequence seq = DOTween.Sequence();
            time = 3.5f;

            Transform leper = transform.Find("Leprechaun");
            // The 7-unit drop is undone by the relative +7 move inserted next, which returns the
            // leprechaun to its placed position.
            leper.localPosition += Vector3.down * 7;

            seq.Insert(leperEnterTime, leper.DOLocalMoveY(7f, 0.4f).SetEase(Ease.OutBack).SetRelative(true));
            // These breathing tweens are not inserted into seq, so they run on their own clock.
            // Each runs 16 one-second yoyo loops, starting 0.6 s after entry.
            leper.DOScaleX(1.03f, 1).SetLoops(16, LoopType.Yoyo).SetEase(Ease.Linear).SetDelay(leperEnterTime + 0.6f);
            leper.DOScaleY(0.96f, 1).SetLoops(16, LoopType.Yoyo).SetEase(Ease.Linear).SetDelay(leperEnterTime + 0.6f);
            seq.InsertCallback(leperEnterTime, () => { SoundsManager.PlaySound(SFX.SFX_CRAZY_CLOVERS_LEPRECHAUN_APPEAR, 0, 0.9f); });
            seq.InsertCallback(leperEnterTime, () => { SoundsManager.PlaySound(SFX.SFX_CRAZY_CLOVERS_LEPRECHAUN_LAUGH, 0, 0.9f); });

            ParticleSystem clovergreenps = transform.Find("TopParticles").GetComponent<ParticleSystem>();
            seq.InsertCallback(0.1f, clovergreenps.Play);

            ParticleSystem cloverrainps = transform.Find("CloverPS").GetComponent<ParticleSystem>();
            seq.InsertCallback(0.3f, cloverrainps.Play);


            Transform logo = transform.Find("Logo");
            logo.localScale = Vector3.zero;
            seq.Insert(0.1f, logo.DOScale(1, 0.8f).SetEase(Ease.OutElastic, 0.3f));

            SpriteRenderer topgreen = transform.Find("TopGreenBorder").GetComponent<SpriteRenderer>();
            topgreen.color = new Color(1, 1, 1, 0f);
            seq.Insert(0.1f, topgreen.DOFade(1, 0.3f));
            SpriteRenderer glow = transform.Find("Glow").GetComponent<SpriteRenderer>();
            glow.color = new Color(1, 1, 1, 0f);
            seq.Insert(leperEnterTime + 0.2f, glow.DOFade(1, 0.3f));
            // Scale and rotation of the glow also run outside seq; the scale tween loops forever
            // (-1).
            glow.transform.DOScale(2.8f, 2).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
            glow.transform.DOLocalRotate(new Vector3(0, 0, 120), 4, RotateMode.WorldAxisAdd).SetEase(Ease.Linear);

            Transform cloverTemplate = transform.Find("CloverTemplate");
            Transform cloverStream = transform.Find("CloverStreamPS");

            // With the default 1.2 and two sources holding 3 and 1 targets, the first source's
            // three clovers appear at 1.2, move at 1.6 and shrink over 2.1–2.4. The second
            // source's clover appears at 1.7.
            foreach (KeyValuePair<SlotView, List<SlotView>> nuke in sourceToTargetColored)
            {
                foreach (SlotView target in nuke.Value)
                {
                    // This local hides the field of the same name.
                    SlotView sourceSlot = nuke.Key;
                    Transform clover = Instantiate<Transform>(cloverTemplate);
                    clovers.Add(clover);
                    clover.SetParent(transform);
                    clover.position = sourceSlot.transform.position;
                    clover.localScale = Vector3.zero;
                    seq.Insert(cloverAppearTime, clover.DOScale(1, 0.3f).SetEase(Ease.OutBack));
                    // The sound is queued once per clover, so clovers sharing a start time play
                    // overlapping sounds.
                    seq.InsertCallback(cloverAppearTime, () => { SoundsManager.PlaySound(SFX.SFX_CRAZY_CLOVERS_APPEAR, 0, 0.9f); });

                    seq.Insert(cloverAppearTime + 0.4f, clover.DOMove(target.transform.position, 0.3f).SetEase(Ease.OutSine));
                    seq.InsertCallback(cloverAppearTime + 0.4f, () => { SoundsManager.PlaySound(SFX.SFX_CRAZY_CLOVERS_MOVE, 0, 0.9f); });
                    seq.Insert(cloverAppearTime + 0.4f, clover.DOLocalRotate(new Vector3(0, 0, 360), 0.6f, RotateMode.LocalAxisAdd).SetEase(Ease.OutBack));
                    seq.Insert(cloverAppearTime + 0.9f, clover.DOScale(0, 0.3f).SetEase(Ease.InSine));
                }
                cloverAppearTime += 0.5f;
            }
            // The template is removed only after every clone has been made from it.
            DestroyImmediate(cloverTemplate.gameObject);
            // Duration(true) counts loops, and time2 is one second after the last inserted step.
            // With leperEnterTime 0 and one source with one target, the clover ends at 2.4, so
            // time2 is 3.4 and the reported time is 3.9.
            float time2 = seq.Duration(true) + 1;
            seq.Insert(time2, leper.DOLocalMoveY(-7f, 0.4f).SetEase(Ease.OutBack).SetRelative(true));
            seq.InsertCallback(time2, () => { SoundsManager.PlaySound(SFX.UI_SWOOSH_TRANSITIONS, 0, 0.9f); });
            seq.Insert(time2, topgreen.DOFade(0, 0.3f));
            seq.Insert(time2, glow.DOFade(0, 0.3f));
            seq.InsertCallback(time2, clovergreenps.Stop);

            // This is a second shrink-to-zero for every clover at time2, using InBack.
            foreach (Transform clover in clovers)
            {
                seq.Insert(time2, clover.DOScale(0, 0.3f).SetEase(Ease.InBack));
            }
            // The reported time falls 0.5 s after the exit, once the 0.3 s fades and the 0.4 s
            // drop are done.
            time = time2 + 0.5f;
            seq.InsertCallback(time, () =>
            {
                foreach (SlotView slot in glowingSlots)
                {
                    slot.RemoveColorGlow(0.2f);
                }
                // The GameObject is removed 3 s after this callback fires.
                Destroy(gameObject, 3);
            });

            return seq;
        }

        /// <summary>
        /// This is an inspector test hook: setting startTest runs GetEffect once with null
        /// conversions, which GetEffect never reads.
        /// </summary>
        void Update()
        {
            if (startTest)
            {
                startTest = false;
                float time = 0;
                GetEffect(null, true, out time);
            }
        }
    }
}
