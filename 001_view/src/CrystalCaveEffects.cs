/*
 * Turns a slot into a crystal that shows a running score bonus. The crystal has an appear burst, a
 * sound, and a text that ticks from the previous to the current score. SetSprite builds the
 * crystal and caches its effects container and score text. Convert and Explode rely on those
 * cached references.
 */
using DG.Tweening;
using System;
using Match3Engine.Data;
using utils;
using static utils.PrefabTypes;
using UnityEngine;
using Match3Engine.Models;
using services;
using TMPro;

public class CrystalCaveEffects : BaseSlotEffects
{
    /// <summary>
    /// Set only when SetSprite builds the crystal prefab. It stays null for ordinary gems, which is
    /// why the callbacks check it.
    /// </summary>
    Transform crystalEffects;
	TMP_Text scoreText;

	public CrystalCaveEffects(SlotView slotView) : base(slotView)
    {
    }

	// play crystal appear animation and change sprite color if needed
	public override Sequence Convert(SlotModel newState, SlotConversionAnimationType animationType = SlotConversionAnimationType.Spin)
    {
        Sequence seq = DOTween.Sequence();
        // True only for a transition from a non-crystal value into BoardSpecial. A crystal
        // converting to another crystal state takes the base path.
        bool hasSpriteChenged = slotView.Slot.value != SlotValueType.BoardSpecial && newState.value == SlotValueType.BoardSpecial; 
        // Assigned before SetSprite because SetSprite and AnimateScoreIncremenet both read
        // slotView.Slot.
        slotView.Slot = newState;

        if(hasSpriteChenged) {
            // The sprite is rebuilt immediately, not inside the sequence, so the crystal appears
            // as soon as Convert is called.
            SetSprite();
        }

		if (hasSpriteChenged)
		{
            seq.InsertCallback(FLIGHT_FADE_DURATION, () => {

                if(crystalEffects == null) return;
                var ps = crystalEffects.Find("AppearPS").GetComponent<ParticleSystem>();
                if(ps != null) {
                    ps.gameObject.SetActive(true);
                    ps.Play();
                }
                services.SoundsManager.PlaySound(services.SFX.SFX_CRYSTAL_APPEARS, 0f, 0.9f); 
            });

            seq.Insert(0, AnimateScoreIncremenet());
            // Returning here skips base.Convert, so SetSlot is not called for the crystal
            // conversion.
            return seq;
		}
        return base.Convert(newState, animationType);
    }

	public Sequence AnimateScoreIncremenet() {
        
        Sequence seq = DOTween.Sequence();

        seq.InsertCallback(0, () =>{ });

        int currScore = slotView.Slot.score;
        // The text first shows the score minus one, then ticks up to the current value. For
        // example, score 5 shows "+4", then "+5" with a punch at 1.2s.
        int prevScore = currScore - 1;

        // No tick animation when the previous score is below 3 (current score 3 or less) or when
        // no crystal effects exist. SetSprite's "+score" text stays as is.
        if(prevScore<3 || crystalEffects == null) return seq;
        Debug.Log(currScore);
        seq.InsertCallback(0, ()=> {scoreText.text = "+"+prevScore;});
        seq.InsertCallback(1.2f, ()=> {scoreText.transform.DOPunchScale(Vector3.one*.3f, 1);});
        seq.InsertCallback(1.2f, ()=> {scoreText.text = "+"+currScore;});
        return seq;
    }

    public override void SetSprite()
    {
        if (slotView.Slot.value == SlotValueType.BoardSpecial)
        {
            InstantiateSpriteObject(Slots.Purple_Crystal);
            // Expects the crystal prefab to have an "Effects" child containing a "Text" child with
            // a TMP_Text component.
            crystalEffects = slotView.image.transform.Find("Effects");
            crystalEffects.gameObject.SetActive(true);

			scoreText = crystalEffects.Find("Text").GetComponent<TMP_Text>();
			scoreText.text = "+"+ slotView.Slot.score;
		}
		else
        {
            base.SetSprite();
        }
    }

    public override Sequence Explode(view.DestroyViewModel destroyModel, Action afterEffectAction)
    {
        Sequence seq = base.Explode(destroyModel, afterEffectAction);

        if (slotView.Slot.value == SlotValueType.BoardSpecial) {
            // The crystal's effect objects are hidden at the start of the explosion so they don't
            // remain while the base fade runs.
            seq.InsertCallback(0, () => {
                crystalEffects.gameObject.SetActive(false);
            });
        }
        return seq;
    }
}
