// Part of the DOTween stand-in: the hidden component (on a DontDestroyOnLoad object) whose frame updates step every
// live tween (Time.deltaTime, or Time.unscaledDeltaTime for tweens set to ignore the time scale).
using UnityEngine;

namespace DG.Tweening
{
	internal class TweenRunner : MonoBehaviour
	{
		void Update()
		{
			DOTween.Step(UpdateType.Normal, Time.deltaTime, Time.unscaledDeltaTime);
		}

		void FixedUpdate()
		{
			DOTween.Step(UpdateType.Fixed, Time.fixedDeltaTime, Time.fixedDeltaTime);
		}

		void OnDestroy()
		{
			DOTween.RunnerDestroyed(this);
		}
	}
}
