/*
 * Builds the UFO ability's DOTween timeline: a spaceship arrives along a path with blinking
 * lights, its beam glows and fires, slots of the first two colours found are lifted into it one by
 * one, and then it leaves. Lifted sprites move to a top sorting layer, and a final callback
 * restores the saved layers and destroys the effect object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Plugins.Options;
using DG.Tweening;
// using log;
using Match3Engine.Data;
// using model.abilities;
using UnityEngine;
using services;
using UnityEngine.Assertions;
// using Util;
// using view.utils;
using utils;

namespace view.abilities
{
	public class UFOBeamEffect : AbilityDestructiveEffect
	{
		public float spaceshipStartY = 0;
		public float spaceshipEndY = 3.25f;
		public float spaceshipArriveDuration = 1f;
		public float spaceshipLeaveDuration = 1f;
		public float spaceshipShootTime = .2f;

		public float sideLightsAlpha = .75f;
		public float sideLightsDuration = 1f;

		public float beamGlowDuration = .75f;
		public float beamFireDuration = 1f;
		public float beamDisappearDuration = 1f;

		public float spaceshipShakeStrength = 1f;
		public float spaceshipShakeDuration = .5f;
		public int spaceshipShakeVibration = 50;

		/// <summary>
		/// Local-space arrival waypoints; the first point is the start position and the reversed
		/// array is the leave path.
		/// </summary>
		public Vector3[] spaceshipArrivePath;

		/// <summary>
		/// Gaps between phases: before arrival, from arrival to glow, from glow to firing, and from
		/// firing to departure.
		/// </summary>
		public float spaceshipDelay = .2f;
		public float loadDelay = .2f;
		public float shootDelay = .2f;
		public float disappearDelay = .2f;

        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
		{
			Sequence sequence = DOTween.Sequence();
			Transform spaceship = transform.Find("Spaceship");
			Transform beamGlow = spaceship.Find("BeamGlow");
			SpriteRenderer beam = spaceship.Find("Beam").GetComponent<SpriteRenderer>();
			const float scanDelay = 0.2f;

			Sequence lights = DOTween.Sequence();
			SpriteRenderer light1 = spaceship.Find("Light1").GetComponent<SpriteRenderer>();
			SpriteRenderer light2 = spaceship.Find("Light2").GetComponent<SpriteRenderer>();
			SpriteRenderer light3 = spaceship.Find("Light3").GetComponent<SpriteRenderer>();
		
			// Each loop lights the three lamps in turn for 0.1 s each, 0.05 s apart, then pauses
			// 0.3 s; the pattern repeats eight times.
			lights.InsertCallback(0, () => light1.gameObject.SetActive(true));
			lights.InsertCallback(.1f, () => light1.gameObject.SetActive(false));
            
			lights.InsertCallback(.05f, () => light2.gameObject.SetActive(true));
			lights.InsertCallback(.15f, () => light2.gameObject.SetActive(false));

			lights.InsertCallback(.1f, () => light3.gameObject.SetActive(true));
			lights.InsertCallback(.2f, () => light3.gameObject.SetActive(false));

			lights.AppendInterval(.3f);
			lights.SetLoops(8);
		
			sequence.Insert(scanDelay + spaceshipDelay, lights);
		
			//Spaceship arrive
			sequence.Insert(scanDelay + spaceshipDelay, spaceship.DOLocalPath(spaceshipArrivePath, spaceshipArriveDuration, PathType.CatmullRom));
			sequence.Insert(scanDelay + spaceshipDelay, spaceship.DOScale(.95f, spaceshipArriveDuration));
			sequence.InsertCallback(scanDelay + spaceshipDelay, () => SoundsManager.PlaySound(SFX.SFX_UFO_ARRIVING, volume: .9f));
			// Bobs 0.2 units from the arrival point in six one-second yoyo halves.
			sequence.Insert(scanDelay + spaceshipDelay + spaceshipArriveDuration, spaceship.DOLocalMoveY(.2f, 1f).SetLoops(6, LoopType.Yoyo).SetRelative());
            
			
		
			//Spaceship scan

			float beamingTime = scanDelay + spaceshipDelay + spaceshipArriveDuration + loadDelay;
			sequence.Insert(beamingTime, beamGlow.GetComponent<SpriteRenderer>().DOFade(1f, beamGlowDuration).SetEase(Ease.InQuart));

			// With default fields, beamingTime is 0.2 + 0.2 + 1 + 0.2 = 1.6 s and beamShootTime is
			// 1.6 + 0.75 + 0.2 = 2.55 s.
			float beamShootTime = beamingTime + beamGlowDuration + shootDelay;
			// OutBack with overshoot 3 stretches the beam past full size before settling; then its
			// width pulses toward 3.3 three times.
			sequence.Insert(beamShootTime, beam.transform.DOScale(new Vector3(3.6f, 2.36f, 1), beamFireDuration).SetEase(Ease.OutBack, 3f));
			sequence.InsertCallback(beamShootTime, () => SoundsManager.PlaySound(SFX.SFX_UFO_BEAMING, volume: .9f));
			sequence.Insert(beamShootTime + beamFireDuration, beam.transform.DOScaleX(3.3f, 1f).SetLoops(3, LoopType.Yoyo));
		
			//Beaming slots
		
			var selectedColors = new List<SlotColor>();
			// Distinct colours in first-seen order; selectedColors[0] needs slots to be non-empty.
			for (int i = 0; i < slots.Count; i++) {
				var color = slots[i].Slot.color;
				if (selectedColors.Contains(color) == false) { 
					selectedColors.Add(color);
					Debug.Log("Selected color " + color);
				}
			}
		
			// Slots of the first colour sweep left to right, those of the second right to left.
			var sortedSlots = new List<SlotView>();
			sortedSlots.AddRange(slots.FindAll((slot) => slot.Slot.MatchesWithColor(selectedColors[0]))
				.OrderBy((slot) => slot.transform.position.x));
			if (selectedColors.Count > 1) {
				sortedSlots.AddRange(slots.FindAll((slot) => slot.Slot.MatchesWithColor(selectedColors[1]))
                    .OrderByDescending((slot) => slot.transform.position.x));
			}
			
			Dictionary<SpriteRenderer, string> rendererToOriginalLayer = new Dictionary<SpriteRenderer, string>();
		
			for(int i = 0; i < sortedSlots.Count; i++)
			{
				Sequence slotSequence = DOTween.Sequence();
				SlotView slot = sortedSlots[i];
				var renderers = slot.Content.GetComponentsInChildren<SpriteRenderer>();
				foreach (var renderer in renderers)
				{
					rendererToOriginalLayer[renderer] = renderer.sortingLayerName;
					// The saved layer plus a +1100 order lift pieces above the board; the final
					// callback undoes both.
					renderer.sortingLayerName = "Special Effects";
					renderer.sortingOrder += 1100;
				}
				slotSequence.Insert(0f, slot.transform.DOScale(1.15f, .2f));

				// Content slides 0.1 units out at a random angle, then circles at that radius
				// while the angle moves by 4π times Helpers.GetRandomDirection() over 2 s,
				// staggered 0.02 s per slot.
				var angle0 = UnityEngine.Random.Range(0, 6.28f);
				var angle1 = angle0 + (6.28f * 2) * Helpers.GetRandomDirection();
				var origin = slot.Content.localPosition;
				slotSequence.Insert(i * .02f, slot.Content.DOLocalMove(origin + new Vector3(Mathf.Cos(angle0) * .1f, 
					Mathf.Sin(angle0) * .1f), .1f));
				slotSequence.Insert(0.1f + i * .02f, DOVirtual.Float(angle0, angle1, 2f, (value) =>
				{
					slot.Content.localPosition = origin + new Vector3(Mathf.Cos(value) * .1f, 
						Mathf.Sin(value) * .1f);
				}));

				// The path bends 1 unit toward the centre and 1.5 up, ending at y 6 with x clamped
				// to ±1.5; a slot at (-2.3, 1) goes via (-1.3, 2.5) to (-1.5, 6).
				var midPoint = new Vector3
				{
					x = slot.transform.position.x + 1f *(slot.transform.position.x < 0 ? 1 : -1),
					y = slot.transform.position.y + 1.5f
				};
				
				var ufoPoint = new Vector3
				{
					x = Mathf.Clamp(slot.transform.position.x, -1.5f, 1.5f),
					y = 6f
				};
				
				// 0.075 s per slot plus 0.3 s per colour index, counted from beamShootTime; slot i
				// = 4 of the second colour starts at 0.6 + 0.3 + 0.3 = 1.2 s.
				float beamTime = .6f +  i * .075f + selectedColors.IndexOf(slot.Slot.color) * 0.3f;
				slotSequence.Insert(beamTime, 
                    slot.transform.DOPath(new[] {midPoint, ufoPoint}, .35f, PathType.CatmullRom).SetEase(Ease.InCubic)); 
				slotSequence.InsertCallback(beamTime, () =>
				{
					SoundsManager.PlaySound(SFX.SFX_UFO_PIECE_BEAMED, volume: .9f);
				});

				sequence.Insert(beamShootTime, slotSequence);
			}
			var spaceshipLeavePath = spaceshipArrivePath.Reverse().ToArray();
			//Beam disappear
			sequence.Insert(beamShootTime + disappearDelay - 0.3f,
				beam.transform.DOScale(Vector3.zero, .3f).SetEase(Ease.InBack));

			// The beam shrink above starts 0.3 s earlier and lasts 0.3 s, so it ends as the ship
			// turns back along the reversed path.
			sequence.Insert(beamShootTime + disappearDelay, spaceship.DOLocalPath(spaceshipLeavePath, spaceshipLeaveDuration, PathType.CatmullRom));
			sequence.Insert(beamShootTime + disappearDelay, spaceship.DOScale(0f, spaceshipLeaveDuration));
			sequence.InsertCallback(beamShootTime + disappearDelay, () => SoundsManager.PlaySound(SFX.SFX_UFO_LEAVING, volume: .9f));

			// Runs after every inserted tween ends, undoing the layer changes before the object is
			// destroyed 2 s later.
			sequence.AppendCallback(() =>
			{
				for(int i = 0; i < sortedSlots.Count; i++)
				{
					SlotView slot = sortedSlots[i];
					var renderers = slot.Content.GetComponentsInChildren<SpriteRenderer>();
					foreach (var renderer in renderers)
					{
						renderer.sortingLayerName = rendererToOriginalLayer[renderer];
						renderer.sortingOrder -= 1100;
					}
				}
				Destroy(gameObject, 2);
			});
		
			Debug.LogFormat("Time {0}", sequence.Duration());
			// A fixed 1.5 * 2 + 1.8 = 4.8 s, independent of slot count and of sequence.Duration().
			time = 1.5f * 2 + 1.8f;
		
			//Defaults
			spaceship.localPosition = spaceshipArrivePath[0];
			// With the position set above, zero scale hides ship and beam until the arrival and
			// fire tweens grow them.
			spaceship.localScale = Vector3.zero;

			beam.transform.localScale = Vector3.zero;
		
			return sequence;
		}
	}
}
