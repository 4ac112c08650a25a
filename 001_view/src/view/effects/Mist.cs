/*
 * Moves the object back and forth forever between target units left and right of where it starts,
 * each leg easing over speed seconds, so a larger speed is slower.
 */
using UnityEngine;
using DG.Tweening;

namespace view.effects
{
    public class Mist : MonoBehaviour
    {
        public float speed = 10;
        public float target = 10;

        private void OnGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.position + Vector3.right * target, 20);
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position + Vector3.left * target, 20);
        }

        void Start()
        {
            var targetPosition = transform.position + Vector3.right * target;
            var initialPosition = transform.position + Vector3.left * target;

            // The object jumps to the right end first, so the first leg travels leftwards.
            var position = new Vector3(targetPosition.x, targetPosition.y, targetPosition.z);
            transform.position = position;


            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(transform.DOMove(initialPosition, speed).SetEase(Ease.InOutSine));
            mySequence.Append(transform.DOMove(targetPosition, speed).SetEase(Ease.InOutSine));
            // -1 loops the two legs endlessly.
            mySequence.SetLoops(-1);
        }
    }
}
