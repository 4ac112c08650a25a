/*
 * Builds the DOTween sequences that animate one slot on the board (conversion, spin-in,
 * destruction) and rebuilds its sprite object. Each instance holds the SlotView it animates and
 * reads or writes that view's fields (image, Content, kill target, post-destroy flags) directly.
 * Subclasses override Explode, SetSprite or Convert. Most wrap base.Explode in an outer sequence
 * started at slotView.preExplodeTime, so their own lead-in plays first. The static
 * supressScoreEffect flag is shared by every instance and switches score feedback from flying
 * particles to a direct score increase on the player.
 */
using DG.Tweening;
using Match3Engine.Data;
using UnityEngine;
using utils;
using services;
using Match3Engine.Models;
using TMPro;
using System;
// using GameUI;
using static utils.PrefabTypes;
using UnityEngine.UI;

/// <summary>
/// Base classic effects
/// </summary>
public class BaseSlotEffects : ISlotEffects
{
    /// <summary>
    /// The slot this instance animates. Every method reads and mutates its state rather than
    /// keeping its own copy.
    /// </summary>
    protected SlotView slotView;

    protected const float FADE_DURATION = 0.25f;
    protected const float FLY_DURATION = 0.35f;
    protected const float FLIGHT_FADE_DURATION = 0.1f;
    /// <summary>
    /// Static, so setting it affects every slot's explosion at once. When true,
    /// DisplayScoreParticles calls player.ShowScoreIncrease instead of emitting particles.
    /// </summary>
    public static bool supressScoreEffect = false;

    // initialize and keep reference to the ISlotView (implemented by SlotView which is a MonoBehaviour it creates this instance)
    public BaseSlotEffects(SlotView slot)
    {
        slotView = slot;
    }

    /// <summary>
    /// The slot swap is wrapped in a callback so it happens when the returned sequence is played,
    /// not when Convert is called. The sequence itself has zero duration.
    /// </summary>
    public virtual Sequence Convert(SlotModel newState, SlotConversionAnimationType animationType = SlotConversionAnimationType.Spin)
    {
        Sequence seq = DOTween.Sequence();
        seq.AppendCallback(() => {
            slotView.SetSlot(newState, animationType, null);
        });
        return seq;
    }

    /// <summary>
    /// Replaces the slot's visual: clears effects, destroys the previous image object, then
    /// instantiates a fresh prefab under Content. Its local transform is reset, with scale 0.95 so
    /// it sits slightly inside the cell. Callers must assign image.sprite afterwards.
    /// </summary>
    protected void InstantiateSpriteObject(Slots slotType) {
        slotView.RemoveEffects();
        if(slotView.image != null) {
            GameObject.Destroy(slotView.image.gameObject);
        }
        slotView.imagePrefabType = slotType;  
        slotView.image = PrefabManager.InstantiatePrefab<SpriteRenderer>(slotType);
        slotView.image.transform.SetParent(slotView.Content); 
        slotView.image.color = Color.white;
        slotView.image.transform.localPosition = Vector3.zero;
        slotView.image.transform.localEulerAngles = Vector3.zero;
        slotView.image.transform.localScale = Vector3.one * .95f;
    }

    public virtual void SetSprite()
    {        
        // The prefab type is derived from the current slot model, so slotView.Slot must already
        // hold the new state before this runs.
        InstantiateSpriteObject(GameColors.GetPrefabType(slotView.Slot, true));
        slotView.image.sprite = GemsSpriteMap.GetSprite(slotView.Slot.color, slotView.Slot.value);
    }

    // play the explode animation and return the sequence
    public virtual Sequence Explode(view.DestroyViewModel destroyModel, Action afterEffectAction)
    {
        Point point = new Point(slotView.x, slotView.y);
        Vector3 scoreDisplayPosition = slotView.boardView.GetBoardCellWorldPosition(point);
        Sequence seq = DOTween.Sequence();
        // When a special value was created here, only the score is shown at time 0. The early
        // return also skips the post-destroy effect below.
        if(slotView.specialValueCreated != null)
        {
            seq.InsertCallback(0, delegate
            {
                DisplayScore(destroyModel, scoreDisplayPosition);
                DisplayScoreParticles(destroyModel, scoreDisplayPosition);
            });
            return seq;
        }

        float delay = 0f;
        if (slotView.killTargetPosition != null)
        {
            // With FLY_DURATION 0.35 and FLIGHT_FADE_DURATION 0.1, the shrink, score and fade all
            // start at 0.25s, so the piece vanishes during the last 0.1s of its flight.
            float disappearStart = delay + FLY_DURATION - FLIGHT_FADE_DURATION;
            seq.Insert(delay, slotView.transform.DOMove(slotView.killTargetPosition.Value, FLY_DURATION).SetEase(Ease.InOutCubic));
            seq.Insert(disappearStart, slotView.transform.DOScale(Vector3.zero, FLIGHT_FADE_DURATION).SetEase(Ease.InOutCubic));
            seq.InsertCallback(disappearStart, delegate
            {
                if(afterEffectAction != null)
                    afterEffectAction();
                DisplayScore(destroyModel, scoreDisplayPosition);
                DisplayScoreParticles(destroyModel, scoreDisplayPosition);
                foreach (SpriteRenderer sprite in slotView.GetComponentsInChildren<SpriteRenderer>())
                {
                    sprite.DOFade(0f, FLIGHT_FADE_DURATION).SetEase(Ease.InOutCubic);
                    // Raised by 15 so the fading sprites draw above neighbouring pieces while they
                    // overlap during the flight.
                    sprite.sortingOrder += 15;
                }
            });
        }
        else
        {
            // AppendInterval pushes the sequence duration to FADE_DURATION, so delay becomes 0.25s
            // and the fade waits for the fireworks marker to show.
            if (slotView.isFireworksExplosion)
            {
                seq.AppendCallback(AddFireworksPreExplodeEffect);
                seq.AppendInterval(FADE_DURATION);
                delay = seq.Duration();
            }
            if (slotView.Slot.value == SlotValueType.BoardSpecial)
            {
                seq.Insert(0, slotView.Content.DOShakeScale(1f, .4f, 10, 90));
                seq.Insert(0, slotView.Content.DOPunchRotation(Vector3.one * 360, .4f, 10, 1f));
                seq.InsertCallback(0, () =>
                {
                    var ligt = slotView.gameObject.AddComponent<_2dxFX_Lightning>();
                    ligt._Value1 = 64;
                    ligt._Value2 = 1.75f; 
                });
                // Duration() is now at least 1s because of the 1s shake inserted at 0, so the fade
                // and score wait for the shake. With fireworks too, the delay is still max(0.25,
                // 1) = 1s.
                delay = seq.Duration();
            }

            seq.InsertCallback(delay, delegate
            { 
                services.SoundsManager.PlaySound(services.SFX.SFX_PIECES_MATCHED, 0f, 0.9f); 
                if (afterEffectAction != null) afterEffectAction();
                DisplayScore(destroyModel, scoreDisplayPosition);
                DisplayScoreParticles(destroyModel, scoreDisplayPosition);
                SpriteRenderer[] fadeOutArr = slotView.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer s in fadeOutArr)
                {
                    s.DOFade(0f, FADE_DURATION);
                }
            });

            // Scales the piece back to full size while its sprites fade over the same 0.25s
            // window.
            seq.Insert(delay, slotView.transform.DOScale(Vector3.one * 1f, FADE_DURATION));
        }

        // Runs at 0.05s regardless of the delays above, so the post-destroy effect overlaps the
        // start of the explosion.
        if (slotView.ShouldPlayPostDestroyEffect)
        {
            // start the post 'destruction' effect
            seq.InsertCallback(.05f, slotView.PostDestroyEffect);
        }

        return seq;
    }

    // return the Sequence (or null if not implemented)
    public virtual Sequence Hit(view.DestroyViewModel destroyModel)
    {
        return null;
    }

    /// <summary>
    /// Snaps Content to 90° and 1.5x scale before the sequence exists. After a 0.1s hold it rotates
    /// back to zero with OutBack overshoot and shrinks to 1x over 0.5s.
    /// </summary>
    public virtual Sequence Spin()
    {
        float overshootRotationDuration = FLIGHT_FADE_DURATION;
        float finalRotationDuration = .5f;

        slotView.Content.localRotation = Quaternion.Euler(0, 0, 90);
        slotView.Content.localScale = Vector3.one * 1.5f;
        Sequence seq = DOTween.Sequence().SetTarget(slotView.Content);
        seq.Insert(overshootRotationDuration, slotView.Content.DORotate(Vector3.zero, finalRotationDuration).SetEase(Ease.OutBack));
        seq.Insert(overshootRotationDuration, slotView.Content.DOScale(Vector3.one, finalRotationDuration));

        // Extra flourish in this onboarding branch: at 0.6s the piece grows to 2.5x and tilts
        // -30°. At 1.0s it shrinks back, and from 0.8s an elastic rotation settles over 1s, so the
        // sequence lasts 1.8s.
        if(Onboarding.GetCreateSpecialVariant() <=OnboardingCreateExtra.ExtraPacket)
        {
            slotView.cleanupContent = false;
            seq.InsertCallback(0.6f, ()=> { 
                // Raising sortingOrder by 100 keeps the enlarged image drawn above neighbouring
                // slots while it is 2.5x size.
                slotView.image.sortingOrder += 100; });

            seq.Insert(0.6f, slotView.Content.DOScale(2.5f * Vector3.one, .3f).SetEase(Ease.OutExpo));
            seq.Insert(1.0f, slotView.Content.DOScale(1.0f * Vector3.one, .3f).SetEase(Ease.InExpo));

            seq.Insert(.6f, slotView.Content.DORotate(-30.0f * Vector3.forward, .2f));
            seq.Insert(.8f, slotView.Content.DORotate(Vector3.zero, 1.0f).SetEase(Ease.OutElastic, 2.0f, 0.3f));
        }


        return seq;
    }

    // only implemented in certain slot variations
    public virtual void OnFallComplete()
    {
    }

    /// <summary>
    /// Parented to the slot itself, not Content, so it stays at the slot's position while Content
    /// is animated.
    /// </summary>
    protected void AddFireworksPreExplodeEffect() {
        GameObject effect = PrefabManager.InstantiatePrefab<GameObject>(Effects.FireworksTargetEffect);
        effect.transform.SetParent(slotView.transform);
        effect.transform.localPosition = Vector3.zero;
    }


    protected void DisplayScore(view.DestroyViewModel destroyModel, Vector3 position)
    {
    }

    protected void DisplayScoreParticles(view.DestroyViewModel destroyModel, Vector3 position)
    {

        if(!supressScoreEffect)
            slotView.boardView.EmitScoreParticles(slotView.scoreOnExplode, destroyModel.player.isLeft, position, destroyModel.player.ScoreTarget.position, destroyModel.chainIndex);
        else{
            destroyModel.player.ShowScoreIncrease(destroyModel.chainIndex);
        }
    }
}
