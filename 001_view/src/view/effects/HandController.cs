/*
 * Drives a pointing-hand hint that fades in, slides 1.3 units in a chosen direction, waits, fades
 * out and repeats. One of three hand sprites is active at a time, and only its object is enabled.
 * The Point methods set a direction and call Animate, which first completes and kills any running
 * sequence. Show and Hide fade only the active hand.
 */
using DG.Tweening;
using UnityEngine;
using services;

namespace view.effects
{
    public class HandController : MonoBehaviour
    {
        private const float WAIT_DURATION = 0.5f;
        private const float FADE_DURATION = 0.2f;
        private const float MOVE_DURATION = 1f;
        /// <summary>
        /// Direction written by the Point methods and read once by Animate when it builds the move;
        /// z stays 0.
        /// </summary>
        private Vector3 innerTarget = Vector3.zero;

        private SpriteRenderer activeHand;
        private SpriteRenderer blueHand;
        private SpriteRenderer redHand;
        private SpriteRenderer hintHand;

        private Sequence current;

        /// <summary>
        /// Loop count for Animate, set to 1 in Awake; DOTween treats -1 as endless.
        /// </summary>
        public int repeatCount { get; set; }

        private void Awake()
        {
            blueHand = transform.Find("Hand").GetComponent<SpriteRenderer>();
            redHand = transform.Find("OpponentHand").GetComponent<SpriteRenderer>();
            hintHand = transform.Find("HintHand").GetComponent<SpriteRenderer>();
            activeHand = blueHand;

            // The blue hand is the default, and the object starts transparent and inactive until
            // Animate enables it.
            repeatCount = 1;
            SetSpriteVisibilty();
            activeHand.color = Color.clear;
            gameObject.SetActive(false);
        }

        public void ToggleOpponent()
        {
            activeHand = redHand;
            SetSpriteVisibilty();
        }

        public void ToggleHint()
        {
            activeHand = hintHand;
            SetSpriteVisibilty();
        }

        private void SetSpriteVisibilty()
        {
            // Only the active hand stays enabled, so OnEnable and the fades reach the intended
            // sprite.
            hintHand.gameObject.SetActive(this.activeHand == hintHand);
            redHand.gameObject.SetActive(this.activeHand == redHand);
            blueHand.gameObject.SetActive(this.activeHand == blueHand);
        }

        private void OnEnable()
        {
            // GetComponentInChildren skips inactive objects by default, so the hidden hands are
            // not picked.
            GetComponentInChildren<SpriteRenderer>().color = Color.clear;
        }

        public void OnDisable()
        {
            if (current != null)
            {
                // Passing true completes the sequence before killing it, leaving the hand at its
                // end state.
                current.Kill(true);
            }
        }

        public Tween Hide(float time = FADE_DURATION)
        {
            return activeHand.DOColor(Color.clear, time);
        }

        public Tween Show(float time = FADE_DURATION, bool playSound = true)
        {
            return activeHand.DOColor(Color.white, time).OnStart(() =>
            {
                if (playSound)
                    SoundsManager.PlaySound(SFX.SFX_FINGER_SWAP, 0, 0.9f);
            });
        }

        // Calls the animation with the target pointing in a particular direction

        public Tween PointUp()
        {
            innerTarget.x = 0;
            innerTarget.y = 1;

            return Animate();
        }
        public Tween PointDown()
        {
            innerTarget.x = 0;
            innerTarget.y = -1;

            return Animate();
        }
        public Tween PointLeft()
        {
            innerTarget.x = -1;
            innerTarget.y = 0;

            return Animate();
        }
        public Tween PointRight()
        {
            innerTarget.x = 1;
            innerTarget.y = 0;

            return Animate();
        }
		
		public Tween PointCenter()
        {
            innerTarget.x = 0;
            innerTarget.y = 0;

            return Animate();
        }

        // Animates the hand with the target pointing in a direction calculated earlier 
        public Tween Animate()
        {
            OnDisable();

            gameObject.SetActive(true);
            // The start position is captured now and restored at the start of every loop, so
            // repeats do not drift. For example, from (0,0) with PointUp and three loops, each
            // pass moves to (0,1.3) and snaps back.
            Vector3 currentPosition = transform.position;
            current = DOTween.Sequence().SetLoops(repeatCount);
            current.AppendCallback(delegate()
            {
                transform.position = currentPosition;
            }).Append(Show(FADE_DURATION))
            .Append(transform.DOMove(transform.position + (innerTarget * 1.3f), MOVE_DURATION))
            .AppendInterval(WAIT_DURATION).Append(Hide(FADE_DURATION))
            .AppendInterval(WAIT_DURATION);

            return current;
        }
    }
}
