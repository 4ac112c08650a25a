/*
 * Gives the colour bomb its crystal sprite and a sweep animation from the bomb to every piece its
 * manual combo destroys. When this slot is the combo origin, particles fly to each target, and
 * their cells glow in the bomb's colour until 1.3s. The standard explosion then starts at that
 * same 1.3s via preExplodeTime. Slots that are not a manual combo origin explode with no delay.
 */
using DG.Tweening;
using System;
using Match3Engine.Data;
using Match3Engine.Models;
using utils;
using static utils.PrefabTypes;
using System.Linq;
using UnityEngine;
using services;
using view.board;

public class ColorBombEffect : BaseSlotEffects
{
    public ColorBombEffect(SlotView slotView) : base(slotView)
    {
    }

    public override void SetSprite()
    {
        if (slotView.Slot.value == SlotValueType.BoardSpecial)
        {
			InstantiateSpriteObject(Slots.ColorCrystal); 
			// The sprite id gets a lowercased colour suffix, e.g. Yellow gives "_yellow".
			slotView.image.sprite = GemsSpriteMap.GetSpriteByID(Slots.ColorCrystal.ToString(), "_" + slotView.Slot.color.ToString().ToLower());
			foreach (Transform child in slotView.image.transform)
			{
				// Enables only the idle particle child matching the slot colour (e.g.
				// "IdlePSYellow") and disables every other child, including non-particle ones.
				child.gameObject.SetActive(child.gameObject.name == "IdlePS" + slotView.Slot.color);
			}
			
		}
        else
        {
            base.SetSprite();
        }
    }

    public override Sequence Explode(view.DestroyViewModel destroyModel, Action afterEffectAction)
    {
        Sequence seq = DOTween.Sequence();
        var currentPoint = new Point(slotView.x, slotView.y);
        // Only a Manual combo whose origin is this exact slot triggers the sweep. Pieces merely
        // caught in the combo fall through to the no-delay branch.
        var comboModel = destroyModel.positionToCombo.Values.FirstOrDefault(c => c.type == ComboType.Manual && c.origin == currentPoint);
        if (comboModel != null && comboModel.origin == currentPoint)
        {
            slotView.preExplodeTime = 1.3f;
            // The idle particles are stopped so they don't keep playing during the 1.3s lead-in.
            ParticleSystem[] particles = slotView.image.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in particles)
            {
                p.Stop();
            }
            for (int i = 0; i < comboModel.positions.Count; i++)
            {
                // Skips positions the destroy model assigns to a different combo, so overlapping
                // combos don't both glow the same cell.
                if (destroyModel.positionToCombo[comboModel.positions[i]] != comboModel)
                    continue;
                var effectedSlotView = slotView.boardView.GetSlotView(comboModel.positions[i]);
                var effectedCell = slotView.boardView.GetCellView(comboModel.positions[i]);
                // Randomized between 0.5s and 0.6s so particles arrive slightly staggered. The
                // same value sets when that target's glow appears.
                float particleFlyTime = 0.5f + UnityEngine.Random.value * 0.1f;
                if (comboModel.positions[i] != currentPoint && !effectedSlotView.isExploded)
                {
                    seq.InsertCallback(FLIGHT_FADE_DURATION, () =>
                    {
                        // The particle prefab is chosen by the target slot's colour, not the
                        // bomb's. Enum.Parse throws if Abilities has no matching "DoctorColorPS_"
                        // member.
                        var st = (Abilities)Enum.Parse(typeof(Abilities), string.Format("DoctorColorPS_{0}", effectedSlotView.Slot.color));
                        ParticleSystem ps = PrefabManager.InstantiatePrefab<ParticleSystem>(st).GetComponent<ParticleSystem>();
                        ps.transform.SetParent(slotView.boardView.transform);
                        ps.transform.position = slotView.transform.position;
                        ps.transform.DOMove(effectedSlotView.transform.position, particleFlyTime);
                        ps.Play();
                        // The particle is parented to the board, not the bomb, so it survives the
                        // bomb's own destruction. It is destroyed 4s later.
                        GameObject.Destroy(ps.gameObject, 4f);
                    });
                }
                // The bomb's own cell glows immediately. Other cells glow when their particle
                // arrives, unless that slot has already exploded by then.
                seq.InsertCallback(comboModel.positions[i] == currentPoint ? 0f : particleFlyTime, () =>
                {
                    if (!effectedSlotView.isExploded)
                    {
                        effectedCell.ShowCellGlow(slotView.Slot.color);
                    }
                });
                // Matches preExplodeTime, so every glow is cleared just as the base explosion
                // begins.
                seq.InsertCallback(1.3f, () =>
                {
                    effectedCell.HideCellGlow();
                });
            }
        }
        else
        {
            slotView.preExplodeTime = 0;
        }
        var particlesSequence = base.Explode(destroyModel, afterEffectAction);
        if (particlesSequence != null)
        {
            seq.Insert(slotView.preExplodeTime, particlesSequence);
        }
        return seq;
    }
}
