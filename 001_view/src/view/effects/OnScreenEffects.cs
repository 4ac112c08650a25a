/*
 * Static helpers that spawn short-lived visual effects: flying and countdown text, board banners
 * such as time-up and no-more-moves, particle bursts and confetti, and particle clusters that fly
 * from sources to a target. Text helpers reuse one FlyingTextEffect found under
 * GameBuilder.Darkness. Banners are instantiated from PrefabManager under the board and run
 * DOTween sequences that end by destroying them. EmitParticlesCluster drives every cluster from an
 * EmitterParams object whose callbacks report start, arrival and completion, and EmitCoins routes
 * coins to the top bar.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using utils;
using controls;
using services;
using DG.Tweening;
using System.Linq;

using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using GameBuilder = view.GameBuilder;


namespace view.effects
{
    public class OnScreenEffects : MonoBehaviour
    {
        /// <summary>
        /// Baseline cluster settings: seven particles that pop in over soundAmpDelay (0.01 s) and
        /// start and end between scale 1 and 1.1. Callers adjust the returned object before passing
        /// it to EmitParticlesCluster.
        /// </summary>
        public static EmitterParams MakeDefaultParams()
        {
            return new EmitterParams
            {
                spread = 1f,
                lifetime = 0.8f,
                minDuration = 0.5f,
                maxDuration = 0.7f,
                extraEndDuration = 0.1f,
                minStartSize = 1f,
                maxStartSize = 1.1f,
                minEndSize = 1f,
                maxEndSize = 1.1f,
                showTrail = true,
                fadeInDuration = soundAmpDelay,
                fadeOutDuration = 0.05f,
                amount = 7,
            };
        }

        private static Action btt;

        private const int soundAmp = 3;
        private const float soundAmpDelay = 0.01f;

        /// <summary>
        /// Time.time of the last time-up banner actually shown; it stays 0 until ShowTimeUp passes
        /// its guard.
        /// </summary>
        public static float LastTimeUp = 0f;

        /// <summary>
        /// Every flying-text helper looks up the same FlyingText child on each call, so they all
        /// read and overwrite one shared label.
        /// </summary>
        public static string GetCurrentFlyingText()
        {
            var flyingText = GameBuilder.Darkness.Find("FlyingText").GetComponent<FlyingTextEffect>();
            return flyingText.GetText();
        }

        public static void ShowFlyingText(string text, float delay = 0f, float localMoveY = 30f)
        {
            var flyingText = GameBuilder.Darkness.Find("FlyingText").GetComponent<FlyingTextEffect>();
            flyingText.SetText(text);
            flyingText.Enter(delay, localMoveY);
        }

        /// <summary>
        /// Shows textFormat filled with seconds and then counts down once a second before calling
        /// callback. The loop count is fixed at seconds + 1 before the first tick, and the lambda
        /// decrements the captured seconds. With 3, ticks at 0, 1 and 2 s show 3, 2 and 1. At 3 s
        /// seconds is 0, so callback runs, and the last interval ends the sequence at 4 s. With 0,
        /// callback runs at once.
        /// </summary>
        public static void ShowCountdownFlyingText(string textFormat, int seconds, Action callback, float delay = 0f)
        {
            var flyingTextLabel = GameBuilder.Darkness.Find("FlyingText").GetComponent<FlyingTextEffect>();
            flyingTextLabel.SetText(string.Format(textFormat, seconds));
            flyingTextLabel.Enter(delay);

            // Stops any earlier countdown so only one drives the label, and the killed countdown's
            // callback never runs. ShowFlyingText does not do this, so a running countdown
            // overwrites its text on the next tick.
            DOTween.Kill("CountdownFlyingText");
            var flyingTextSeq = DOTween.Sequence();
            flyingTextSeq.AppendCallback(() =>
            {
                if (seconds <= 0) callback();
                else flyingTextLabel.SetText(string.Format(textFormat, seconds--));
            });
            flyingTextSeq.AppendInterval(1f);
            flyingTextSeq.SetLoops(seconds + 1).SetId("CountdownFlyingText");
        }

        public static void ShowFastForwardText(bool visible)
        {
            var fastForward = GameBuilder.Effects.Find("FastForward").GetComponent<CanvasGroup>();
            fastForward.DOFade(visible ? 1f : 0f, 0.25f);
        }

        public static void HideFlyingText()
        {
            var flyingText = GameBuilder.Darkness.Find("FlyingText").GetComponent<FlyingTextEffect>();
            flyingText.Exit();
        }

        public static void ShowMoveEffect(object type, SFX sfx)
        {
            // Does nothing when no game is active. Otherwise the label is parented to the board
            // and destroyed when whatever Init returns completes.
            if (AppManager.Instance.activeGame == null) return;
            var board = AppManager.Instance.activeGame.game.boardView.transform;

            var effect = PrefabManager.InstantiatePrefab<ShinyLabelEffect>(type);
            effect.Init(sfx).OnComplete(() => GameObject.Destroy(effect.gameObject));
            effect.transform.SetParent(board);
            effect.transform.localPosition = new Vector3(0, -1);
            // These two sounds play on every move effect, in addition to whatever Init does with
            // sfx.
            SoundsManager.PlaySound(SFX.SFX_MASTERFUL_SCORE_SEQUENCE, 0, 0.9f);
            SoundsManager.PlaySound(SFX.SFX_POSITIVE_CROWD, 0, 0.9f);
        }

        /// <summary>
        /// Grows the banner from zero with an elastic ease for 0.75 s, holds it 1 s, fades its
        /// sprite for 0.25 s and destroys it, 2 s in all. The returned sequence lets callers wait
        /// for it. It reads the active game's board directly, so it must run while a game is
        /// active.
        /// </summary>
        public static Tween ShowNoMoreMoves()
        {
            Debug.LogWarning("ShowNoMoreMoves");
            var board = AppManager.Instance.activeGame.game.boardView.transform;

            var noMoreMoves = PrefabManager.InstantiatePrefab(PrefabTypes.Effects.NoMoreMoves).transform;
            noMoreMoves.SetParent(board);
            noMoreMoves.localPosition = new Vector3(0, -1);
            noMoreMoves.localScale = Vector3.zero;

            var seq = DOTween.Sequence();
            seq.Append(noMoreMoves.DOScale(1f, 0.75f).SetEase(Ease.OutElastic, 0.2f));
            seq.AppendInterval(1f);
            seq.Append(noMoreMoves.GetComponentInChildren<SpriteRenderer>().DOColor(new Color(1, 1, 1, 0f), 0.25f));
            seq.AppendCallback(() => GameObject.Destroy(noMoreMoves.gameObject));

            return seq;
        }

        public static void ShowTimeUp(bool leftPlayer)
        {
            // Skips silently when the board or its View child is missing, leaving LastTimeUp
            // unchanged.
            if (GameBuilder.GameBoard == null || GameBuilder.GameBoard.Find("View") == null)
                return;
                
            LastTimeUp = Time.time;
            var board = GameBuilder.GameBoard.Find("View");

            var timeUpEffect = PrefabManager.InstantiatePrefab(PrefabTypes.Effects.TimeupEffect).transform;
            timeUpEffect.transform.SetParent(board);
            timeUpEffect.transform.localPosition = new Vector3(0, -1);

            timeUpEffect.Find("Red").gameObject.SetActive(!leftPlayer);
            timeUpEffect.Find("Blue").gameObject.SetActive(leftPlayer);

            // Timeline: elastic grow for 0.7 s, hold for 1 s, shrink for 0.2 s, then destroy,
            // about 1.9 s in all. Nothing is returned, so callers cannot await it.
            timeUpEffect.localScale = Vector3.zero;
            var seq = DOTween.Sequence();
            seq.Append(timeUpEffect.DOScale(1f, 0.7f).SetEase(Ease.OutElastic));
            seq.AppendInterval(1f);
            seq.Append(timeUpEffect.DOScale(0f, 0.2f).SetEase(Ease.InSine));
            seq.OnComplete(() => GameObject.Destroy(timeUpEffect.gameObject));
        }

        /// <summary>
        /// World position is set after parenting to the board, while scale is local. Nothing here
        /// destroys the returned label.
        /// </summary>
        public static FlyingSpriteLabel ShowFlyingSpriteLabel(Vector3 position, string labelName, float scale = 1f,
            bool showBeam = true, float showDuration = 1.5f, float hideDelay = 0f, Color? glowColor = null)
        {
            Debug.Log("ShowFlyingSpriteLabel " + labelName);
            var parent = AppManager.Instance.activeGame.game.boardView.transform;
            var flyingLabel = PrefabManager.InstantiatePrefab<FlyingSpriteLabel>(PrefabTypes.Effects.FlyingSpriteLabel);
            flyingLabel.Init(labelName, showBeam, showDuration, hideDelay, glowColor);
            flyingLabel.transform.SetParent(parent);
            flyingLabel.transform.position = position;
            flyingLabel.transform.localScale = Vector3.one * scale;
            return flyingLabel;
        }

        /// <summary>
        /// The spark, explosion and confetti helpers each schedule destruction after a fixed time
        /// (4, 5 and 10 s) and return the object for the caller to place. The object is removed at
        /// that time even if it is still emitting.
        /// </summary>
        public static ParticleSystem GenericSparksParticles()
        {
            var spark = PrefabManager.InstantiatePrefab<ParticleSystem>(PrefabTypes.Effects.GenericSparksParticle);
            GameObject.Destroy(spark.gameObject, 4f);
            return spark;
        }

        public static ParticleSystem SmallExplosionParticles()
        {
            var effect = PrefabManager.InstantiatePrefab<ParticleSystem>(PrefabTypes.Effects.SmallExplosionPS);
            GameObject.Destroy(effect.gameObject, 5f);
            return effect;
        }


        public static Transform ShowConfettiBlast()
        {
            var confettiBlast = PrefabManager.InstantiatePrefab<Transform>(PrefabTypes.Effects.ConfettiBlast);
            GameObject.Destroy(confettiBlast.gameObject, 10f);
            return confettiBlast;
        }
        public static Transform ShowConfettiBlast2()
        {
            var confettiBlast = PrefabManager.InstantiatePrefab<Transform>(PrefabTypes.Effects.ConfettiBlast2);
            GameObject.Destroy(confettiBlast.gameObject, 10f);
            return confettiBlast;
        }

        /// <summary>
        /// Coins fly from sourcePosition to the top bar's coin icon. The first arrival switches the
        /// bar to auto-update and refreshes it once, because EmitParticlesCluster clears that
        /// callback after its first call.
        /// </summary>
        public static void EmitCoins(Vector3 sourcePosition)
        {
            var emitterParams = new EmitterParams
            {
                minDuration = 1.2f,
                maxDuration = 1.4f,
                lifetime = 0.1f,
                enableSpinning = true,
                amount = 10,
                spread = 1.4f,
                firstParticleReachedTarget = () =>
                {
                    AppManager.Flow.topBar.AutoUpdateCoins = true;
                    AppManager.Flow.topBar.UpdateInfo(true);
                }
            };
            EmitParticlesCluster(PrefabTypes.Effects.CoinParticle, sourcePosition,
                AppManager.Flow.topBar.GetCoinIconTransform().position, emitterParams);
        }


        public static Tween EmitParticlesCluster(object particleType, Vector3 source, Vector3 target, EmitterParams eParams)
        {
            return EmitParticlesCluster(particleType, new List<Vector3> { source }, target, eParams);
        }

        /// <summary>
        /// Builds one sequence with a child sequence per particle, all inserted at time 0 so
        /// particles start together. Each particle pops in, bursts to a random point near its
        /// source, hovers, flies to target, then shrinks, fades and is released. A temporary
        /// container is made when none is given and destroyed after the last particle. sources must
        /// hold at least one entry.
        /// </summary>
        public static Tween EmitParticlesCluster(object particleType, List<Vector3> sources, Vector3 target, EmitterParams eParams, List<Vector3> rotations = null)
        {
            var mainSeq = DOTween.Sequence();
            var shouldDestroyContainer = false;
            if (eParams.particleContainer == null)
            {
                eParams.particleContainer = new GameObject("ClusterParticles").transform;
                eParams.particleContainer.position = Vector3.zero;
                shouldDestroyContainer = true;
            }
            for (var i = 0; i < eParams.amount; i++)
            {
                // Particles past the end of the list reuse its last entry: with 3 sources and
                // amount 7, particles 3 to 6 all start at the third source. Rotations are picked
                // the same way.
                var source = sources[Mathf.Min(i, sources.Count - 1)];

                var newParticle = PrefabManager.GetPrefab(particleType);
                newParticle.transform.SetParent(eParams.particleContainer);
                newParticle.transform.position = source;
                newParticle.transform.localScale = eParams.minStartSize * Vector3.one;

                if (rotations != null)
                {
                    newParticle.transform.localEulerAngles = rotations[Mathf.Min(i, rotations.Count - 1)];
                }

                var particleSeq = DOTween.Sequence();
                var particleStartDelay = 0f;
                var randomSize = eParams.GetRandomStartSize();
                newParticle.transform.localScale = Vector3.zero;

                if (eParams.startSingle != null)
                {
                    particleSeq.InsertCallback(0f, () =>
                    {
                        eParams.startSingle();
                    });
                }

                var newParticleRenderer = newParticle.GetComponentInChildren<SpriteRenderer>();
                particleSeq.Insert(0f, newParticle.transform.DOScale(randomSize, eParams.fadeInDuration));

                if (newParticleRenderer != null)
                {
                    particleSeq.Insert(0f, newParticleRenderer.DOFade(1f, 0.1f));
                }

                // The burst point lies spread units from the source in a random direction, since
                // onUnitSphere has length 1.
                var randomOffset = UnityEngine.Random.onUnitSphere * eParams.spread;

                // Append places this after the longest inserted tween, so the burst starts once
                // the pop-in ends. Dividing by speedUpFactor shortens each phase: with factor 2,
                // the 0.3 to 0.4 s burst takes 0.15 to 0.2 s.
                particleSeq.Append(newParticle.transform.DOMove(source + randomOffset,
                        UnityEngine.Random.Range(0.3f, 0.4f) * (1 / eParams.speedUpFactor), false)
                    .SetEase(Ease.OutBack, 2f));
                particleSeq.AppendInterval(UnityEngine.Random.Range(eParams.minHoverDelay,
                    eParams.maxHoverDelay) * (1 / eParams.speedUpFactor));

                if (eParams.startFlyingToTarget != null)
                {
                    particleSeq.AppendCallback(() =>
                    {
                            eParams.startFlyingToTarget();
                        
                    });
                }

                if (eParams.curvePathToTarget)
                {
                    // Integer Random.Range(-1, 1) returns -1 or 0, so the midpoint shifts by 0 or
                    // -1 on x and y.
                    Vector3 midPoint = ((source + randomOffset) + target) / 2f +
                                       new Vector3(UnityEngine.Random.Range(-1, 1),
                                           UnityEngine.Random.Range(-1, 1));
                    Vector3[] path =
                    {
                        source + randomOffset,
                        midPoint,
                        target
                    };
                    particleSeq.Append(newParticle.transform
                        .DOPath(path,
                            eParams.GetRandomDuration() * (1 / eParams.speedUpFactor), PathType.CatmullRom,
                            PathMode.Full3D, 10)
                        .SetEase(Ease.InOutSine));
                }
                else
                {
                    particleSeq.Append(newParticle.transform
                        .DOMove(target, eParams.GetRandomDuration() * (1 / eParams.speedUpFactor), false)
                        .SetEase(Ease.InBack));
                }

                // firstParticleReachedTarget is cleared after it runs, so it fires only for the
                // first particle to arrive within this call, while particleReachedTarget fires for
                // every particle.
                particleSeq.AppendCallback(() =>
                {
                    if (eParams.firstParticleReachedTarget != null)
                    {
                        eParams.firstParticleReachedTarget();
                        eParams.firstParticleReachedTarget = null;
                    }

                    if (eParams.particleReachedTarget != null)
                    {
                        eParams.particleReachedTarget();
                    }
                });

               // Example: if arrival is at 2.0 s, the shrink and fade run from 1.9 to 2.2 s and
               // lengthen the sequence, so the release callback appended next waits for them.
               var illusionTime = particleSeq.Duration() - 0.1f; // So the end size change won't be seen while the particle is still standing in its last position
                var randomEndSize = eParams.GetRandomEndSize();
                particleSeq.Insert(illusionTime,
                    newParticle.transform.DOScale(randomEndSize, 0.3f));
                if (newParticleRenderer != null)
                {
                    particleSeq.Insert(illusionTime,
                        newParticle.GetComponentInChildren<SpriteRenderer>().DOFade(0f, 0.3f));
                }

                particleSeq.AppendCallback(() =>
                {
                    if (eParams.completeSingle != null)
                    {
                        eParams.completeSingle();
                    }

                    // completeSingle runs just before the instance obtained from GetPrefab is
                    // handed back to PrefabManager.
                    PrefabManager.ReleaseOrDestroy(newParticle);
                });

                mainSeq.Insert(particleStartDelay, particleSeq);
            }

            // This is inserted at the current duration, so it runs after the longest particle.
            // Exceptions from complete are swallowed so that the temporary container is still
            // destroyed.
            mainSeq.InsertCallback(mainSeq.Duration(), () =>
            {
                if (eParams.complete != null)
                {
                    try
                    {
                        eParams.complete();
                    }
                    catch
                    {

                    }
                }
                if (shouldDestroyContainer)
                {
                    GameObject.Destroy(eParams.particleContainer.gameObject);
                }
            });
            return mainSeq;
        }
    }
}
