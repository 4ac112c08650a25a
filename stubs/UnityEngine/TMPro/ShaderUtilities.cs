// Stand-in for TMPro.ShaderUtilities: ids of TextMesh Pro shader properties.
using UnityEngine;

namespace TMPro
{
	public static class ShaderUtilities
	{
		public static int ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
		public static int ID_FaceColor = Shader.PropertyToID("_FaceColor");
		public static int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
		public static int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
		public static int ID_GlowColor = Shader.PropertyToID("_GlowColor");
	}
}
