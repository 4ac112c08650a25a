// Stand-in for UnityEngine.CanvasRenderer: per-element canvas draw state (alpha, colour).
namespace UnityEngine
{
	public sealed class CanvasRenderer : Component
	{
		float alpha = 1f;

		public Color color { get; set; } = Color.white;
		public bool cull { get; set; }
		public float GetAlpha() { return alpha; }
		public void SetAlpha(float value) { alpha = value; }
		public Color GetColor() { return color; }
		public void SetColor(Color value) { color = value; }
	}
}
