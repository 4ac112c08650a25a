/*
 * Snaps a horizontal ScrollRect to one of its content children when a drag ends. The target is the
 * child nearest the scroll position, or the next child over on a fast swipe. OnBeginDrag stops any
 * running tween and records the starting child. OnEndDrag picks the target, passes it to
 * onDragEnd, and calls MovoTo when autoSnatp is set. MovoTo tweens the content's x position with
 * DOTween and keeps that tween in moving, so a new drag, a new move or destroying the component
 * kills it first.
 */
namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(ScrollRect))]
    public class HorizontalScrollSnap : MonoBehaviour, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IEndDragHandler
    {
        /// <summary>
        /// Filled lazily by the scrollRect property; RequireComponent keeps a ScrollRect on the
        /// same object.
        /// </summary>
        private ScrollRect scrollRectRef;

        public event System.Action<int> onDragEnd; // arg is child index

        public bool autoSnatp = true;

        private bool isDargging = false;
        private DG.Tweening.Tween moving = null;
        /// <summary>
        /// Compared in OnEndDrag to tell a short drag from one that already passed into another
        /// child's range.
        /// </summary>
        private int childIndexOnStartDrag = 0;

        private ScrollRect scrollRect
        {
            get
            {
                if (scrollRectRef == null)
                {
                    scrollRectRef = GetComponent<ScrollRect>();
                }
                return scrollRectRef;
            }
        }

        public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            isDargging = true;
            KillCurrentMove();
            childIndexOnStartDrag = ClosestChildIndex();
        }

        public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            isDargging = false;

            int closestChildToSwipeDirection = ClosestChildIndex();

            // The result stays within 0 to childCount-1. For example, with a start index of 2, an
            // end index of 2 and a velocity.x of 1200, the target becomes 1.
            if (childIndexOnStartDrag == closestChildToSwipeDirection)
            {
                //  the drag didn't change the closest child index,
                //  so a fast swipe moves one child in the swipe direction.
                if (scrollRect.velocity.x > 900f)
                {
                    if(closestChildToSwipeDirection>0) closestChildToSwipeDirection--;
                }
                else if (scrollRect.velocity.x < -900f)
                {
                    if(closestChildToSwipeDirection < scrollRect.content.childCount-1) closestChildToSwipeDirection++;
                }
            }

            // Allow hooking into change index event, pass the index of the snapped to child 
            // Useful for when you don't have autoSnap on, then you can set your own movement duration for the move
            if (onDragEnd != null) {
                onDragEnd(closestChildToSwipeDirection);
            }

            if (autoSnatp)
            {
                MovoTo(closestChildToSwipeDirection); 
            }
        }
        
        public DG.Tweening.Tween MovoTo(int childIndex, float duration = 0.3f)
        {
            KillCurrentMove();
            // Stops ScrollRect inertia, so it does not keep moving the content while the tween
            // runs.
            scrollRect.velocity = Vector2.zero;

            float posY = scrollRect.content.position.y;//we don't want to mess with Y
            float posZ = scrollRect.content.position.z;//we don't want to mess with Z

            // Shifts the content by the child's world x so that the child's pivot ends at world x
            // 0; for example, content at 100 with the child at 400 tweens the content to -300.
            moving = DG.Tweening.DOVirtual.Float(scrollRect.content.position.x, scrollRect.content.position.x - scrollRect.content.GetChild(childIndex).position.x, duration, (float val) =>
            {
                // Velocity is cleared on every update, so inertia cannot build up during the
                // tween.
                scrollRect.velocity = Vector2.zero;
                scrollRect.content.position = new Vector3(val, posY, posZ);
                return;

            }).OnComplete(() => { moving = null; });
            return moving;
        }

        private void KillCurrentMove()
        {
            if (moving != null)
            {
                moving.Kill();
                moving = null;
            }
        }

        /// <summary>
        /// Kills the tween so its callback stops writing to the content after the component is
        /// destroyed.
        /// </summary>
        void OnDestroy()
        {
            KillCurrentMove();
        }

        /// <summary>
        /// Treats the children as evenly spaced along the normalized range. With 5 children at
        /// position 0.6, the offsets 0, .25, .5, .75 and 1 give distances .6, .35, .1, .15 and .4,
        /// so the result is index 2. Ties keep the lower index. With one child, 0/0 is NaN, so the
        /// result stays 0.
        /// </summary>
        public int ClosestChildIndex()
        {
            float snapForce = scrollRect.horizontalNormalizedPosition;
            int closestChildIndex = 0;
            float closestChildDistance = float.MaxValue;

            for (int i = 0; i < scrollRect.content.childCount; ++i)
            {
                float childOffset = i / (scrollRect.content.childCount - 1f);
                float distance = Mathf.Abs(childOffset - snapForce);

                if (distance < closestChildDistance)
                {
                    closestChildDistance = distance;
                    closestChildIndex = i;
                }
            }
            return closestChildIndex;
        }
    }
}
