/*
 * Raises Tap for quick, nearly stationary touches, passing their world position. Update records
 * each finger's start time and summed movement from Began, then on Ended fires only if under 0.5
 * seconds and under 100 pixels.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TapEmitter : MonoBehaviour {
	public event Action<Vector3> Tap;

	class TouchData {
		public float beganTime;
		public float accumulatedDistance;
	}
	Dictionary<int, TouchData> touchData = new Dictionary<int, TouchData>();

	void Update() {
		foreach (var touch in Input.touches) {
			if (touch.phase == TouchPhase.Began) {
				touchData[touch.fingerId] = new TouchData {
					beganTime = Time.time,
				};
			} else if (!touchData.ContainsKey(touch.fingerId)) {
				// Skips fingers whose Began was never seen.
				continue;
			}
			touchData[touch.fingerId].accumulatedDistance += touch.deltaPosition.magnitude;

			if (touch.phase == TouchPhase.Ended) {
				float time = Time.time - touchData[touch.fingerId].beganTime;
				if (time < 0.5f && touchData[touch.fingerId].accumulatedDistance < 100) {
					// Camera at z -10 gives depth 10.
					var point = new Vector3(touch.position.x, touch.position.y, -Camera.main.transform.position.z);
					if (Tap != null)
						Tap(Camera.main.ScreenToWorldPoint(point));
				}
			}
		}
	}
}
