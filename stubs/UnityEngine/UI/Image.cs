// Stand-in for UnityEngine.UI.Image: a UI sprite with fill settings.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public enum OriginHorizontal { Left, Right }
		public enum OriginVertical { Bottom, Top }
		public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
		public enum Origin180 { Bottom, Left, Top, Right }
		public enum Origin360 { Bottom, Right, Top, Left }

		float fill = 1f;

		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get { return overridden ?? sprite; } set { overridden = value; } }
		Sprite overridden;
		public Type type { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		public int fillOrigin { get; set; }
		public bool fillClockwise { get; set; } = true;
		public bool fillCenter { get; set; } = true;
		public bool preserveAspect { get; set; }
		public bool useSpriteMesh { get; set; }
		public float alphaHitTestMinimumThreshold { get; set; }
		public float pixelsPerUnitMultiplier { get; set; } = 1f;
		public bool hasBorder { get { return false; } }
		public float preferredWidth { get { return sprite == null ? 0f : sprite.rect.width; } }
		public float preferredHeight { get { return sprite == null ? 0f : sprite.rect.height; } }
		public override Texture mainTexture { get { return sprite?.texture; } }

		public override void SetNativeSize()
		{
			if (sprite != null && rectTransform != null)
				rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}
}
