/*
 * Gives a slot a firework rocket special. SetSprite shows a colored rocket sprite rotated to the
 * slot's direction status. Explode lights the cells of the manual combo whose origin is this slot
 * and launches a copy of the sprite in that same direction. Every slot then runs the base
 * explosion, delayed by preExplodeTime: 1.3 s for the rocket and 0 for everything else.
 */
using System;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using utils;

public class FireworksFestivalEffects : BaseSlotEffects
{
    public FireworksFestivalEffects(SlotView slotView) : base(slotView) {}

    public override void SetSprite()
    {
        if (slotView.Slot.value == SlotValueType.BoardSpecial)
        {
            InstantiateSpriteObject(PrefabTypes.Slots.FireworkRocket);

            // The sprite ID is the rocket prefab name, looked up with a suffix of an underscore
            // plus the lowercase color name.
            slotView.image.sprite = services.GemsSpriteMap.GetSpriteByID(PrefabTypes.Slots.FireworkRocket.ToString(), "_" + slotView.Slot.color.ToString().ToLower());

            // Down is the unrotated pose. Any status not listed keeps the current rotation.
            switch (slotView.Slot.status)
            {
                case SlotStatusType.Up:
                    slotView.image.transform.localEulerAngles = new Vector3(0, 0, 180);
                    break;
                case SlotStatusType.Right:
                    slotView.image.transform.localEulerAngles = new Vector3(0, 0, 90);
                    break;
                case SlotStatusType.Down:
                    slotView.image.transform.localEulerAngles = new Vector3(0, 0, 0);
                    break;
                case SlotStatusType.Left:
                    slotView.image.transform.localEulerAngles = new Vector3(0, 0, 270);
                    break;
            }
        } else {
            base.SetSprite();
        }
    }

    public override Sequence Explode(view.DestroyViewModel destroyModel, Action afterEffectAction)
    {
        Sequence featureSeq = DOTween.Sequence();

        if (this.slotView.Slot.value == SlotValueType.BoardSpecial)
        {
            // The rocket's own explosion waits 1.3 s, the moment the glows clear and the flying
            // copy is scheduled for destruction.
            this.slotView.preExplodeTime = 1.3f;

            var color = slotView.Slot.color;

            Point currentPoint = new Point(slotView.x, slotView.y);
            ComboModel combo = destroyModel.combosToDestroy.Find(c => c.type == ComboType.Manual && c.origin == currentPoint);
            for(int i = 0; i < combo.positions.Count; i++)
            {
                var effectedCell = slotView.boardView.GetCellView(combo.positions[i]);
                // Cells light one after another from 0.5 s, FLIGHT_FADE_DURATION apart, in combo
                // order. All of them clear together at 1.3 s.
                featureSeq.InsertCallback(0.5f + (FLIGHT_FADE_DURATION * i), () =>
                {
                    effectedCell.ShowCellGlow(color);
                });

                featureSeq.InsertCallback(1.3f, () =>
                {
                    effectedCell.HideCellGlow();
                });
            }

            // Defaults to up, which covers Up and any unlisted status. This matches the rotation
            // chosen in SetSprite.
            Vector3 moveDirectionVector = Vector3.up;
            switch (this.slotView.Slot.status)
            {
                case SlotStatusType.Right:
                    moveDirectionVector = Vector3.right;
                    break;
                case SlotStatusType.Down:
                    moveDirectionVector = Vector3.down;
                    break;
                case SlotStatusType.Left:
                    moveDirectionVector = Vector3.left;
                    break;
            }
            // The copy keeps its world position. The slot's own sprite is blanked at time 0, so
            // only the copy is seen moving.
            Transform fireworkFx = UnityEngine.Object.Instantiate(this.slotView.image.transform, this.slotView.image.transform.parent, true);

            ParticleSystem idlePS = fireworkFx.Find("IdlePS").GetComponent<ParticleSystem>();

            featureSeq.InsertCallback(0f, () => {
                this.slotView.image.sprite = null;

                Renderer[] renderers = fireworkFx.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in renderers)
                {
                    // Sorting is raised on the copy so it draws above the board. Sprite renderers
                    // end at 1000, other renderers at 900.
                    renderer.sortingOrder = 900;
                }
                SpriteRenderer[] spriteRenderers = fireworkFx.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer spriteRenderer in spriteRenderers)
                {
                    spriteRenderer.sortingOrder = 1000;
                }

                idlePS.Play();
            });

            featureSeq.InsertCallback(FLIGHT_FADE_DURATION, () => {
                services.SoundsManager.PlaySound(services.SFX.SFX_FIREWORK_ROCKET, 0, 0.9f);
            });

            // Moves 15 units from its start in the status direction. InBack easing pulls it back
            // slightly before the launch.
            featureSeq.Insert(FLIGHT_FADE_DURATION, fireworkFx.DOMove(moveDirectionVector * 15f, 1.0f, false).SetRelative(true).SetEase(Ease.InBack, 0.3f));

            featureSeq.InsertCallback(1.3f, () => {
                // Destruction is deferred another 3 s, so the copy lasts until about 4.3 s into
                // the sequence.
                UnityEngine.Object.Destroy(fireworkFx.gameObject, 3f);
            });
        } else {
            this.slotView.preExplodeTime = 0f;
        }

        var normalExplodeAnimation = base.Explode(destroyModel, afterEffectAction: afterEffectAction);
        if (normalExplodeAnimation != null)
        {
            featureSeq.Insert(this.slotView.preExplodeTime, normalExplodeAnimation);
        }
        
        return featureSeq;
    }
}
