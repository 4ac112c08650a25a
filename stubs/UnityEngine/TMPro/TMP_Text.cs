// Stand-in for TMPro.TMP_Text: TextMesh Pro's text component base, holding the text and its style.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		string value = "";

		public virtual string text { get { return value; } set { this.value = value ?? ""; } }
		public void SetText(string sourceText) { text = sourceText; }
		public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
		public float fontSize { get; set; } = 36f;
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public TMP_FontAsset font { get; set; }
		public Material fontSharedMaterial { get { return font != null && font.material != null ? font.material : material; } set { material = value; } }
		public Color32 outlineColor { get; set; }
		public int maxVisibleCharacters { get; set; } = 99999;
		// No glyph layout here: the preferred size is estimated from the character and line counts.
		public float preferredWidth { get { return text.Length * fontSize * 0.5f; } }
		public float preferredHeight { get { return text.Split('\n').Length * fontSize * 1.2f; } }
		public virtual void ForceMeshUpdate() { }
	}
}
