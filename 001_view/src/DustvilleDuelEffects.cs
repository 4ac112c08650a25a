/*
 * Gives a slot a "wanted piece" special. When a slot becomes the board special, Convert runs a
 * creation sequence that flies a separate wanted-piece prefab onto the slot. A callback in that
 * sequence then sets the new slot state, and SetSprite builds the on-board disguise from the same
 * prefab type. BuildDiguise caches the shadow, hat, mustache and particle children that BounceHat,
 * ShowLabel and Explode later animate, so it has to run before them. One field holds the looping
 * idle hat bounce, which is killed before a new one starts and when the slot explodes. On
 * explosion the special shoots a bullet at each other cell of its combo, and ordinary slots in
 * manual combos delay their explosion by a time built from the same bullet timing values.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using TMPro;
using services;
using utils;
using view;

public class DustvilleDuelEffects : BaseSlotEffects
{
    /// <summary>
    /// BuildDiguise fills these from the current sprite object's children, so anything assigned to
    /// them earlier is replaced.
    /// </summary>
    public SpriteRenderer mustache;
    public SpriteRenderer shadow;
    public SpriteGroup hat;
    
    public TMP_Text textLabel;

    /// <summary>
    /// idlePS is stopped and hidden when the special explodes.
    /// </summary>
    private ParticleSystem idlePS;
    private ParticleSystem bulletPS;

    private SpriteRenderer hatBack;
    private SpriteRenderer hatFront;

    /// <summary>
    /// Holds the single looping idle bounce. SetBounceHatInterval and Explode kill it before
    /// replacing it or exploding.
    /// </summary>
    private Sequence idleHatBounce;

    public DustvilleDuelEffects(SlotView slotView) : base(slotView) {}

    // Override to create the involved disguise effect
    public override Sequence Convert(SlotModel newState, SlotConversionAnimationType animationType = SlotConversionAnimationType.Spin)
    {
        // Only a change from a non-special value to BoardSpecial takes the custom path. A slot
        // that is already BoardSpecial, and every other conversion, uses the base animation.
        bool isDisguising = slotView.Slot.value != SlotValueType.BoardSpecial && newState.value == SlotValueType.BoardSpecial;
        if (isDisguising) {
            Debug.Log("DustvilleDuelEffects Convert NewBoardSpecial");
            return BuildCreationSequence(newState);
        }
        return base.Convert(newState, animationType);
    }

    public override void SetSprite() {
        // If there is no image yet this stays zero, so the restore below then resets the rotation
        // to zero.
        Vector3 eulerAngles = Vector3.zero;
        if (slotView.image != null)
        {
            eulerAngles = new Vector3(slotView.image.transform.eulerAngles.x, slotView.image.transform.eulerAngles.y, slotView.image.transform.eulerAngles.z);
        }

        if (slotView.Slot.value == SlotValueType.BoardSpecial)
        {
            Debug.Log("DustvilleDuellEffects SetSprite - BoardSpecial");
            // The disguise children looked up in BuildDiguise must exist on this prefab.
            InstantiateSpriteObject(utils.PrefabTypes.Slots.WantedPiece);

            // Order matters: BuildDiguise resets fades and scales, then ShowDisguise activates
            // every direct child.
            BuildDiguise();
            ShowDisguise();

            // because of wanted piece prefab implementation and set method, some rotation values are set on the transform
            // so we set it back to the original value before leaving
            slotView.image.transform.eulerAngles = eulerAngles;
        } else {
            base.SetSprite();
        }
        
    }

    public void BuildDiguise() {
        Debug.LogWarning("BuildDiguise");

        // set all renderers to the old sprite back layer, so this sprite display it on the bottom of the old one
        SetAllRenderersToLayer(slotView.image.transform, "Gems");

        // pick up components for animate
        shadow = slotView.image.transform.Find("Shadow").GetComponent<SpriteRenderer>();
        // The shadow starts fully transparent and only fades in during Explode.
        shadow.DOFade(0,0);
        
        hat = slotView.image.transform.Find("Hat").GetComponent<SpriteGroup>();
        hatBack = hat.transform.Find("HatBack").GetComponent<SpriteRenderer>();
        hatFront = hat.transform.Find("HatFront").GetComponent<SpriteRenderer>();
        // Hat and mustache are reset to their resting scale, position and alpha, so later bounces
        // start from a known pose.
        hat.transform.localScale = new Vector3(0.97f,1,1);
        hat.transform.localPosition = Vector3.zero;
        hat.DOFade(1f,0);

        mustache = slotView.image.transform.Find("Mustache").GetComponent<SpriteRenderer>();
        mustache.transform.localScale = Vector3.one;
        mustache.DOFade(1f,0);

        slotView.image.DOFade(1,0);
        
        // Cached for Explode, which stops the idle particles.
        idlePS = slotView.image.transform.Find("IdlePS").GetComponent<ParticleSystem>();
        bulletPS = slotView.image.transform.Find("BulletImpact").GetComponent<ParticleSystem>();
    }

    // this sequence moves the wanted peice animation prefab to the boards, and then removes it
    public Sequence BuildCreationSequence(SlotModel newState) {
        Sequence seq = DOTween.Sequence();

        Debug.Log("BuildCreationSequence");
        // This is a separate instance used only for the flight. It is parented to the slot here
        // and released in the callback below.
        Transform wantedPiece = PrefabManager.GetPrefab<Transform>(PrefabTypes.Slots.WantedPiece);

        SetAllRenderersToLayer(wantedPiece, "Special Effects");
        
        wantedPiece.SetParent(slotView.transform);
        // The piece starts at world x = 7 on the slot's row and jumps to the slot's local origin.
        wantedPiece.position = new Vector3(7, slotView.transform.position.y, slotView.transform.position.z);
        wantedPiece.localScale = Vector3.one;

        // Tilt direction depends on the board side: a slot left of world x = 0 gets +25 degrees,
        // otherwise -25.
        Vector3 rotations = new Vector3(0, 0, 25 * (slotView.transform.position.x < 0 ? 1 : -1));

        SpriteRenderer pieceMustache = wantedPiece.Find("Mustache").GetComponent<SpriteRenderer>();
        pieceMustache.transform.localScale = Vector3.one;
        pieceMustache.DOFade(1f,0);

        SpriteGroup pieceHat = wantedPiece.Find("Hat").GetComponent<SpriteGroup>();
        pieceHat.transform.localScale = new Vector3(0.97f,1,1);
        pieceHat.transform.localPosition = Vector3.zero;
        pieceHat.DOFade(1f,0);

        float duration = 0.6f;

        // Random start offset in [0, 0.3] s. The sound is scheduled with the same delay so it
        // matches the jump.
        float delay = (UnityEngine.Random.value * 0.3f);
        SoundsManager.PlaySound(SFX.SFX_WANTED_PIECE_APPEARING, delay, 0.9f);

        // scale up (anticipation)
        seq.Insert(delay,wantedPiece.DOLocalJump(Vector3.zero,8,1,duration).SetEase(Ease.OutSine));
        // Scale grows to 2 over the first half of the jump and, from the tween below, shrinks back
        // to 1 over the second half. Example with delay 0.1: grow 0.1–0.4, shrink 0.4–0.7, rotate
        // back from 0.5, slot punch from 0.7, callback at 0.75.
        seq.Insert(delay,wantedPiece.DOScale(Vector3.one * 2, duration/2).SetEase(Ease.OutSine));

        // rotate tile
        seq.Insert(delay + FLIGHT_FADE_DURATION, wantedPiece.DOLocalRotate(rotations,0.2f,RotateMode.Fast).SetEase(Ease.OutBack));
        seq.Insert(delay + duration/2, wantedPiece.DOScale(Vector3.one,duration/2).SetEase(Ease.InSine));

        // rotate back
        seq.Insert(delay + duration - 0.2f, wantedPiece.DOLocalRotate(Vector3.zero,0.2f,RotateMode.Fast).SetEase(Ease.OutBack));

        seq.Insert(delay + duration, slotView.transform.DOPunchScale(Vector3.one * 0.3f, 0.6f, 10));
        
        // Callback on wanted piece convert

        seq.InsertCallback(delay + duration + 0.05f, () => {
            Debug.Log("BuildCreationSequence Callback 1");
            PrefabManager.ReleasePrefab(PrefabTypes.Slots.WantedPiece, wantedPiece);
            slotView.SetSlot(newState, SlotConversionAnimationType.None);

            SetBounceHatInterval();

            // only inside this call, a actual bounce is applied
            BounceHat(1f);

            ShowLabel("Wanted", FADE_DURATION + UnityEngine.Random.value * 0.3f);

            // play board piece smoke
            if (slotView != null && slotView.image != null && slotView.image.transform.Find("SmokePS") != null)
            {
                var smk = slotView.image.transform.Find("SmokePS").GetComponent<ParticleSystem>();
                if (smk != null)
                {
                    smk.Play();
                }
            }
            

        });

        // Extends the sequence 0.8 s past its longest tween, the slot punch that ends at delay +
        // 1.2 s.
        seq.AppendInterval(0.8f);

        return seq;
    }

    /// <summary>
    /// Finds Canvas/Label plus the given name under the sprite object, as with "Wanted" or
    /// "Bounty". The returned sequence holds only the 0.2 s fade-in and the callbacks. The scale
    /// punch, rotation punch and fade-out started from those callbacks run as independent tweens,
    /// with the fade-out starting at delay + 0.75.
    /// </summary>
    private Sequence ShowLabel(string labelName, float delay = 0) {
        Sequence seq = DOTween.Sequence();

        TMP_Text label = slotView.image.transform.Find("Canvas/Label" + labelName).GetComponent<TMP_Text>();
        // Set transparent before activation so the label never shows at full alpha.
        label.alpha = 0;
        
        label.gameObject.SetActive(true);

        seq.Insert(delay, label.DOFade(1f,0.2f));

        seq.InsertCallback(delay + 0.2f, () => {
            label.transform.DOPunchScale(new Vector3(FLIGHT_FADE_DURATION,FLIGHT_FADE_DURATION,0), 0.6f, 10);
        });

        seq.InsertCallback(delay + 0.4f, () => {
            label.transform.DOPunchRotation(new Vector3(0,0,5), 0.6f, 10);
        });

        seq.InsertCallback(delay + 0.75f, () => {
            label.DOFade(0,0.2f);
        });

        return seq;
    }

    /// <summary>
    /// bounceFactor scales the stretch and lift. At 1 the hat scales to 1.6 x 1.2 and rises to y
    /// 0.3. At 0.4, as in the idle loop, it scales to 1.24 x 1.08 and rises to 0.12. Each scale
    /// tween yoyos once, so it returns to 1 after 0.4 s. Relies on hat and mustache from
    /// BuildDiguise.
    /// </summary>
    public Sequence BounceHat(float bounceFactor = 1) {
        Debug.LogFormat("BounceHat");
        Sequence seq = DOTween.Sequence();

        // move up and down by in scale "up to down"
        seq.Insert(0, hat.transform.DOScaleX(1 + 0.6f * bounceFactor,0.2f).SetLoops(2,LoopType.Yoyo));
        seq.Insert(0, hat.transform.DOScaleY(1 + 0.2f * bounceFactor,0.2f).SetLoops(2,LoopType.Yoyo));
        seq.Insert(0, hat.transform.DOPunchRotation(new Vector3(0,0,14), 0.6f, 10, 1));

        // move the hat backwards and foward, not as a punch, it will "lick" the head then come back
        seq.Insert(0, hat.transform.DOLocalMoveY(0.3f * bounceFactor ,0.3f,false).SetEase(Ease.OutSine));
        // Starts at 0.2, overlapping the last 0.1 s of the rise above.
        seq.Insert(0.2f, hat.transform.DOLocalMoveY(0,0.3f,false).SetEase(Ease.OutBounce,0.5f,2));

        // move the mustache as punch, but with less intensity in the value, so it will feel "not as vivid as the hat"
        seq.Insert(FLIGHT_FADE_DURATION, mustache.transform.DOPunchRotation(new Vector3(0,0,15), 0.5f, 10, 1));

        return seq;
    }

    public void SetBounceHatInterval() {
        Debug.LogFormat("SetBounceHatInterval");
        // kill if any, so we have only a single cyclic bounce at the time
        if (idleHatBounce != null) {
            idleHatBounce.Kill(true);
        }

        idleHatBounce = DOTween.Sequence();

        // The wait is a random whole number of seconds from 15 to 44, because the int Range
        // excludes its maximum. It is chosen once when the loop is built, so every cycle repeats
        // the same wait before a soft bounce, forever.
        idleHatBounce.AppendInterval(UnityEngine.Random.Range(15,45));
        idleHatBounce.Append(BounceHat(0.4f));
        idleHatBounce.SetLoops(-1);
        // Targeted at the sprite object's transform, so killing tweens by that target also stops
        // the loop.
        idleHatBounce.SetTarget(slotView.image.transform);
    }

    public void ShowDisguise() {
        // Affects only direct children of the sprite object, not its own renderer.
        foreach (Transform child in slotView.image.transform) {
            child.gameObject.SetActive(true);
        }
    }

    public void HideDisguise() {
        foreach (Transform child in slotView.image.transform) {
            child.gameObject.SetActive(false);
        }
    }

    public override Sequence Explode(DestroyViewModel destroyModel, Action afterEffectAction)
    {
        // Completing and killing the idle loop here keeps it from animating the hat during the
        // explosion.
        if (idleHatBounce != null) {
            idleHatBounce.Kill(true);
        }

        Point currentPoint = new Point(slotView.x, slotView.y);
        // The combo containing this slot. Both branches below read it.
        ComboModel combo = destroyModel.combosToDestroy.Find(c => c.positions.Contains(currentPoint));

        float bulletScaleDelay = 0.02f;
        float shootDuration = FLY_DURATION;
        float preExplodeDur = 0;

        float shootDelay = 0.3f;

        float preDuration = 0;

        Sequence seq = DOTween.Sequence();

        if (slotView.Slot.value == SlotValueType.BoardSpecial)
        {
            SoundsManager.PlaySound(SFX.SFX_WANTED_PIECE_EXPLOSION, 0f, 0.9f);

            SetAllRenderersToLayer(slotView.Content, "Special Effects");

            // Reported pre-explode time: one bulletScaleDelay per combo cell plus the flight.
            // Example: a 5-cell combo gives 5 * 0.02 + FLY_DURATION.
            preExplodeDur = (combo.positions.Count * bulletScaleDelay) + shootDuration;

            // Captured now for the score display, which runs later in a callback.
            Vector3 slotPosition = slotView.transform.position;

            // scale up slot
            seq.Insert(preDuration, slotView.image.transform.DOScale(1.8f,0.4f).SetEase(Ease.OutBack,2));

            seq.InsertCallback(preDuration, () =>
            {
                BounceHat(1f);
            });

            // let the disguise label appear
            seq.Insert(preDuration + FLIGHT_FADE_DURATION, ShowLabel("Bounty"));

            seq.Insert(preDuration, shadow.DOFade(0.9f,0.2f));

            seq.InsertCallback(preDuration, () => {
                idlePS.Stop(true);
                idlePS.gameObject.SetActive(false);
            });

            // Bullets start 0.3 s in, after the scale-up and label, and each later bullet is
            // offset by another 0.02 s.
            preDuration += shootDelay;
            
            // Every other cell of the combo gets one bullet. currentBullet and targetCell are
            // per-iteration locals, so each callback keeps its own target.
            List<Point> pointsToFilter = combo.positions.FindAll(p => p != currentPoint);
            for(int i = 0; i < pointsToFilter.Count; i++)
            {
                Point currentBullet = pointsToFilter[i];
                Vector3 targetCell = slotView.boardView.GetBoardCellWorldPosition(currentBullet);

                seq.InsertCallback(preDuration, () =>
                {
                    // shoot bullet
                    Transform bulletPS = PrefabManager.GetPrefab<Transform>(PrefabTypes.Effects.WantedBulletPS);
                    ParticleSystem impactPS = PrefabManager.GetPrefab<ParticleSystem>(PrefabTypes.Effects.BulletImpactPS);

                    bulletPS.transform.SetParent(slotView.boardView.transform);
                    bulletPS.position = slotView.transform.position;

                    // On arrival the impact particles play at the target and the bullet is
                    // returned. The impact instance is returned separately by the delayed call
                    // below.
                    bulletPS.DOMove(targetCell, shootDuration).SetEase(Ease.OutSine).OnComplete(() =>
                    {
                        impactPS.transform.SetParent(slotView.boardView.transform);
                        impactPS.transform.position = targetCell;
                        impactPS.Play();
                        PrefabManager.ReleasePrefab(PrefabTypes.Effects.WantedBulletPS, bulletPS);
                    });

                    // The final true makes this one-second wait ignore the time scale.
                    Tween tween = DOVirtual.DelayedCall(1.0f, () => {
                        PrefabManager.ReleasePrefab(PrefabTypes.Effects.BulletImpactPS, impactPS);
                    }, true);

                    // tween must also be linked to current slotView, so when the level ends it will kill the instace before releasing it to the prefab manager
                    tween.SetTarget(slotView);
                });

                preDuration += bulletScaleDelay;
            }

            // The outro starts once the last bullet has flown, plus 0.15 s. Example with 4
            // bullets: 0.3 + 4 * 0.02 + FLY_DURATION + 0.15.
            preDuration += (shootDuration + 0.15f);
            seq.InsertCallback(preDuration, () =>
            {
                slotView.image.transform.DOScale(1f,FLIGHT_FADE_DURATION);
            });

            // fade out shadow
            seq.InsertCallback(preDuration, () => {
                shadow.DOFade(0f, 0.06f);
            });

            // When a special value was created from this slot, the disguise is not faded and
            // afterEffectAction is not invoked. Only the scale and shadow reset and the score
            // display run.
            if (!slotView.specialValueCreated.HasValue) {
                seq.Insert(preDuration, slotView.image.DOFade(0f,0.06f));
                seq.Insert(preDuration, mustache.transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.OutBack));

                seq.Insert(preDuration, hat.transform.DOPunchRotation(new Vector3(0,0,10), FADE_DURATION, 10, 1));

                seq.Insert(preDuration + 0.035f, hat.transform.DOLocalMoveY(-0.6f,FADE_DURATION, false).SetEase(Ease.OutBounce, 0.3f));
                seq.Insert(preDuration + 0.2f, hat.DOFade(0, FLIGHT_FADE_DURATION));
            }

            seq.InsertCallback(preDuration, () =>
            {
                // Score and score particles are shown only when an afterEffectAction is supplied.
                if (afterEffectAction != null)
                {
                    if (!slotView.specialValueCreated.HasValue)
                    {
                        afterEffectAction.Invoke();
                    }
                    DisplayScore(destroyModel, slotPosition);

                    DisplayScoreParticles(destroyModel, slotPosition);
                }
            });

            // Targeted at the slot view, so kills on that target stop this sequence.
            seq.SetTarget(slotView);

            slotView.preExplodeTime = preExplodeDur;

            return seq;
        }

        // get the delay based on the slot position
        float delay = 0;
        // Only manual combos delay ordinary slots. Index counts among the combo's non-special
        // cells, so the cell at index k explodes at (k + 1) * 0.02 + FLY_DURATION + 0.3 +
        // FLIGHT_FADE_DURATION. Other combo types explode at once.
        if (combo.type == ComboType.Manual)
        {
            List<Point> pointsAffectedByCombo = combo.positions.FindAll(
                            p => slotView.boardView.GetSlotView(p).Slot.value != SlotValueType.BoardSpecial
                            );

            int index = pointsAffectedByCombo.IndexOf(currentPoint);
            delay = ((index + 1) * bulletScaleDelay) + shootDuration + shootDelay + FLIGHT_FADE_DURATION;
        }

        slotView.preExplodeTime = delay;

        // explode normally
        var normalExplodeAnimation = base.Explode(destroyModel, afterEffectAction);

        if (normalExplodeAnimation != null)
        {
            // The base explosion is placed at the computed delay inside the returned sequence.
            seq.Insert(delay, normalExplodeAnimation);
        }
        return seq;
    }

    private void SetAllRenderersToLayer(Transform container, string sortingLayer) {
        // Inactive children are included, so hidden parts of the prefab also get the layer.
        Renderer[] layers = container.GetComponentsInChildren<Renderer>(true);

        foreach (var layer in layers) {
            layer.sortingLayerName = sortingLayer;
        }
    }
}
