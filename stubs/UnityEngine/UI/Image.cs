// Stand-in for UnityEngine.UI.Image: a UI sprite with a fill amount.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		float fill = 1f;

		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
		public bool preserveAspect { get; set; }
		public float preferredWidth { get { return sprite == null ? 0f : sprite.rect.width; } }
		public float preferredHeight { get { return sprite == null ? 0f : sprite.rect.height; } }

		public override void SetNativeSize()
		{
			if (sprite != null && rectTransform != null)
				rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}
}
