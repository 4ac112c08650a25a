/*
 * Plays the shiny label entrance, with beams tinted in the ability color for the given side. A hat
 * and the special gem sprites are then detached from the label. Each special pops out and jumps to
 * a fixed spot, then flies to its conversion's target while shrinking. Conversions are sorted left
 * to right by target x, so the i-th leftmost target gets child Special{i} and
 * specialsPositions[i]. The returned time is the full sequence length, and the object destroys
 * itself one second after the sequence ends.
 */
using services;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
// using view.abilities.rainbowEffect;
using view.effects;
using utils;
// using view.quickEffects;

namespace view.abilities
{
	public class CreateSpecialsEffect : AbilityConversionEffect
	{
		/// <summary>
		/// These are the local spots the specials jump to before flying out, indexed by sorted
		/// order.
		/// </summary>
		private static Vector3[] specialsPositions = new Vector3[] {
					new Vector3(-1.6f, 0.73f),
					new Vector3(0.1f, -0.51f),
					new Vector3(1.25f, 1.44f)
			};

		public override Sequence GetEffect(ConvertEffectModel[] conversions, bool isLeft, out float time)
		{
			ShinyLabelEffect shiny = GetComponent<ShinyLabelEffect>();
			shiny.transform.Find("BeamsThick/Sprite").GetComponent<_2dxFX_Color>()._Color = utils.GameColors.GetAbilityColor(isLeft);
			shiny.transform.SetParent(transform);
			Sequence seq = shiny.Init(null, 0.7f);

			Transform text = shiny.transform.Find("Text");
			Transform hat = shiny.transform.Find("Text/Hat");
			// Hat and specials start 0.2 s before the label's entrance ends.
			float seqEnd = shiny.EnterDuration - 0.2f;

			// This sound plays at once when GetEffect is called, not on the sequence timeline.
			SoundsManager.PlaySound(SFX.SFX_MAGIC_HAT_MAIN_EFFECT, 0, 0.9f);
			seq.InsertCallback(seqEnd, () =>
			{
				hat.SetParent(transform);
			});

			// The hat squashes and stretches over 0.5 + 0.1 + 0.5 s, waits 1 s, then shrinks away
			// over 0.5 s. That is 2.6 s after seqEnd in total.
			Sequence hatUp = DOTween.Sequence();
			hatUp.Append(hat.DOScaleX(1.2f, 0.5f).SetEase(Ease.OutSine));
			hatUp.Join(hat.DOScaleY(0.8f, 0.5f).SetEase(Ease.OutSine));
			hatUp.Append(hat.DOScaleX(0.8f, 0.1f).SetEase(Ease.OutExpo));
			hatUp.Join(hat.DOScaleY(1.2f, 0.1f).SetEase(Ease.OutExpo));
			hatUp.Append(hat.DOScaleX(1f, 0.5f).SetEase(Ease.OutBack));
			hatUp.Join(hat.DOScaleY(1f, 0.5f).SetEase(Ease.OutBack));
			hatUp.AppendInterval(1);
			hatUp.Append(hat.DOScale(0, 0.5f).SetEase(Ease.InBack));
			seq.Insert(seqEnd, hatUp);

			List<ConvertEffectModel> conv = new List<ConvertEffectModel>(conversions);
			// The comparator never returns 0, so entries with equal x are ordered as 1.
			conv.Sort((convert1, convert2) => { return (convert1.targetPosition.x - convert2.targetPosition.x < 0) ? -1 : 1; });
			for (int i = 0; i < conv.Count; i++)
			{
				ConvertEffectModel convert = conv[i];
				Transform special = text.Find(string.Format("Special{0}", i));
				SpriteRenderer specialImage = special.Find("image").GetComponent<SpriteRenderer>();
				specialImage.sprite = GemsSpriteMap.GetSprite(convert.target.color, convert.target.value);

				Vector3 targetPos = convert.targetPosition;

				seq.InsertCallback(seqEnd, () =>
				{
					special.SetParent(transform);
				});
				Sequence specialSeq = DOTween.Sequence();
				specialSeq.Insert(0, special.DOMoveY(-0.6f, 0.5f).SetEase(Ease.OutSine).SetRelative(true));
				specialSeq.Insert(0.5f, special.DOLocalJump(specialsPositions[i], 4, 1, 0.25f));
				specialSeq.Insert(0.5f, specialImage.transform.DOScale(2.2f, 0.5f).SetEase(Ease.OutBack));
				specialSeq.InsertCallback(0.6f, () =>
				{
					specialImage.sortingOrder += 3;
				});
				// Special i starts 0.1·i s later and flies 0.1·i s longer. For example, i = 2
				// leaves at 1.2 and arrives at 2.5 after seqEnd.
				specialSeq.Insert(1 + 0.1f * i, special.DOMoveY(targetPos.y, 1.1f + 0.1f * i).SetEase(Ease.InBack, 3));
				specialSeq.Insert(1 + 0.1f * i, special.DOMoveX(targetPos.x, 1.1f + 0.1f * i).SetEase(Ease.InOutSine));
				specialSeq.Insert(1 + 0.1f * i, specialImage.transform.DOScale(0.5f, 1.1f + 0.1f * i).SetEase(Ease.OutSine));
				// This runs at the end of specialSeq. It hides the special by stopping its
				// particles and disabling its sprites, but does not destroy it.
				specialSeq.AppendCallback(() =>
				{
					foreach (ParticleSystem ps in special.GetComponentsInChildren<ParticleSystem>())
					{
						ps.Stop(true);
					}
					foreach (SpriteRenderer sr in special.GetComponentsInChildren<SpriteRenderer>())
					{
						sr.enabled = false;
					}
				});
				seq.Insert(seqEnd, specialSeq);
			}

			seq.AppendCallback(() =>
			{
				Destroy(gameObject, 1);
			});
			time = seq.Duration(true);
			return seq;
		}
	}
}
