/*
 * Plays an idle squash-and-stretch bounce on this object's transform at random intervals of 1.5 to
 * 3 seconds, scheduled with Invoke and cancelled when the object is disabled. A static timestamp
 * shared by every instance keeps successive bounces at least 2 seconds apart across all objects,
 * and an instance that arrives too early retries after 1 second.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpecialSlotIdleControl : MonoBehaviour
{
	private const int MINIMUM_GAP_BETWEEN_BOUNCES = 2;
	private const float MAX_DELAY = 3f;
	private const float MIN_DELAY = 1.5f;
	private const float WAIT_DELAY = 1f;

	private float speed = 0;
	public bool bounceEnabled = true;

	/// <summary>
	/// Static, so the gap applies across all instances rather than per object.
	/// </summary>
	private static DateTime nextMinimumDuration = DateTime.Now;
	
	void Start ()
	{
		Invoke(nameof(PlayAnimation), GetNextRandomDelayForNextAnimation());
	}

	private void OnDisable()
	{
		CancelInvoke(nameof(PlayAnimation));
	}

	void PlayAnimation()
	{
		if (DateTime.Now > nextMinimumDuration)
		{
			Bounce();
			Invoke(nameof(PlayAnimation), GetNextRandomDelayForNextAnimation());

			// The next allowed bounce is 2 s after this one.
			nextMinimumDuration = DateTime.Now.Add(new TimeSpan(0, 0, MINIMUM_GAP_BETWEEN_BOUNCES));
		}
		else
		{
			Invoke(nameof(PlayAnimation), WAIT_DELAY);
		}
	}

	private float GetNextRandomDelayForNextAnimation()
	{
		return Random.Range(MIN_DELAY, MAX_DELAY);
	}

	/// <summary>
	/// A 0.4 s sequence in 0.1 s steps: squash to Y 0.6 and X 1.4, back to 1, a smaller squash to
	/// 0.9 and 1.1, then back to 1.
	/// </summary>
	public void Bounce()
	{
		var sequence = DOTween.Sequence();

		float speed = 0.1f;
		float size = 0.4f;
		
		float size2 = 0.1f;
		
		var ease1 = Ease.OutSine;
		var ease2 = Ease.InSine;
		
		sequence.Insert(0,
			transform.DOScaleY(1f - size, speed)
				.SetEase(ease1));

		sequence.Insert(0,
			transform.DOScaleX(1f + size, speed)
				.SetEase(ease1));

		sequence.Insert(speed,
			transform.DOScaleY(1f, speed)
				.SetEase(ease2));

		sequence.Insert(speed,
			transform.DOScaleX(1f, speed)
				.SetEase(ease2));
		
		sequence.Insert(speed * 2,
			transform.DOScaleY(1f - size2, speed)
				.SetEase(ease1));

		sequence.Insert(speed * 2,
			transform.DOScaleX(1f + size2, speed)
				.SetEase(ease1));
		
		sequence.Insert(speed * 3,
			transform.DOScaleY(1f, speed)
				.SetEase(ease2));

		sequence.Insert(speed * 3,
			transform.DOScaleX(1f, speed)
				.SetEase(ease2));

		sequence.SetTarget(this);
	}
}
