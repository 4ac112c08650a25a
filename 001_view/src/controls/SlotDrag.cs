/*
 * Turns a mouse press on a slot into a click event and, once the pointer has moved far enough, one
 * drag event with a unit direction. OnMouseDown records the start position and fires clicked at
 * once. Update then watches the held press and calls EmitDrag a single time per press. EmitDrag
 * keeps only the dominant axis, filters the result through optional direction restrictions, and
 * clears those restrictions after a move is emitted.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Match3Engine.Data;

namespace controls {
    public class SlotDrag: MonoBehaviour {
        /// <summary>
        /// Measured in screen pixels, because it is compared with distances between
        /// Input.mousePosition values.
        /// </summary>
        private const float MOVE_THRESHOLD = 25;

        public bool locked;
		private bool isPressed;
		private Vector3 startPos;

        // For Tutorial level 1 to prevent from moving tiles other than the hinted ones
        private List<Point> directionRestrictions = new List<Point>();

        public event UnityAction<GameObject, Point> moved;
        public event UnityAction<GameObject> clicked;

        void Update() {
            if (!locked && isPressed)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    isPressed = false;
                }
                else
                {
                    var currentPos = Input.mousePosition;
                    if (Vector3.Distance(startPos, currentPos) > MOVE_THRESHOLD)
                    {
                        isPressed = false;
                        EmitDrag(currentPos - startPos);
                    }
                }
            }
            else
            {
                // Also runs when locked is set during a press, so locking cancels a drag in
                // progress.
                isPressed = false;
            }
        }

        public void SetRestrictions(List<Point> restrictions) {
            directionRestrictions.Clear();
            // Replaces rather than adds, so only the latest set of allowed directions applies.
            directionRestrictions.AddRange(restrictions);
        }

        public void ClearRestrictions() {
            if (directionRestrictions.Count > 0) {
                directionRestrictions.Clear();
            }
        }

		void OnMouseDown()
		{
		    if (!locked) {
                isPressed = true;
                startPos = Input.mousePosition;

                if (clicked != null)
		        {
		            clicked(gameObject);
		        }
		    }
		}

        public void Click()
        {
            if (!locked && clicked != null)
            {
                clicked(gameObject);
            }
        }

        /// <summary>
        /// Example: a delta of (30, -10) is x-dominant and gives (1, 0); a delta of (5, 40) gives y
        /// = -1, because y is negated, so an upward drag yields y = -1. Equal magnitudes take the y
        /// branch. A direction not in a non-empty restriction list is dropped silently.
        /// </summary>
        public void EmitDrag(Vector3 delta) {
            var direction = new Point();

            delta.Normalize ();

            if (System.Math.Abs (delta.x) > System.Math.Abs (delta.y)) {
                direction.x = (int)(delta.x / System.Math.Abs(delta.x));
            } else {
                direction.y = -(int)(delta.y / System.Math.Abs(delta.y));
            }

            if (directionRestrictions.Count > 0)
            {
                if (!directionRestrictions.Contains(direction))
                {
                    return;
                }
            }

            // Restrictions are cleared only when a listener receives the move, so a restricted
            // drag with no subscriber leaves them in place.
            if (moved != null) {
                directionRestrictions.Clear();
                moved(gameObject, direction);
            }
		}

	}


}
