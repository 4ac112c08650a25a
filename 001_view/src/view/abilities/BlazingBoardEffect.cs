/*
 * Plays a dragon landing with fire across the board, built from DOTween sequences. Init must run
 * first: it caches the dragon's child objects, tints the beams and scales the dragon in while it
 * flies. GetEffect(board, combo) places StartLanding, StartBlaze, Finish and Hide at fixed offsets
 * in one sequence. During landing, a callback sets waitingForLanding, and Update polls the Spine
 * track until FinishLanding can swap the fire systems, shake the camera and freeze the skeleton;
 * Finish unfreezes it. StartBlaze puts a glow on every combo cell and fire strips up to two cells
 * out from each origin combo cell, across that combo's line.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using services;
using Spine.Unity;
using UnityEngine;
using utils;
using view.effects;

namespace view.abilities
{
    public class BlazingBoardEffect : AbilityGenericEffect
    {

        /// <summary>
        /// Spine animation names played on track 0 of the dragon skeleton; they must match names in
        /// the skeleton data.
        /// </summary>
        private const string DragonAnimationIdleStanding = "animation";
        private const string DragonAnimationIdleFlying = "animation2";
        private const string DragonAnimationLanding = "animation3";
            
        /// <summary>
        /// Cached by Init from fixed child paths under Dragon; they stay null until Init runs, so
        /// StartLanding, FinishLanding and Finish need Init to have run.
        /// </summary>
        private Transform dragonTransform;
        private Transform backFireContainer;
         private Transform spineContainer;
         private ParticleSystem backFire;
         private ParticleSystem activationFire;
         private SkeletonAnimation spine;

         /// <summary>
         /// Set true by StartLanding's callback at 0.3 s and cleared by FinishLanding. While it is
         /// true, Update checks the Spine track every frame.
         /// </summary>
         private bool waitingForLanding;


         public BlazingBoardEffect()
         {
             
         }
        
        /// <summary>
        /// Returns an empty sequence with zero time; the overload that takes a board and a combo
        /// builds the animation.
        /// </summary>
        public override Sequence GetEffect(bool isLeft, out float time)
        {
            time = 0;
            return DOTween.Sequence();
        }

        /// <summary>
        /// Prepares the effect and starts the dragon's entrance. The landing, blaze and finish
        /// sequences all use the transforms and particle systems it caches.
        /// </summary>
        public void Init(bool isLeft)
        {
            Debug.LogWarning("Init blazing board");
            // HideCalled is set true by Hide; clearing it here lets the object report a fresh,
            // unhidden state.
            this.HideCalled = false;
            ShinyLabelEffect shinyLabelEffect = GetComponent<ShinyLabelEffect>();
            // The beam sprite is found by a fixed child path under the ShinyLabelEffect's object,
            // so that hierarchy must exist on the prefab.
            var beams = shinyLabelEffect.transform.Find("BeamsThick/Sprite").GetComponent<_2dxFX_Color>();

            // The beams take the color of the side given by isLeft.
            Color abilityColor = GameColors.GetAbilityColor(isLeft);
            beams._Color = abilityColor;
            
            // The label is reparented under this object, so it is destroyed along with it when
            // Hide runs.
            shinyLabelEffect.transform.SetParent(transform);
            
            //dragon

            dragonTransform = transform.Find("Dragon");
            backFireContainer = transform.Find("Dragon/BackFireContainer");
            spineContainer = transform.Find("Dragon/SpineContainer");
            
            spine = transform.Find("Dragon/SpineContainer/Spine").GetComponent<SkeletonAnimation>();
            backFire = transform.Find("Dragon/BackFireContainer/BackFire").GetComponent<ParticleSystem>();
            activationFire = transform.Find("Dragon/SpineContainer/ActivationFire").GetComponent<ParticleSystem>();

            // Zero scale is the starting point for the scale-in tween below. Zeroing the container
            // positions undoes the -0.5 Y offsets left by an earlier StartLanding.
            dragonTransform.localPosition = Vector3.zero;
            dragonTransform.localScale = Vector3.zero;
            spineContainer.localPosition = Vector3.zero;
            backFireContainer.localPosition = Vector3.zero;

            // Any activation fire left from an earlier run is cleared at once. Back fire plays
            // during flight until FinishLanding swaps the two systems.
            activationFire.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            backFire.Play();


            // The dragon's scale-in and the looping flying animation are inserted at time 0 of the
            // label's sequence, so they start together with the label.
            Sequence seq = shinyLabelEffect.Init(null, 0.7f);
            seq.Insert(0, dragonTransform.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutCubic));
            seq.InsertCallback(0, () =>
            {
                spine.state.SetAnimation(0, DragonAnimationIdleFlying, true);
            });
            
        }

        /// <summary>
        /// Polls each frame because the landing moment is measured on the Spine track's own clock,
        /// not on the DOTween timeline.
        /// </summary>
        private void Update()
        {
            // TrackTime counts seconds since the landing animation was set on track 0. That
            // animation is set 0.3 s into StartLanding, so FinishLanding fires about 0.5 s in,
            // rounded up to the next frame.
            if (waitingForLanding && spine.state.GetCurrent(0).TrackTime >= 0.2f)
            {
                FinishLanding();
            }
        }

        /// <summary>
        /// Builds the descent alone. Landing is completed outside this sequence, through
        /// waitingForLanding and Update.
        /// </summary>
        public Sequence StartLanding()
        {
            Sequence seq = DOTween.Sequence();
            // Ease.InBack with overshoot 10 pulls the dragon up sharply before it drops 0.5 units,
            // for a heavy impact over 0.5 s.
            seq.Insert(0, spineContainer.DOLocalMoveY(-0.5f, 0.5f).SetEase(Ease.InBack, 10));
            // The back fire drops the same 0.5 units, but it starts at 0.2 s and lasts 0.3 s, so
            // it reaches bottom at 0.5 s together with the dragon.
            seq.Insert(0, backFireContainer.DOLocalMoveY(-0.5f, 0.3f).SetDelay(0.2f));
            seq.InsertCallback(0, () =>
            {
                SoundsManager.PlaySound(SFX.SFX_DRAGON_IMPACT, 0, 0.9f);
            });
            // The landing animation does not loop. Its track time is what Update compares against
            // 0.2 s.
            seq.InsertCallback(0.3f, () =>
            {
                waitingForLanding = true;
                spine.state.SetAnimation(0, DragonAnimationLanding, false);
            });
            return seq;
        }

        /// <summary>
        /// Called from Update once the landing animation has played 0.2 s, and it can also be
        /// called directly. Clearing the flag first stops Update from calling it again on later
        /// frames.
        /// </summary>
        public void FinishLanding()
        {
            waitingForLanding = false;
            // StopEmittingAndClear removes the back fire's particles at once, so only the
            // activation fire is visible after impact.
            backFire.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            activationFire.Play();
            
            // The shake uses the first Camera that FindObjectOfType returns. A 0.1 s vertical jolt
            // comes first. A horizontal 0.1 s shake then starts after a 0.1 s delay and yoyo-loops
            // 12 times, about 1.3 s in all.
            FindObjectOfType<Camera>().transform.DOShakePosition(0.1f, new Vector3(0,0.5f,0), 10, 0, false);
            FindObjectOfType<Camera>().transform.DOShakePosition(0.1f, new Vector3(0.3f,0,0), 10, 0, false).SetLoops(12, LoopType.Yoyo).SetDelay(0.1f);

            // A time scale of 0 holds the skeleton on its current landing frame until Finish sets
            // it back to 1.
            spine.timeScale = 0;
            
        }

        /// <summary>
        /// Finish's times are relative. In GetEffect it is inserted at 1 s, so the dragon shrinks
        /// from 1.7 s to 2.0 s.
        /// </summary>
        public Sequence Finish()
        {
            Sequence seq = DOTween.Sequence();
            seq.InsertCallback(0, () =>
            {
                // Stop(true) without a clear behavior stops emission but lets live particles fade
                // out, unlike the immediate clears elsewhere in this class.
                backFire.Stop(true);
                activationFire.Stop(true);
                spine.timeScale = 1;
            });
            seq.Insert(0.7f, dragonTransform.transform.DOScale(0, 0.3f));
            return seq;
        }

        /// <summary>
        /// Timeline in seconds: at 0 the appear sound plays and landing starts. Blaze particles
        /// play from 0.2 s (glow), 0.4 s, 0.5 s and 0.6 s. Finish starts at 1.0 s, and Hide
        /// destroys the object at 2.5 s.
        /// </summary>
        public Sequence GetEffect(BoardView board, ComboModel blazeCombo, out float time)
        {
            Debug.LogWarning("Blazing Board get effect");


            Sequence seq = DOTween.Sequence();

            seq.InsertCallback(0, () =>
            {
                SoundsManager.PlaySound(SFX.SFX_DRAGON_APPEAR, 0, 0.9f);
            });
            
            seq.Insert(0, StartLanding());
            
            // StartBlaze's inner delays of 0, 0.2, 0.3 and 0.4 s add to this 0.2 s offset.
            seq.Insert(0.2f, StartBlaze(board, blazeCombo));

            
            
            // Callers receive 1.6 s through time, while the sequence itself runs on until Hide at
            // 2.5 s.
            time = 1.6f;
            
            
            seq.Insert(1, Finish());
            seq.Insert(2.5f, Hide());
            return seq;
        }

        /// <summary>
        /// Every particle is created and positioned as soon as this runs. Only Play is deferred,
        /// into callbacks at the cascade delays.
        /// </summary>
        public Sequence StartBlaze(BoardView board, ComboModel blazeCombo)
        {
            Sequence seq = DOTween.Sequence();
            
            // Cascade delays: the origin cell's flame, then the first cell out, then the second
            // cell out.
            var delaySpecificBlaze = 0.2f;
            var delaySbcondBlaze = 0.3f;
            var delayThirdBlaze = 0.4f;
            
            // The union of all origin combo cells, with duplicates removed. Flame strips are never
            // extended onto any of these cells, even cells that belong to a different origin
            // combo.
            List<Point> originPoint = new List<Point>();
            foreach (ComboModel m in blazeCombo.blazeOriginCombos)
            {
                originPoint.AddRange(m.positions);
            }

            originPoint = originPoint.Distinct().ToList();
            
            // One glow per combo cell, all started together at time 0. Parenting to this transform
            // means Hide's Destroy removes them too.
            foreach (Point point in blazeCombo.positions)
            {
                ParticleSystem ps = PrefabManager.GetPrefab<ParticleSystem>(PrefabTypes.Abilities.BlazingBoardParticleGlow);
                ps.transform.parent = transform;
                ps.transform.position = board.GetBoardCellWorldPosition(point.x, point.y);
                seq.InsertCallback(0, () =>
                {
                    ps.Play();
                });
            }


            // Every in-combo neighbour of a cell triggers the branch below, so a cell with two
            // such neighbours runs it twice and spawns a second set of particles on the same
            // cells.
            foreach (ComboModel comboModel in blazeCombo.blazeOriginCombos)
            {
                foreach (Point point in comboModel.positions)
                {
                    var forSearch = new List<Point>()
                    {
                        new Point(point.x+1, point.y),
                        new Point(point.x-1, point.y),
                        new Point(point.x, point.y+1),
                        new Point(point.x, point.y-1),
                    };
                    foreach (Point p in forSearch)
                    {
                        if(comboModel.positions.Contains(p))
                        {
                            // When diff.x is 0, the neighbour sits above or below, so the combo
                            // runs vertically and the fire spreads horizontally. Example: point
                            // (3,4) with neighbour (3,5) gives diff (0,-1), and flames are placed
                            // toward x 4 and 5 and toward x 2 and 1.
                            Point diff = point - p;
                            bool goHorizontal = diff.x == 0;
                            if (goHorizontal)
                            {
                                Point p1 = new Point(point.x + 1, point.y);
                                Point p2 = new Point(point.x + 2, point.y);
                                Point p3 = new Point(point.x - 1, point.y);
                                Point p4 = new Point(point.x - 2, point.y);
                                
                                // A target cell qualifies only when it is on the board and is not
                                // an origin cell.
                                var validateP1 = board.ValidatePosition(p1) && !originPoint.Contains(p1);
                                var validateP2 = board.ValidatePosition(p2) && !originPoint.Contains(p2);
                                var validateP3 = board.ValidatePosition(p3) && !originPoint.Contains(p3);
                                var validateP4 = board.ValidatePosition(p4) && !originPoint.Contains(p4);
                                
                                // Prefab choice depends on whether the strip reaches two cells. If
                                // p1 and p2 both qualify, the origin cell gets 3End, p1 gets
                                // 3Start and p2 gets 2. If only p1 qualifies, the origin cell gets
                                // 3Start and p1 gets 2.
                                if (validateP1)
                                {
                                    var order1 = validateP2 ? PrefabTypes.Abilities.BlazingBoardParticle3End : PrefabTypes.Abilities.BlazingBoardParticle3Start;
                                    var order2 = validateP2 ? PrefabTypes.Abilities.BlazingBoardParticle3Start : PrefabTypes.Abilities.BlazingBoardParticle2;

                                    ParticleSystem ps0 = PrefabManager.GetPrefab<ParticleSystem>(order1);
                                    // ShouldPlayPostDestroyEffect is cleared on every cell the
                                    // fire covers, including the origin cell itself.
                                    board.GetSlotView(point).ShouldPlayPostDestroyEffect = false;
                                    ps0.transform.parent = transform;
                                    ps0.transform.position = board.GetBoardCellWorldPosition(point.x, point.y);
                                    // Y rotation of 90 points the strip toward +x; the -x side
                                    // uses -90.
                                    ps0.transform.localEulerAngles = new Vector3(0, 90);
                                    // Each callback captures its own local particle system, so
                                    // every Play call targets the instance created in this block.
                                    seq.InsertCallback(delaySpecificBlaze, () =>
                                    {
                                        ps0.Play();
                                    });
                                    
                                    ParticleSystem ps1 = PrefabManager.GetPrefab<ParticleSystem>(order2);
                                    board.GetSlotView(p1).ShouldPlayPostDestroyEffect = false;
                                    ps1.transform.parent = transform;
                                    ps1.transform.position = board.GetBoardCellWorldPosition(p1.x, p1.y);
                                    ps1.transform.localEulerAngles = new Vector3(0, 90);
                                    seq.InsertCallback(delaySbcondBlaze, () =>
                                    {
                                        ps1.Play();
                                    });
                                }

                                // p2 is checked on its own, without regard to p1. If p1 is invalid
                                // but p2 qualifies, p2 still gets a lone flame at the third delay.
                                if (validateP2)
                                {
                                    ParticleSystem ps2 = PrefabManager.GetPrefab<ParticleSystem>(PrefabTypes.Abilities.BlazingBoardParticle2);
                                    board.GetSlotView(p2).ShouldPlayPostDestroyEffect = false;
                                    ps2.transform.parent = transform;
                                    ps2.transform.position = board.GetBoardCellWorldPosition(p2.x, p2.y);
                                    ps2.transform.localEulerAngles = new Vector3(0, 90);
                                    seq.InsertCallback(delayThirdBlaze, () =>
                                    {
                                        ps2.Play();
                                    });
                                }
                                
                                // Mirrors the +x side toward -x, with p3 and p4 in the roles of p1
                                // and p2.
                                if (validateP3)
                                {
                                    var order1 = validateP4 ? PrefabTypes.Abilities.BlazingBoardParticle3End : PrefabTypes.Abilities.BlazingBoardParticle3Start;
                                    var order2 = validateP4 ? PrefabTypes.Abilities.BlazingBoardParticle3Start : PrefabTypes.Abilities.BlazingBoardParticle2;

                                    ParticleSystem ps0 = PrefabManager.GetPrefab<ParticleSystem>(order1);
                                    board.GetSlotView(point).ShouldPlayPostDestroyEffect = false;
                                    ps0.transform.parent = transform;
                                    ps0.transform.position = board.GetBoardCellWorldPosition(point.x, point.y);
                                    ps0.transform.localEulerAngles = new Vector3(0, -90);
                                    seq.InsertCallback(delaySpecificBlaze, () =>
                                    {
                                        ps0.Play();
                                    });
                                    
                                    ParticleSystem ps1 = PrefabManager.GetPrefab<ParticleSystem>(order2);
                                    board.GetSlotView(p3).ShouldPlayPostDestroyEffect = false;
                                    ps1.transform.parent = transform;
                                    ps1.transform.position = board.GetBoardCellWorldPosition(p3.x, p3.y);
                                    ps1.transform.localEulerAngles = new Vector3(0, -90);
                                    seq.InsertCallback(delaySbcondBlaze, () =>
                                    {
                                        ps1.Play();
                                    });
                                }
                                if (validateP4)
                                {
                                    ParticleSystem ps2 = PrefabManager.GetPrefab<ParticleSystem>(PrefabTypes.Abilities.BlazingBoardParticle2);
                                    board.GetSlotView(p4).ShouldPlayPostDestroyEffect = false;
                                    ps2.transform.parent = transform;
                                    ps2.transform.position = board.GetBoardCellWorldPosition(p4.x, p4.y);
                                    ps2.transform.localEulerAngles = new Vector3(0, -90);
                                    seq.InsertCallback(delayThirdBlaze, () =>
                                    {
                                        ps2.Play();
                                    });
                                }
                            }
                            else
                            {
                                // Vertical spread mirrors the horizontal case. p1 and p2 lie
                                // toward -y and use X rotation -90; p3 and p4 lie toward +y and
                                // use X rotation 90.
                                Point p1 = new Point(point.x, point.y-1);
                                Point p2 = new Point(point.x, point.y-2);
                                Point p3 = new Point(point.x, point.y+1);
                                Point p4 = new Point(point.x, point.y+2);


                                var validateP1 = board.ValidatePosition(p1) && !originPoint.Contains(p1);
                                var validateP2 = board.ValidatePosition(p2) && !originPoint.Contains(p2);
                                var validateP3 = board.ValidatePosition(p3) && !originPoint.Contains(p3);
                                var validateP4 = board.ValidatePosition(p4) && !originPoint.Contains(p4);

                                // The same prefab choice as the horizontal branch: 3End on the
                                // origin cell when p2 also qualifies, otherwise 3Start, and 2 on
                                // the last cell.
                                if (validateP1)
                                {
                                    var order1 = validateP2 ? PrefabTypes.Abilities.BlazingBoardParticle3End : PrefabTypes.Abilities.BlazingBoardParticle3Start;
                                    var order2 = validateP2 ? PrefabTypes.Abilities.BlazingBoardParticle3Start : PrefabTypes.Abilities.BlazingBoardParticle2;

                                    ParticleSystem ps0 = PrefabManager.GetPrefab<ParticleSystem>(order1);
                                    board.GetSlotView(point).ShouldPlayPostDestroyEffect = false;
                                    ps0.transform.parent = transform;
                                    ps0.transform.position = board.GetBoardCellWorldPosition(point.x, point.y);
                                    ps0.transform.localEulerAngles = new Vector3(-90, 0);
                                    seq.InsertCallback(delaySpecificBlaze, () =>
                                    {
                                        ps0.Play();
                                    });
                                    
                                    ParticleSystem ps1 = PrefabManager.GetPrefab<ParticleSystem>(order2);
                                    board.GetSlotView(p1).ShouldPlayPostDestroyEffect = false;
                                    ps1.transform.parent = transform;
                                    ps1.transform.position = board.GetBoardCellWorldPosition(p1.x, p1.y);
                                    ps1.transform.localEulerAngles = new Vector3(-90, 0);
                                    seq.InsertCallback(delaySbcondBlaze, () =>
                                    {
                                        ps1.Play();
                                    });
                                }

                                if (validateP2)
                                {
                                    ParticleSystem ps2 = PrefabManager.GetPrefab<ParticleSystem>(PrefabTypes.Abilities.BlazingBoardParticle2);
                                    board.GetSlotView(p2).ShouldPlayPostDestroyEffect = false;
                                    ps2.transform.parent = transform;
                                    ps2.transform.position = board.GetBoardCellWorldPosition(p2.x, p2.y);
                                    ps2.transform.localEulerAngles = new Vector3(-90, 0);
                                    seq.InsertCallback(delayThirdBlaze, () =>
                                    {
                                        ps2.Play();
                                    });
                                }
                                
                                // The +y side repeats the pattern with p3 and p4.
                                if (validateP3)
                                {
                                    var order1 = validateP4 ? PrefabTypes.Abilities.BlazingBoardParticle3End : PrefabTypes.Abilities.BlazingBoardParticle3Start;
                                    var order2 = validateP4 ? PrefabTypes.Abilities.BlazingBoardParticle3Start : PrefabTypes.Abilities.BlazingBoardParticle2;

                                    ParticleSystem ps0 = PrefabManager.GetPrefab<ParticleSystem>(order1);
                                    board.GetSlotView(point).ShouldPlayPostDestroyEffect = false;
                                    ps0.transform.parent = transform;
                                    ps0.transform.position = board.GetBoardCellWorldPosition(point.x, point.y);
                                    ps0.transform.localEulerAngles = new Vector3(90, 0);
                                    seq.InsertCallback(delaySpecificBlaze, () =>
                                    {
                                        ps0.Play();
                                    });
                                    
                                    ParticleSystem ps1 = PrefabManager.GetPrefab<ParticleSystem>(order2);
                                    board.GetSlotView(p3).ShouldPlayPostDestroyEffect = false;
                                    ps1.transform.parent = transform;
                                    ps1.transform.position = board.GetBoardCellWorldPosition(p3.x, p3.y);
                                    ps1.transform.localEulerAngles = new Vector3(90, 0);
                                    seq.InsertCallback(delaySbcondBlaze, () =>
                                    {
                                        ps1.Play();
                                    });
                                }
                                if (validateP4)
                                {
                                    ParticleSystem ps2 = PrefabManager.GetPrefab<ParticleSystem>(PrefabTypes.Abilities.BlazingBoardParticle2);
                                    board.GetSlotView(p4).ShouldPlayPostDestroyEffect = false;
                                    ps2.transform.parent = transform;
                                    ps2.transform.position = board.GetBoardCellWorldPosition(p4.x, p4.y);
                                    ps2.transform.localEulerAngles = new Vector3(90, 0);
                                    seq.InsertCallback(delayThirdBlaze, () =>
                                    {
                                        ps2.Play();
                                    });
                                }
                            }
                        }
                    }
                }
            }
            // The sequence holds only callbacks, so its length is the longest delay, 0.4 s.
            return seq;
        }

        /// <summary>
        /// Marks the effect hidden and returns a sequence whose only step destroys this game
        /// object. The label, the dragon and every particle parented here go with it.
        /// </summary>
        public override Tween Hide()
        {
            
            Debug.LogWarning("Blazing hide called");
            this.HideCalled = true;
            Sequence seq = DOTween.Sequence();
            seq.AppendCallback(() =>
            {
                Debug.LogWarning("Destroying blaze");

                // Unity carries out Destroy at the end of the frame, so the rest of the current
                // callback still runs.
                Destroy(gameObject);
            });
            
            // The OnComplete and OnKill handlers only log.
            seq.OnComplete(() =>
            {
                Debug.LogWarning("completed hide");

            });
            
            seq.OnKill(() =>
            {
                Debug.LogWarning("Killed hide");

            });
            
            return seq;
        }
    }
}
