// Stand-in for UnityEngine.UI.MaskableGraphic: a Graphic that masks can clip.
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}
}
