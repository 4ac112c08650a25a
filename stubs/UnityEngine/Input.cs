// Stand-in for UnityEngine.Input: the host plays the one pointer (mouse button 0, which is also the one finger of
// Input.touches) and the keyboard's typed characters; there are no keys, axes or other devices.
// The host's handle (no Unity counterpart): PointerDown/PointerMove/PointerUp between frames take effect in the
// next frame (the player loop sends OnMouseDown to the pressed object then); Typed holds for the current frame.
namespace UnityEngine
{
	public static class Input
	{
		static Vector3 position;
		static Vector3 moveDelta;
		static int downFrame = -1, upFrame = -1, moveFrame = -1;
		static string typed = "";
		static int typedFrame = -1;
		// The object whose collider the pointer went down on (null when none).
		internal static GameObject pressed;

		public static Vector3 mousePosition { get { return position; } }
		public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
		public static int touchCount { get { return touches.Length; } }
		public static Touch[] touches
		{
			get
			{
				if (!GetMouseButton(0) && !GetMouseButtonUp(0))
					return new Touch[0];
				TouchPhase phase = GetMouseButtonDown(0) ? TouchPhase.Began : GetMouseButtonUp(0) ? TouchPhase.Ended : Time.frameCount == moveFrame ? TouchPhase.Moved : TouchPhase.Stationary;
				Vector2 delta = Time.frameCount == moveFrame ? (Vector2)moveDelta : Vector2.zero;
				return new[] { new Touch { position = position, deltaPosition = delta, phase = phase, tapCount = 1 } };
			}
		}
		public static string inputString { get { return Time.frameCount == typedFrame ? typed : ""; } }
		public static bool anyKey { get { return false; } }
		public static bool anyKeyDown { get { return false; } }
		public static bool touchSupported { get { return true; } }
		public static bool multiTouchEnabled { get; set; }
		public static bool mousePresent { get { return false; } }
		public static Vector3 acceleration { get { return Vector3.zero; } }

		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetKey(string name) { return false; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetMouseButton(int button) { return button == 0 && Time.frameCount >= downFrame && (upFrame < downFrame || Time.frameCount < upFrame); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && Time.frameCount == downFrame; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && Time.frameCount == upFrame; }
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static float GetAxis(string axisName) { return 0f; }

		// The pointer goes down at a screen position on an object's collider (null: on none) in the next frame.
		public static void PointerDown(Vector3 at, GameObject target)
		{
			position = at;
			pressed = target;
			downFrame = Time.frameCount + 1;
		}

		// The held pointer moves to a screen position in the next frame.
		public static void PointerMove(Vector3 to)
		{
			moveDelta = to - position;
			position = to;
			moveFrame = Time.frameCount + 1;
		}

		// The pointer goes up in the next frame.
		public static void PointerUp()
		{
			upFrame = Time.frameCount + 1;
		}

		// The keyboard's characters entered in the current frame (such as "\n" for the Return key).
		public static void Typed(string characters)
		{
			typed = characters;
			typedFrame = Time.frameCount;
		}

		internal static void Reset()
		{
			position = moveDelta = Vector3.zero;
			downFrame = upFrame = moveFrame = typedFrame = -1;
			pressed = null;
		}
	}
}
