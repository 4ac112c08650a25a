/*
 * Lays out item objects as a vertical list inside a ScrollRect's Viewport/Content/Container and
 * keeps items active only while on screen. StartPopulate resets the list and the layout cursor,
 * each Add places an item below the previous one, and EndPopulate sizes Content and runs the first
 * visibility pass two frames later. PopulateList wraps those three steps. Each scroll event reruns
 * the visibility pass, and the two FocusOn overloads set the normalized scroll position. Awake
 * must run before any of this, because it finds the child transforms by path.
 */
using System.Collections;
using System.Collections.Generic;
using utils;
using UnityEngine;
using UnityEngine.UI;

namespace ui
{
    public class ScrollViewItemsList : MonoBehaviour
    {
        /// <summary>
        /// When true, every scroll change runs DeactivateOffScreenItems.
        /// </summary>
        public bool AutoDeactivateOffScreenItems = true;

        /// <summary>
        /// Stays null until StartPopulate. Clear and DeactivateOffScreenItems return early on null,
        /// but Add and AddSingleItemToBottom need StartPopulate first.
        /// </summary>
        internal List<GameObject> items;
        internal ScrollRect scroller;
        /// <summary>
        /// Stays -1 until a FocusOn call stores the normalized position it applied.
        /// </summary>
        internal float currentScrollPosition = -1;

        RectTransform contentRectTransform;
        /// <summary>
        /// Layout cursor in Container local space. It starts at zero and its y only decreases as
        /// items are added.
        /// </summary>
        Vector3 currentPosition;

        public Transform ContentTransform
        {
            get;
            private set;
        }
        public Transform ContainerTransform
        {
            get;
            private set;
        }
        public Transform ViewportTransform
        {
            get;
            private set;
        }
        public float TopMargin { get; set; }
        public float VerticalMargin { get; set; }
        public float BottomMargin { get; set; }

        public float ContainerWidth
        {
            get
            {
                // sizeDelta.x equals the width only when the container's horizontal anchors do not
                // stretch.
                return ((RectTransform)ContainerTransform.transform).sizeDelta.x;
            }
        }
        /// <summary>
        /// Only the first Add reads TopMargin, so set it before populating.
        /// </summary>
        public void SetTopMargin(float val)
        {
            TopMargin = val;
        }

        void Awake()
        {
            ViewportTransform = transform.Find("Viewport");
            // Every path step is required: a missing Viewport, Content or Container throws here.
            ContentTransform = ViewportTransform.Find("Content");
            ContainerTransform = ContentTransform.Find("Container");
            contentRectTransform = ContentTransform.GetComponent<RectTransform>();
            scroller = GetComponent<ScrollRect>();
            scroller.onValueChanged.AddListener(OnValueChanged);
        }

        void OnDestroy()
        {
            scroller.onValueChanged.RemoveListener(OnValueChanged);
        }

        /// <summary>
        /// Tests only the screen y of each item's pivot against Camera.main's pixel height. An item
        /// whose pivot is just below the screen is hidden even if its upper edge still shows.
        /// </summary>
        public void DeactivateOffScreenItems()
        {
            if (items == null) return;
            var height = Camera.main.pixelHeight;
            foreach (var item in items)
            {
                if (item != null)
                {
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(item.transform.position);
                    if (screenPos.y < 0 || screenPos.y > height)
                    {
                        item.SetActive(false);
                    }
                    else
                    {
                        item.SetActive(true);
                    }
                }
            }
        }

        void OnValueChanged(Vector2 value)
        {
            if (AutoDeactivateOffScreenItems)
            {
                DeactivateOffScreenItems();
            }
        }

        /// <summary>
        /// Each item keeps its own rect height; the layout is the same whatever isSeparateHeights
        /// is.
        /// </summary>
        public void PopulateList(List<GameObject> items, bool isSeparateHeights = false)
        {
            StartPopulate();
            foreach (var item in items)
            {
                Add(item);
            }
            EndPopulate();
        }
        /// <summary>
        /// Replaces the list without releasing earlier items, which stay parented under Container
        /// unless Clear ran first.
        /// </summary>
        public void StartPopulate()
        {
            items = new List<GameObject>();
            currentPosition = Vector3.zero;
        }

        /// <summary>
        /// Example: with TopMargin 20 and VerticalMargin 10, items 100 and 50 high land at y -20
        /// and y -130, and the cursor ends at -190.
        /// </summary>
        public void Add(GameObject addedItem)
        {
            float height = addedItem.GetComponent<RectTransform>().rect.height;

            items.Add(addedItem);
            addedItem.transform.SetParent(ContainerTransform);

            // A zero cursor marks the first item of a list, so the top margin is applied only
            // once.
            if (currentPosition == Vector3.zero)
            {
                currentPosition.y = -TopMargin;
            }
            // SetParent keeps world scale by default, so the local scale is reset to match the
            // container.
            addedItem.transform.localScale = Vector3.one;
            addedItem.GetComponent<RectTransform>().localPosition = currentPosition;
            currentPosition.y -= height + VerticalMargin;
        }
        /// <summary>
        /// Continuing the example with BottomMargin 30, the cursor goes from -190 to -230, giving
        /// Content a height of 230. The gap below the last item is twice VerticalMargin plus
        /// BottomMargin.
        /// </summary>
        public void EndPopulate()
        {
            currentPosition.y -= VerticalMargin + BottomMargin;
            contentRectTransform.sizeDelta = new Vector2(0, -currentPosition.y);
            (ContainerTransform as RectTransform).rect.Set(0, 0, 0, currentPosition.y);
            StartCoroutine(FirstUpdate());
        }
        /// <summary>
        /// Sets Content height to 350 and keeps its width.
        /// </summary>
        public void PrepareContainerForNoItems()
        {
            Vector2 sizeDelta = this.contentRectTransform.sizeDelta;
            sizeDelta.y = 350f;
            this.contentRectTransform.sizeDelta = sizeDelta;
        }
        /// <summary>
        /// Example: with Content 1000 high, marginTop 20, item 200 high and marginBot 10, the item
        /// lands at y -1020 and x 450, and Content grows to 1210.
        /// </summary>
        public void AddSingleItemToBottom(GameObject item, float marginTop = 0f, float marginBot = 0f, float left = 450f)
        {
            Vector2 sizeDelta = this.contentRectTransform.sizeDelta;
            Debug.Log(item.gameObject);
            Debug.Log(item.GetComponent<RectTransform>());
            Rect rect = item.GetComponent<RectTransform>().rect;
            item.transform.SetParent(ContainerTransform);
            sizeDelta.y += marginTop;
            item.GetComponent<RectTransform>().localPosition = new Vector2(left, -sizeDelta.y);
            item.transform.localScale = Vector3.one;
            sizeDelta.y += rect.height + marginBot - marginTop;
            contentRectTransform.sizeDelta = sizeDelta;
            (ContainerTransform as RectTransform).rect.Set(0, 0, 0, sizeDelta.y);
            // Moving Content back to the local origin resets the scroll offset.
            ContentTransform.localPosition = Vector3.zero;
            items.Add(item);
        }

        /// <summary>
        /// Waits two frames before the first visibility pass, so it reads positions from after
        /// population rather than from the same frame.
        /// </summary>
        IEnumerator FirstUpdate()
        {
            yield return null;
            yield return null;
            OnValueChanged(Vector2.zero);
            scroller.elasticity = 0.1f;
        }
        /// <summary>
        /// Content keeps its size after Clear; only the items and the list entries go.
        /// </summary>
        public virtual void Clear()
        {
            if (items == null) return;
            foreach (var item in items)
            {
                PrefabManager.ReleaseOrDestroy(item);
            }
            var cnt = ContainerTransform.childCount;
            items.Clear();
        }

        /// <summary>
        /// The stored position works out to (focus y − last y) / (first y − last y). Example: first
        /// at 500, last at -500, focus at 0 gives 0.5. The result is not clamped, and two items at
        /// the same y give a division by zero, yielding infinity or NaN rather than an exception.
        /// </summary>
        public void FocusOn(List<GameObject> allObjects, Transform focusObject)
        {
            float pos1 = allObjects[allObjects.Count - 1].transform.position.y;
            float pos2 = allObjects[0].transform.position.y;
            float totalHeight = pos2 - pos1;
            float posCurrent = focusObject.position.y - pos1;
            float ratio = 1 - posCurrent / totalHeight;
            currentScrollPosition = 1 - ratio;
            scroller.verticalNormalizedPosition = currentScrollPosition;
        }

        /// <summary>
        /// Example: target at local y -800, offset 0, viewport 600 high and content 2000 high gives
        /// diff 500, ratio about 0.357 and position about 0.643. Clamping keeps targets near either
        /// end within 0 to 1.
        /// </summary>
        public void FocusOn(Transform target, float offset = 0)
        {
            var targetYPosition = Mathf.Abs(target.localPosition.y) + offset;
            var diff = targetYPosition - this.scroller.viewport.rect.height * 0.5f;
            var ratio = (diff) / (this.scroller.content.rect.height - this.scroller.viewport.rect.height);

            currentScrollPosition = Mathf.Clamp(1 - ratio, 0, 1);
            scroller.verticalNormalizedPosition = currentScrollPosition;
        }
    }
}
