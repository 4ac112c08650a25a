// Stand-in for UnityEngine.UI.ScrollRect: a scroll view; positions are held and changes reported through
// onValueChanged. On a placeholder the content is the Viewport/Content child.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		ScrollRectEvent changed = new ScrollRectEvent();
		Vector2 normalized = new Vector2(0f, 1f);
		RectTransform viewRect;

		RectTransform contentRect;

		// a placeholder's scrolled content is its Viewport/Content
		public RectTransform content { get { return contentRect == null && gameObject.placeholder ? contentRect = (RectTransform)transform.Find("Viewport/Content") : contentRect; } set { contentRect = value; } }
		public RectTransform viewport { get { return viewRect != null ? viewRect : transform as RectTransform; } set { viewRect = value; } }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public float elasticity { get; set; } = 0.1f;
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get { return changed; } set { changed = value; } }

		public Vector2 normalizedPosition
		{
			get { return normalized; }
			set
			{
				if (value == normalized)
					return;
				normalized = value;
				changed.Invoke(normalized);
			}
		}
		public float horizontalNormalizedPosition { get { return normalized.x; } set { normalizedPosition = new Vector2(value, normalized.y); } }
		public float verticalNormalizedPosition { get { return normalized.y; } set { normalizedPosition = new Vector2(normalized.x, value); } }
	}
}
