// Stand-in for TMPro.TMP_Text: TextMesh Pro's text component base, holding the text and its style.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		protected string m_text = "";

		public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
		public void SetText(string sourceText) { text = sourceText; }
		public void SetText(string sourceText, float arg0) { text = string.Format(sourceText.Replace("{0}", "{0:0.##}"), arg0); }
		public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
		public float fontSize { get; set; } = 36f;
		public bool enableAutoSizing { get; set; }
		public float fontSizeMin { get; set; } = 18f;
		public float fontSizeMax { get; set; } = 72f;
		public FontStyles fontStyle { get; set; }
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public TMP_FontAsset font { get; set; }
		public Material fontSharedMaterial { get { return font != null ? font.material : material; } set { material = value; } }
		public Material fontMaterial { get { return fontSharedMaterial; } set { fontSharedMaterial = value; } }
		public Color32 outlineColor { get; set; }
		public float outlineWidth { get; set; }
		public Color32 faceColor { get; set; }
		public int maxVisibleCharacters { get; set; } = 99999;
		public int maxVisibleLines { get; set; } = 99999;
		public bool enableWordWrapping { get; set; } = true;
		public bool richText { get; set; } = true;
		public bool isRightToLeftText { get; set; }
		public TextOverflowModes overflowMode { get; set; }
		public float characterSpacing { get; set; }
		public float lineSpacing { get; set; }
		public Vector4 margin { get; set; }
		public bool autoSizeTextContainer { get; set; }
		public int pageToDisplay { get; set; } = 1;
		public float preferredWidth { get { return text.Length * fontSize * 0.5f; } }
		public float preferredHeight { get { return text.Split('\n').Length * fontSize * 1.2f; } }
		public Vector2 GetPreferredValues() { return new Vector2(preferredWidth, preferredHeight); }
		public Vector2 GetPreferredValues(string text) { return new Vector2(text.Length * fontSize * 0.5f, text.Split('\n').Length * fontSize * 1.2f); }
		public TMP_TextInfo textInfo { get { return new TMP_TextInfo { characterCount = text.Length, lineCount = text.Split('\n').Length }; } }
		public virtual void ForceMeshUpdate() { }
		public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false) { }
		public string GetParsedText() { return System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", ""); }
	}
}
