/*
 * Draws slots that can turn into a board-special crystal carrying a score label. SetSprite returns
 * the current image to PrefabManager and takes a new one. A board special gets the crystal prefab,
 * and the method also looks up its effects holder and score text; any other slot gets the prefab
 * for its color and value. Convert animates only when a slot becomes a board special. It swaps the
 * sprite at once, plays an appear particle and a sound after the fade time, and runs the score
 * animation; every other conversion goes to the base. crystalEffects and scoreText are set only in
 * SetSprite.
 */
using Match3Engine.Data;
using services;
using UnityEngine;
using DG.Tweening;
using utils;

public class VegasViewsEffects: BaseSlotEffects
{
    Transform crystalEffects;
    TMPro.TMP_Text scoreText;

    public VegasViewsEffects(SlotView slotView) : base(slotView)
    {
    }

    public override Sequence Convert(Match3Engine.Models.SlotModel newState, SlotConversionAnimationType a)
    {
        Sequence sequence = DOTween.Sequence();

        // This must be worked out before Slot is replaced, because it compares the old value with
        // the new one.
        bool shouldAnimateMagically = slotView.Slot.value != SlotValueType.BoardSpecial && newState.value == SlotValueType.BoardSpecial;

        slotView.Slot = newState;

        if (shouldAnimateMagically) {
            SetSprite();
            sequence.InsertCallback(FLIGHT_FADE_DURATION, () =>
            {
                // The callback fires later, so it checks again whether SetSprite found a crystal
                // effects holder.
                if (crystalEffects == null) return;
                ParticleSystem ps = crystalEffects.Find("AppearPS").GetComponent<ParticleSystem>();
                if (ps != null) {
                    ps.gameObject.SetActive(true);
                    ps.Play();
                }
                SoundsManager.PlaySound(SFX.SFX_CRYSTAL_APPEARS, 0f, 0.9f);
            });
            sequence.Insert(0, AnimateScoreIncremenet());
            return sequence;
        }
        else  return base.Convert(newState);
    }

    public Sequence AnimateScoreIncremenet()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.InsertCallback(0, () =>
        {

        });
        int currScore = slotView.Slot.score;
        // Example: score 5 shows "+4" at time 0, then "+5" with a scale punch at 1.2 s. Score 3
        // gives 2, which is below 3, so the sequence stays empty and only scores of 4 or more
        // animate.
        int prevScore = currScore - 1;

        if (prevScore < 3 || crystalEffects == null) 
        {

            return sequence;
        }
        Debug.Log(currScore);

        sequence.InsertCallback(0, () =>
        {
            scoreText.text = "+" + prevScore.ToString();
        });

        // Both callbacks are set for 1.2 s, so the punch and the new number appear together.
        sequence.InsertCallback(1.2f, () =>
        {
            scoreText.transform.DOPunchScale(0.3f *Vector3.one, 1);
        });
        sequence.InsertCallback(1.2f, () =>
        {
            scoreText.text = "+" + currScore.ToString();
        });
        return sequence;
    }    

    public override void SetSprite()
    {
        // The image goes back under imagePrefabType, so the release has to happen before that
        // field is changed below.
        if (slotView.image != null)
        {
            PrefabManager.ReleasePrefab((slotView.imagePrefabType), slotView.image);
        }

        if (slotView.Slot.value == SlotValueType.BoardSpecial)
        {
            slotView.imagePrefabType = PrefabTypes.Slots.Purple_Crystal;
            slotView.image = PrefabManager.GetPrefab<SpriteRenderer>(slotView.imagePrefabType);
            crystalEffects = slotView.image.transform.Find("Effects");
            crystalEffects.gameObject.SetActive(true);
            scoreText = crystalEffects.Find("Canvas/Text").GetComponent<TMPro.TMP_Text>();
            scoreText.text = "+" + slotView.Slot.score;
        }
        else
        {

            slotView.imagePrefabType = GameColors.GetPrefabType(slotView.Slot, true);
            slotView.image = PrefabManager.GetPrefab<SpriteRenderer>(slotView.imagePrefabType);
            slotView.image.sprite = services.GemsSpriteMap.GetSprite(slotView.Slot.color, slotView.Slot.value);
        }
        // The same placement is used for both branches: 95% scale, parented to Content, white
        // tint, centred, no rotation.
        slotView.image.transform.localScale = Vector3.one * 0.95f;
        slotView.image.transform.SetParent(slotView.Content);
        slotView.image.color = Color.white;
        slotView.image.transform.localPosition = Vector3.zero;
        slotView.image.transform.localRotation = Quaternion.identity;
    }

    public override Sequence Explode(view.DestroyViewModel destroyModel, System.Action afterEffectAction)
    {
        Sequence s = base.Explode(destroyModel, afterEffectAction);
        // The crystal is recognised by the prefab type the image was taken from, not by the slot's
        // current value.
        if (slotView.imagePrefabType == PrefabTypes.Slots.Purple_Crystal)
        {
            s.InsertCallback(0, () =>
            {
                crystalEffects.gameObject.SetActive(false);
            });
        }
        return s;
    }

}
