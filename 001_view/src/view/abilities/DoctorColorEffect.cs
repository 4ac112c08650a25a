/*
 * Plays a staged animation in which a doctor figure and coloured vials appear, switch from one
 * slot colour to another with particle sparks, and then retract. GetEffect builds a DOTween
 * timeline of callbacks. On an instance's first call it runs Init and schedules Show, and every
 * call schedules SwitchColor. On the call flagged isLast it also schedules stopping the vial bob,
 * Hide, onDone and destruction of the object. Show and SwitchColor read their timings and eases
 * from a parameter prefab loaded from Resources, and both rely on the per-colour alpha table that
 * Init fills.
 */
using DG.Tweening;
using Match3Engine.Data;
using services;
using System.Collections.Generic;
using UnityEngine;
using utils;

namespace view.abilities
{
    public class DoctorColorEffect : AbilityConversionEffect
    {
        public List<SlotView> slotsToConvert;
        /// <summary>
        /// Colour the doctor and vial show before the switch; Show uses it on the first call, and
        /// SwitchColor cross-fades from it to targetColor.
        /// </summary>
        public SlotColor sourceColor;
        public SlotColor targetColor;
        /// <summary>
        /// Only when this is true does GetEffect schedule the teardown, Hide and onDone.
        /// </summary>
        public bool isLast;
        public System.Action onDone;

        /// <summary>
        /// Endless bobbing of MainTube. It is created when the first punch in SwitchColor
        /// completes, paused during later punches and killed at teardown.
        /// </summary>
        private Tween tubeTween;
        /// <summary>
        /// Alpha each coloured doctor sprite has in the scene, recorded once in Init; Show and
        /// SwitchColor fade up to these values instead of to 1.
        /// </summary>
        private Dictionary<SlotColor, float> doctorAlpha = new Dictionary<SlotColor, float>();

        /// <summary>
        /// Authored local Y of dr_None; Init pushes the back 7.5 units below it, and Show moves it
        /// back up.
        /// </summary>
        private float doctorBackLayoutY;
        private float tubesBackLayoutY;

        private Transform doctorContainer;
        private Transform doctorBack;

        /// <summary>
        /// Each colour here must have a dr_&lt;colour&gt; child under the doctor container and a
        /// MainTube/&lt;colour&gt;/Tube vial, since every lookup is by name.
        /// </summary>
        private static SlotColor[] Colors = 
        { 
            SlotColor.Purple,
            SlotColor.Yellow,
            SlotColor.Green,
            SlotColor.Orange
        };

        /// <summary>
        /// Shared by all instances and rewritten on every GetEffect call, so they describe only the
        /// most recent call; IsFirst is true only when that call was its instance's first.
        /// </summary>
        public static bool IsFirst;
        public static bool IsLast;

        private bool isFirst = true;

        /// <summary>
        /// Cached here so Init, Show, SwitchColor and Hide can search the doctor's children; it
        /// must be set before GetEffect runs.
        /// </summary>
        void Awake() 
        {
            doctorContainer = transform.Find("Doctor/Container");
        }

        /// <summary>
        /// Puts the rig into its hidden start pose: every tint and vial is inactive, and the back
        /// pieces are pushed below their layout positions for Show to raise.
        /// </summary>
        void Init()
        {
            foreach (var color in Colors)
            {
                var colorSprite = doctorContainer.Find(string.Format("dr_{0}", color)).GetComponent<SpriteRenderer>();
                colorSprite.gameObject.SetActive(false);
                // Recorded only once, because a later Init (for example from the Update preview)
                // would otherwise store whatever alpha Show or SwitchColor left, such as 0.
                if (!doctorAlpha.ContainsKey(color)) doctorAlpha[color] = colorSprite.color.a;
                transform.Find(string.Format("MainTube/{0}/Tube", color)).gameObject.SetActive(false);
            }

            doctorBack = doctorContainer.Find("dr_None");
            doctorBackLayoutY = doctorBack.localPosition.y;
            // These starting offsets are undone by Show: -7.5 here matches the move back to
            // doctorBackLayoutY, and the -3 on each back tube matches its +3 relative rise.
            doctorBack.localPosition = new Vector3(0, doctorBackLayoutY - 7.5f);
            transform.Find("TubesBack/tube_Purple").localPosition += new Vector3(0, -3);
            transform.Find("TubesBack/tube_Yellow").localPosition += new Vector3(0, -3);
            transform.Find("TubesBack/tube_Green").localPosition += new Vector3(0, -3);
            transform.Find("TubesBack/tube_Orange").localPosition += new Vector3(0, -3);
            // An endless 0.1-unit yoyo bob over 1 s; the tween is not stored, so nothing in this
            // class stops it.
            transform.Find("Doctor").DOMoveY(0.1f, 1).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }

        /// <summary>
        /// The returned sequence holds only callbacks. Show and SwitchColor build their own
        /// sequences when those callbacks fire, so their lengths are not part of seq, and time is
        /// always reported as 0.
        /// </summary>
        public override Sequence GetEffect(ConvertEffectModel[] conversions, bool isLeft, out float time)
        {
            time = 0;

            var seq = DOTween.Sequence();

            // Cleared on every call so the static flag reflects only this call.
            IsFirst = false;

            if (isFirst)
            {
                IsFirst = true;

                isFirst = false;
                Init();
                seq.InsertCallback(0.2f, () => 
                {
                    Show(sourceColor);
                });
            }

            IsLast = isLast;
            // A first call switches at 2.2 s to leave room for Show, which starts at 0.2 s; later
            // calls switch at once.
            float end = IsFirst ? 2.2f : 0;

            seq.InsertCallback(end, () => 
            {
                SwitchColor(sourceColor, targetColor);
            });

            if (isLast)
            {
                // Teardown waits 0.07 s per conversion plus 1.5 s after the switch. For example, a
                // first call with 10 conversions gives 2.2 + 0.7 + 1.5 = 4.4 s, and a later call
                // with 10 gives 2.2 s.
                end += 0.07f * conversions.Length + 1.5f;

                seq.InsertCallback(end, () => 
                {
                    // Kill(false) stops the bob where it is, without jumping to its end value,
                    // before Hide moves MainTube.
                    tubeTween.Kill(false);
                });
                
                seq.InsertCallback(end, () => 
                {
                    Hide();
                });

                seq.InsertCallback(end, () => 
                {
                    if (onDone != null) onDone();
                });

                seq.InsertCallback(end, () => 
                {
                    // The 3 s delay outlives Hide's 0.7 s sequence. The parameter prefabs parented
                    // to this object go with it.
                    Destroy(gameObject, 3);
                });
            }

            return seq;
        }

        /// <summary>
        /// Brings one colour on stage: the back and back tubes rise, the vial jumps up out of its
        /// mask, and the doctor tint fades in to its recorded alpha.
        /// </summary>
        private Tween Show(SlotColor color)
        {
            foreach (var clr in Colors)
            {
                // Only the requested colour's doctor sprite stays active; it starts transparent.
                doctorContainer.Find(string.Format("dr_{0}", clr)).gameObject.SetActive(false);
            }

            var sprite = doctorContainer.Find(string.Format("dr_{0}", color)).GetComponent<SpriteRenderer>();

            sprite.gameObject.SetActive(true);
            sprite.sortingOrder = 2;
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);

            var clrTube = transform.Find(string.Format("MainTube/{0}", color));
            var tube = clrTube.Find("Tube").GetComponent<SpriteRenderer>();
            tube.sortingOrder = 10;
            tube.color = new Color(tube.color.r, tube.color.g, tube.color.b, 1);
            tube.gameObject.SetActive(true);
            // The vial starts 3 units down and clipped to the mask, so it seems to rise out of it;
            // the 'tube move 1' step turns clipping off when it arrives.
            tube.transform.localPosition = new Vector3(0, -3);
            tube.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;

            // Timings, durations, eases and target values come from named entries in this prefab;
            // parenting it here ties its lifetime to the effect's.
            var go = Instantiate(Resources.Load("Prefabs/SequenceParams/DoctorColor_Show")) as GameObject;
            var asp = go.GetComponent<AnimationSequenceParams>();
            asp.transform.SetParent(transform);


            var seq = DOTween.Sequence();
            var p = asp["back dr move"];
            // Returns the back from 7.5 units below to its layout Y.
            if (p != null) seq.Insert(p.start, doctorBack.DOLocalMoveY(doctorBackLayoutY, p.duration).SetEase(p.ease, p.easeParams.x, p.easeParams.y));

            seq.InsertCallback(p.start, () =>
            {
                SoundsManager.PlaySound(SFX.SFX_DOCTOR_COLOR_APPEAR, 0, 0.9f);
            });

            seq.InsertCallback(p.start, () =>
            {
                SoundsManager.PlaySound(SFX.SFX_DOCTOR_COLOR_LAUGH, 0, 0.9f);
            });

            p = asp["back tubes move"];
            // Each back tube rises the 3 units Init took away, staggered by 0.05 s in purple,
            // yellow, green, orange order.
            if (p != null) seq.Insert(p.start, transform.Find("TubesBack/tube_Purple").DOLocalMoveY(3, p.duration).SetRelative().SetEase(p.ease, p.easeParams.x, p.easeParams.y));
            if (p != null) seq.Insert(p.start + 0.05f, transform.Find("TubesBack/tube_Yellow").DOLocalMoveY(3, p.duration).SetRelative().SetEase(p.ease, p.easeParams.x, p.easeParams.y));
            if (p != null) seq.Insert(p.start + 0.1f, transform.Find("TubesBack/tube_Green").DOLocalMoveY(3, p.duration).SetRelative().SetEase(p.ease, p.easeParams.x, p.easeParams.y));
            if (p != null) seq.Insert(p.start + 0.15f, transform.Find("TubesBack/tube_Orange").DOLocalMoveY(3, p.duration).SetRelative().SetEase(p.ease, p.easeParams.x, p.easeParams.y));


            p = asp["tube move 1"];
            // Here p.floatValue is an absolute local Y target, unlike the relative back-tube
            // moves.
            if (p != null) seq.Insert(p.start, tube.transform.DOLocalMoveY(p.floatValue, p.duration).SetEase(p.ease, p.easeParams.x, p.easeParams.y).OnComplete(() =>
            {
                tube.maskInteraction = SpriteMaskInteraction.None;
            }));

            seq.InsertCallback(p.start, () =>
            {
                SoundsManager.PlaySound(SFX.SFX_DOCTOR_COLOR_VIAL_JUMP, 0, 0.9f);
            });

            p = asp["tube move 2"];
            if (p != null) seq.Insert(p.start, tube.transform.DOLocalMoveY(p.floatValue, p.duration).SetEase(p.ease, p.easeParams.x, p.easeParams.y));


            p = asp["dr fade"];
            if (p != null) seq.Insert(p.start, sprite.DOFade(doctorAlpha[color], p.duration).SetEase(p.ease, p.easeParams.x, p.easeParams.y));

            return seq;
        }

        /// <summary>
        /// Cross-fades the doctor and vial from one colour to the other while both vial holders
        /// punch-rotate and seven sparks of the target colour fly out. The target sprite and vial
        /// draw above the source (orders 3 over 2 and 11 over 10) and start transparent, so fading
        /// them in covers the source.
        /// </summary>
        private Tween SwitchColor(SlotColor sourceColor, SlotColor targetColor)
        {
            foreach (var color in Colors)
            {
                doctorContainer.Find(string.Format("dr_{0}", color)).gameObject.SetActive(false);
                // Only the two vials involved stay active.
                transform.Find(string.Format("MainTube/{0}/Tube", color)).gameObject.SetActive(color == sourceColor || color == targetColor);
            }

            var sourceSprite = doctorContainer.Find(string.Format("dr_{0}", sourceColor)).GetComponent<SpriteRenderer>();
            var targetSprite = doctorContainer.Find(string.Format("dr_{0}", targetColor)).GetComponent<SpriteRenderer>();

            sourceSprite.gameObject.SetActive(true);
            targetSprite.gameObject.SetActive(true);

            sourceSprite.sortingOrder = 2;
            targetSprite.sortingOrder = 3;

            sourceSprite.color = new Color(sourceSprite.color.r, sourceSprite.color.g, sourceSprite.color.b, doctorAlpha[sourceColor]);
            targetSprite.color = new Color(targetSprite.color.r, targetSprite.color.g, targetSprite.color.b, 0);

            var clrTube = transform.Find(string.Format("MainTube/{0}", sourceColor));
            var tube = clrTube.Find("Tube").GetComponent<SpriteRenderer>();

            var newClrTube = transform.Find(string.Format("MainTube/{0}", targetColor));
            var newTube = newClrTube.Find("Tube").GetComponent<SpriteRenderer>();

            tube.sortingOrder = 10;
            newTube.sortingOrder = 11;

            tube.color = new Color(tube.color.r, tube.color.g, tube.color.b, 1);
            newTube.color = new Color(newTube.color.r, newTube.color.g, newTube.color.b, 0);

            // Both vials are reset to their holder's origin, which cancels Show's -3 start offset.
            newTube.transform.localPosition = tube.transform.localPosition = Vector3.zero;


            var go = Instantiate(Resources.Load("Prefabs/SequenceParams/DoctorColor_Switch")) as GameObject;
            var asp = go.GetComponent<AnimationSequenceParams>();
            asp.transform.SetParent(transform);

            var seq = DOTween.Sequence();
            var p = asp["punch"];
            if (p != null)
                seq.Insert(p.start, clrTube.transform.DOPunchRotation(new Vector3(0, 0, p.floatValue), p.duration, Mathf.RoundToInt(asp["punch vibrato"].floatValue), asp["punch elasticity"].floatValue).
                    OnStart(() => 
                {
                    if (tubeTween != null) tubeTween.Pause();
                }).
                OnComplete(() => 
                {
                    if (tubeTween != null) tubeTween.Play();
                    else tubeTween = transform.Find("MainTube").DOLocalMoveY(-0.3f, 0.5f).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InCubic);
                }));
            if (p != null)
            {
                seq.Insert(p.start, newClrTube.transform.DOPunchRotation(new Vector3(0, 0, p.floatValue), p.duration, Mathf.RoundToInt(asp["punch vibrato"].floatValue), asp["punch elasticity"].floatValue));

                seq.InsertCallback(p.start, () => 
                {
                    SoundsManager.PlaySound(SFX.SFX_DOCTOR_COLOR_VIAL_SHAKE_PARTICLES, 0, 0.9f);
                });
            }

            p = asp["dr fade"];
            if (p != null)
            {
                seq.Insert(p.start, sourceSprite.DOFade(0, p.duration).SetEase(p.ease, p.easeParams.x, p.easeParams.y));
                // The doctor tint swaps by fading the source out while the target fades in.
                seq.Insert(p.start, targetSprite.DOFade(doctorAlpha[sourceColor], p.duration).SetEase(p.ease, p.easeParams.x, p.easeParams.y));
            }

            p = asp["tube fade"];
            if (p != null)
                seq.Insert(p.start, newTube.DOFade(1, p.duration).SetEase(p.ease, p.easeParams.x, p.easeParams.y));

            // Seven sparks: indices 0–1 get x in [-1, -0.35], 2–4 get [-0.35, 0.35] and 5–6 get
            // [0.35, 1], giving two on the left, three in the centre and two on the right.
            for (int i = 0; i < 7; ++i)
            {
                var prefabType = (PrefabTypes.Abilities)System.Enum.Parse(typeof(PrefabTypes.Abilities), string.Format("DoctorColorPS_{0}", targetColor));
                var ps = PrefabManager.InstantiatePrefab<ParticleSystem>(prefabType).GetComponent<ParticleSystem>();
                // Each spark starts 1 unit above the source vial and is destroyed 5 s after
                // creation, whether or not the sequence has reached it.
                ps.transform.position = tube.transform.position + Vector3.up;
                Destroy(ps.gameObject, 5);

                var x = i < 2 ? Random.Range(-1f, -0.35f) : (i < 5 ? Random.Range(-0.35f, 0.35f) : Random.Range(0.35f, 1f));

                p = asp["spark x"];
                if (p != null) seq.InsertCallback(p.start, ps.Play);

                if (p != null)
                    seq.Insert(p.start, ps.transform.DOMoveX(x * p.floatValue, p.duration).SetEase(p.ease, p.easeParams.x, p.easeParams.y));

                p = asp["spark y 1"];
                if (p != null)
                    seq.Insert(p.start, ps.transform.DOMoveY(Random.Range(0.7f, 1.2f) * p.floatValue, p.duration).SetRelative().SetEase(p.ease, p.easeParams.x, p.easeParams.y));

                p = asp["spark y 2"];
                if (p != null)
                    seq.Insert(p.start, ps.transform.DOMoveY(p.floatValue, p.duration).SetRelative().SetEase(p.ease, p.easeParams.x, p.easeParams.y));

                p = asp["spark rotate"];
                if (p != null)
                    seq.Insert(p.start, ps.transform.DOLocalRotate(new Vector3(-10, 0), p.duration).SetEase(p.ease, p.easeParams.x, p.easeParams.y));
            }

            return seq;
        }

        /// <summary>
        /// Retracts everything. All tints fade in 0.2 s, MainTube flicks up to local Y 2 and then
        /// drops to -3, and TubesBack drops 3 and the doctor container 7.5 with staggered InBack
        /// eases. The last move ends at 0.7 s.
        /// </summary>
        private void Hide()
        {
            var seq = DOTween.Sequence();
            foreach (var color in Colors)
            {
                seq.Insert(0, doctorContainer.Find(string.Format("dr_{0}", color)).GetComponent<SpriteRenderer>().DOFade(0, 0.2f));
            }

            seq.Insert(0, transform.Find("MainTube").DOLocalMoveY(2f, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                foreach (var spriteRenderer in transform.Find("MainTube").GetComponentsInChildren<SpriteRenderer>())
                {
                    // Masking is turned back on so the vials vanish as they drop below the mask.
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
                }
            }));

            seq.Insert(0.2f, transform.Find("MainTube").DOLocalMoveY(-3f, 0.2f).SetEase(Ease.InCubic));
            seq.Insert(0.3f, transform.Find("TubesBack").DOLocalMoveY(-3f, 0.3f).SetRelative().SetEase(Ease.InBack, 1));
            seq.Insert(0.4f, doctorContainer.DOLocalMoveY(-7.5f, 0.3f).SetRelative().SetEase(Ease.InBack, 1));
        }

        /// <summary>
        /// Inspector toggles for previewing in play mode; Update consumes each toggle once and
        /// clears it.
        /// </summary>
        public bool show;

        public bool switchColor;

        void Update()
        {
            if (show)
            {
                show = false;
                // The preview runs Init and then Show(Purple) after 1 s, bypassing GetEffect and
                // its isFirst guard.
                Init();
                var seq = DOTween.Sequence();
                seq.InsertCallback(1, () =>
                {
                    Show(SlotColor.Purple);
                });
            }
            if (switchColor)
            {
                switchColor = false;
                // Init must have run first, because SwitchColor reads doctorAlpha for the source
                // colour.
                SwitchColor(SlotColor.Purple, SlotColor.Orange);
            }
        }
    }
}
